using UnityEngine;

/// <summary>
/// Moves the object along its own forward axis at a fixed world speed.
/// </summary>
public class ProjectileFly : MonoBehaviour
{
    /// <summary>
    /// Static, so every projectile shares this speed of 60 units per second.
    /// </summary>
    private static float speed = 60f;

	// Update is called once per frame
	private void Update ()
    {
        transform.Translate(transform.forward*Time.deltaTime*speed, Space.World);
	}
}
