using UnityEngine;

namespace Controllers
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private Transform player;
        private PlayerController playerController;
        [SerializeField]
        private float lerpMovementFactor = 5f;
        [SerializeField]
        private float lerpRotationFactor = 40f;

        void Start()
        {
            transform.position = player.position;
            playerController = player.GetComponentInParent<PlayerController>();
        }

        void LateUpdate()
        {
            Vector3 playerForward = player.forward;
            // Follows the player with lerp over the frame's time, so the smoothing does not depend
            // on frame rate.
            transform.position = Vector3.Lerp(transform.position, player.position, Time.deltaTime * lerpMovementFactor);
            // Rotation snaps to the player heading with no smoothing; the rotation factor is not
            // read.
            transform.rotation = Quaternion.LookRotation(playerForward);
        }
    }
}
