/*
 * Base for targetable non-player actors. It holds health, a dead check, a destroyed notification
 * that listeners register through public methods and subclasses raise, and an animation-busy flag
 * that animation events clear.
 */
using UnityEngine;

public class Bot : MonoBehaviour, ITargetable {
    [SerializeField]
    protected GameObject mapIconTarget;

    [SerializeField]
    protected int healthMax;

    protected int health;

    private System.Action<ITargetable> destroyedEvent;

    [HideInInspector]
    public bool isMissionTarget;

    protected bool isAnimating;

    /// <summary>
    /// Health starts at zero, so an actor counts as dead until a subclass fills it.
    /// </summary>
    public bool IsDead { get { return health <= 0; }}

    public virtual Vector3 GetCenter()
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();

        Vector3 center = Vector3.zero;

        foreach (var collider in colliders)
        {
            center += collider.bounds.center;
        }

        // Averages the bounds centers of all child colliders; with no colliders this divides zero
        // by zero and every component becomes NaN.
        center /= colliders.Length;

        return center;
    }

    protected void InvokeDestroyedEvent()
    {
        // A delegate with no subscribers is null, hence the check.
        if (destroyedEvent != null)
        {
            destroyedEvent(this);
        }
    }

    protected event System.Action<ITargetable> DestroyedEvent
    {
        add
        {
            destroyedEvent += value;
        }
        remove
        {
            destroyedEvent -= value;
        }
    }

    public void AddListenerDestroyed(System.Action<ITargetable> handler)
    {
        DestroyedEvent += handler;
    }

    public void RemoveListenerDestroyed(System.Action<ITargetable> handler)
    {
        DestroyedEvent -= handler;
    }

    public bool CanTarget()
    {
        return !IsDead;
    }

    public virtual void OnAnimationEnd()
    {
        isAnimating = false;
    }
}
