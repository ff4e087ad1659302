/*
 * Exposes a center point, a CanTarget check, and add and remove hooks for destruction callbacks
 * that receive the destroyed object.
 */
using System;
using UnityEngine;

public interface ITargetable
{
    void AddListenerDestroyed(Action<ITargetable> handler);

    void RemoveListenerDestroyed(Action<ITargetable> handler);

    Vector3 GetCenter();

    bool CanTarget();
}
