/*
 * Sets the gizmo color in the editor but draws no shape.
 */
using UnityEngine;

public class HumanWaypoint : MonoBehaviour {

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
    }
}
