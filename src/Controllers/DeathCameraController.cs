/*
 * Death-view camera that drifts away from the player and smoothly turns to keep looking at them.
 */
using UnityEngine;
using Managers;

namespace Controllers
{
    public class DeathCameraController : MonoBehaviour
    {
        [SerializeField]
        private Transform player;
        [SerializeField]
        private float lerpRotationFactor = 3f;
        
        private void LateUpdate()
        {
            // Each second it moves opposite the player's facing plus a fixed up-and-sideways
            // offset.
            transform.position += (-player.forward + new Vector3(1, 1, 0)) * Time.deltaTime;
            transform.rotation =
                Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(player.position - transform.position),
                    Time.deltaTime * lerpRotationFactor);
        }
    }
}
