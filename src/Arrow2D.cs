/*
 * Rotates a screen arrow about its z axis toward a world target, using the angle between the
 * camera's forward and the camera-to-target direction on the XZ plane.
 */
using UnityEngine;

public class Arrow2D : MonoBehaviour {

    public Transform targetTransform;
    [SerializeField]
    private float smoothRotation = 5f;

	void Update () {
		if(targetTransform != null && Camera.main != null)
		{
			var heading = (targetTransform.position - Camera.main.transform.position);
			var cameraVectorProjected = Camera.main.transform.forward;
			// DeltaAngle gives the signed shortest difference; camera facing z (90°) and target
			// along x (0°) gives -90.
			float angle = Mathf.DeltaAngle(Mathf.Atan2(cameraVectorProjected.z, Camera.main.transform.forward.x)*Mathf.Rad2Deg,Mathf.Atan2(heading.z, heading.x)*Mathf.Rad2Deg);
			transform.localEulerAngles = new Vector3(0, 0, angle);
		}
	}
}
