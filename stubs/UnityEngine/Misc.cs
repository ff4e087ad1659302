// Stand-in for the Unity engine's small services: attributes, Debug, Gizmos, Application, Screen,
// PlayerPrefs (kept in a file), Input, LayerMask and the data-only asset types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, whereas Unity's HeaderAttribute keeps it in a public header
        /// field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        /// <summary>
        /// The height is dropped, whereas Unity's SpaceAttribute keeps it in a public height field.
        /// </summary>
        public SpaceAttribute(float height = 8f)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        /// <summary>
        /// Only this one-type constructor exists, so m_Type1 and m_Type2 stay null, whereas Unity
        /// also has constructors taking two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            // The context is ignored, whereas Unity uses it to link the message to that object in
            // the editor.
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// Draws nothing, whereas Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        /// <summary>
        /// Does nothing, whereas Unity pauses the editor.
        /// </summary>
        public static void Break()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class Application
    {
        /// <summary>Player Settings values; the host sets them.</summary>
        public static string companyName = string.Empty;
        public static string productName = string.Empty;
        public static string bundleIdentifier = string.Empty;

        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player");

        /// <summary>The URL opened last; there is no browser or store here.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    /// <summary>
    /// Saved integers, written to a file under Application.persistentDataPath on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    Reload();
                }
                return values;
            }
        }

        /// <summary>Reads the file again, as a new run of the player would.</summary>
        public static void Reload()
        {
            loadedFrom = FilePath;
            values = new Dictionary<string, int>();
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var i = line.LastIndexOf('=');
                    if (i > 0)
                    {
                        values[line.Substring(0, i)] = int.Parse(line.Substring(i + 1));
                    }
                }
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // The file is written on each change, whereas Unity keeps changes in memory until Save
            // is called or the application quits.
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public enum KeyCode
    {
        None,
        U
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>
    /// Touches and keys for the coming frame, set by the host and cleared after it.
    /// </summary>
    public static class Input
    {
        private static Touch[] frameTouches = new Touch[0];
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Touch[] touches { get { return frameTouches; } }

        public static int touchCount { get { return frameTouches.Length; } }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Stand-in only: the touches of the next frame.</summary>
        public static void SetTouches(params Touch[] value)
        {
            frameTouches = value;
        }

        /// <summary>Stand-in only: a key pressed in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        internal static void EndFrame()
        {
            frameTouches = new Touch[0];
            keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
        }
    }

    /// <summary>
    /// A set of layers; names are Unity's built-in layers, and a new name takes the next free layer.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI"
        };

        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }

        public static int NameToLayer(string layerName)
        {
            var i = names.IndexOf(layerName);
            // An unknown name is added as a new layer, whereas Unity returns -1 for a layer name
            // that is not defined.
            if (i < 0)
            {
                i = names.Count;
                names.Add(layerName);
            }
            return i;
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Aggregate(0, (mask, n) => mask | (1 << NameToLayer(n)));
        }
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    /// <summary>Data only: nothing is drawn.</summary>
    public class Material : Object
    {
        public Material(string name)
        {
            this.name = name;
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
        public static Sprite Create(string name)
        {
            return new Sprite { name = name };
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Canvas : Behaviour
    {
    }

}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
