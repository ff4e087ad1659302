/*
 * Each frame, pins the object's rotation to fixed X and Z angles. It keeps the current Y angle
 * unless isYStatic fixes Y as well.
 */
using UnityEngine;

public class MapPoint : MonoBehaviour
{
    [SerializeField]
    private float staticX, staticY, staticZ;
    [SerializeField]
    private bool isYStatic;
    // Update is called once per frame
    void Update()
    {
        transform.rotation = Quaternion.Euler(staticX, isYStatic ? staticY : transform.rotation.eulerAngles.y, staticZ);
    }
}
