/*
 * Two comparers order items by squared distance to a point fixed at construction, nearest first,
 * and treat distances within Mathf.Epsilon as equal. One works on transforms, the other on
 * waypoints through their transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistanceComparer : IComparer<Transform>
{
    private Vector3 position;

    public DistanceComparer(Vector3 pos)
    {
        position = pos;
    }

    public int Compare(Transform x, Transform y)
    {
        // Squared distances keep the order of real distances without a square root.
        var a = Vector3.SqrMagnitude(x.position - position);
        var b = Vector3.SqrMagnitude(y.position - position);
        if (Mathf.Abs(a - b) < Mathf.Epsilon)
        {
            return 0;
        }
        if (a < b)
        {
            return -1;
        }
        return 1;
    }
}

public class WaypointsDistanceComparer : IComparer<Waypoint>
{
    private Vector3 position;

    public WaypointsDistanceComparer(Vector3 pos)
    {
        position = pos;
    }

    public int Compare(Waypoint x, Waypoint y)
    {
        var a = Vector3.SqrMagnitude(x.transform.position - position);
        var b = Vector3.SqrMagnitude(y.transform.position - position);
        if (Mathf.Abs(a - b) < Mathf.Epsilon)
        {
            return 0;
        }
        if (a < b)
        {
            return -1;
        }
        return 1;
    }
}
