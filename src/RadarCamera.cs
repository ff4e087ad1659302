/*
 * Points the radar camera straight down in LateUpdate, which runs after Update. With rotateRadar
 * on, the camera turns so the player's forward is up; with it off, world +Z is always up.
 */
using UnityEngine;

public class RadarCamera : MonoBehaviour 
{
	[SerializeField]
	Controllers.PlayerController playerController;

	[SerializeField]
	bool rotateRadar = true;


	void LateUpdate()
	{
		if (rotateRadar) {
			transform.rotation = Quaternion.LookRotation (Vector3.down, playerController.transform.forward);
		} else {
			transform.rotation = Quaternion.Euler (90f, 0, 0);
		}
	}
}
