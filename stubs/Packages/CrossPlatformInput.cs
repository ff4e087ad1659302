// Stand-in for Standard Assets' cross-platform input: the on-screen joystick's virtual axes,
// which the host sets here.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string name)
        {
            return axes.TryGetValue(name, out var v) ? v : 0f;
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        internal static void Reset()
        {
            axes.Clear();
        }
    }

    /// <summary>The on-screen joystick; dragTouchId is -1 while no finger drags it.</summary>
    public class Joystick : MonoBehaviour
    {
        public int dragTouchId = -1;
    }
}
