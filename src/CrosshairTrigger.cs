/*
 * Keeps a list of targetable rigidbodies inside this trigger, sorted by distance from the trigger
 * each time one enters. Entries drop out on exit or when they report destruction. GetTarget
 * returns the last entry, which is the farthest as of the latest sort.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrosshairTrigger : MonoBehaviour
{
    private List<Transform> items = new List<Transform>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            var t = other.attachedRigidbody.GetComponent<ITargetable>();
            if(t!=null && t.CanTarget())
            {
                t.AddListenerDestroyed(OnObjectRemoved);
                // A rigidbody with several colliders is added once per collider, and each exit
                // removes only one copy.
                items.Add(other.attachedRigidbody.transform);
                items.Sort(new DistanceComparer(transform.position));
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            var t = other.attachedRigidbody.GetComponent<ITargetable>();
            if (t != null)
            {
                t.RemoveListenerDestroyed(OnObjectRemoved);
                items.Remove(other.attachedRigidbody.transform);
            }
        }
    }

    private void OnObjectRemoved(ITargetable t)
    {
        items.Remove((t as MonoBehaviour).transform);
    }

    public Transform GetTarget()
    {
        if (items.Count > 0)
        {
            return items[items.Count - 1];
        }
        return null;
    }

    public void ResetTarget()
    {
        items.Clear();
    }
}
