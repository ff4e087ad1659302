using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Example
{
    /// <summary>
    /// The start: does the engine's part. It registers the scenes, loads Menu and runs frames while
    /// it reads commands, one a line, from standard input.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static void Main()
        {
            Setup();
            Engine.LoadScene("Menu");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Execute(line);
            }
        }

        /// <summary>Player Settings and the scenes in the build.</summary>
        public static void Setup()
        {
            Application.companyName = "Lanridor";
            Application.productName = "Example Product";
            Application.bundleIdentifier = "com.example.product";
            UnityEngine.Screen.width = 1280;
            UnityEngine.Screen.height = 720;
            Engine.RegisterScene("Menu", MenuScene.Build);
            Engine.RegisterScene("Game", GameScene.Build);
        }

        /// <summary>Runs one command line.</summary>
        public static void Execute(string line)
        {
            var hash = line.IndexOf('#');
            if (hash >= 0)
            {
                line = line.Substring(0, hash);
            }
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            switch (parts[0])
            {
                case "wait":
                    Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture), FrameTime);
                    break;
                case "axis":
                    CrossPlatformInputManager.SetAxis(parts[1], float.Parse(parts[2], CultureInfo.InvariantCulture));
                    Engine.Step(FrameTime);
                    break;
                case "touch":
                    Input.SetTouches(new Touch
                    {
                        fingerId = 1,
                        phase = TouchPhase.Moved,
                        deltaPosition = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture))
                    });
                    Engine.Step(FrameTime);
                    break;
                case "click":
                    Click(parts[1]);
                    Engine.Step(FrameTime);
                    break;
                case "screen":
                    Console.WriteLine(Screen());
                    break;
                case "world":
                    Console.WriteLine(World());
                    break;
                default:
                    if (!parts[0].Contains('.'))
                    {
                        Console.WriteLine("Unknown command: " + parts[0]);
                        return;
                    }
                    Press(parts[0], parts.Skip(1).ToArray());
                    Engine.Step(FrameTime);
                    break;
            }
        }

        /// <summary>
        /// Presses the active button wired to the handler; with none, calls the public method on the
        /// first active object of that component type.
        /// </summary>
        public static void Press(string handler, params string[] args)
        {
            var dot = handler.LastIndexOf('.');
            var typeName = handler.Substring(0, dot);
            var methodName = handler.Substring(dot + 1);
            var button = SceneBuilder.FindWired(SceneBuilder.Key(typeName, methodName, args));
            if (button != null)
            {
                Click(button);
                return;
            }
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t));
            if (type == null)
            {
                Console.WriteLine("Unknown type: " + typeName);
                return;
            }
            var target = typeof(Object).GetMethod("FindObjectOfType").MakeGenericMethod(type).Invoke(null, null);
            if (target == null)
            {
                Console.WriteLine("No active " + typeName);
                return;
            }
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                Console.WriteLine("No method " + handler + " with " + args.Length + " arguments");
                return;
            }
            var values = method.GetParameters()
                .Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture))
                .ToArray();
            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Clicks the active button at that object path, for buttons wired to the same handler.</summary>
        public static void Click(string path)
        {
            var button = Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => PathOf(b.transform) == path);
            if (button == null)
            {
                Console.WriteLine("No active button " + path);
                return;
            }
            Click(button);
        }

        private static void Click(UnityEngine.UI.Button button)
        {
            if (button.interactable)
            {
                try
                {
                    button.onClick.Invoke();
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        /// <summary>Every active Text, Image and Button, one a line, named by its object's path.</summary>
        public static string Screen()
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (var root in Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            {
                Describe(root.transform, lines);
            }
            return string.Join(Environment.NewLine, lines);
        }

        private static void Describe(Transform t, System.Collections.Generic.List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (var c in t.gameObject.GetComponents<Behaviour>().Where(b => b.enabled))
            {
                switch (c)
                {
                    case Text text:
                        lines.Add(PathOf(t) + ": text \"" + text.text + "\"");
                        break;
                    case Image image:
                        lines.Add(PathOf(t) + ": image fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)
                            + (image.sprite != null ? " sprite " + image.sprite.name : string.Empty));
                        break;
                    case UnityEngine.UI.Button button:
                        lines.Add(PathOf(t) + ": button " + (button.interactable ? "interactable" : "not interactable"));
                        break;
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Describe(t.GetChild(i), lines);
            }
        }

        /// <summary>Every active root object with its position and, where it has one, its health.</summary>
        public static string World()
        {
            var roots = Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null);
            return string.Join(Environment.NewLine, roots.Select(g =>
            {
                var health = Health(g);
                return g.name + " " + g.transform.position + (health != null ? " health " + health : string.Empty);
            }));
        }

        public static string Health(GameObject go)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var f = t.GetField("health", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (f != null)
                    {
                        return Convert.ToSingle(f.GetValue(c)).ToString("0.#", CultureInfo.InvariantCulture);
                    }
                }
            }
            return null;
        }
    }
}
