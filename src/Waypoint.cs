/*
 * Node in a waypoint graph; neighbours lists the nodes an AI car may head to next.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public Waypoint[] neighbours;

    public Waypoint GetRandomNeighbor()
    {
        // Null when there are no neighbours, otherwise one picked uniformly, as the int upper
        // bound of Random.Range is exclusive.
        return neighbours.Length > 0 ? neighbours[Random.Range(0, neighbours.Length)] : null;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, 2f);

        // Draws a line to each neighbour in the editor.
        foreach (var n in neighbours)
        {
            Debug.DrawLine(transform.position, n.transform.position, Color.green);
        }
    }
}
