// Stand-in for the Unity engine's Camera: nothing is drawn; it projects through its field of view
// onto the Screen's size.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                return Engine.ActiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabledFlag && c.CompareTag("MainCamera"));
            }
        }

        private float Aspect { get { return (float)Screen.width / Screen.height; } }

        private float TanHalfFov { get { return Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var z = Mathf.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            var x = local.x / (z * TanHalfFov * Aspect);
            var y = local.y / (z * TanHalfFov);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var x = position.x / Screen.width * 2f - 1f;
            var y = position.y / Screen.height * 2f - 1f;
            var direction = transform.rotation * new Vector3(x * TanHalfFov * Aspect, y * TanHalfFov, 1f);
            return new Ray(transform.position, direction);
        }
    }
}
