/*
 * Stands in for the player's car in damage handling. Its death state and incoming hits are
 * forwarded to the player, and while moving it damages hittable objects it touches.
 */
using UnityEngine;

public class PlayerCar : MonoBehaviour, IHitable
{

    public bool IsDead
    {
        get
        {
            return Controllers.PlayerController.instance.Health <= 0;
        }
    }

    [SerializeField]
    private Rigidbody rigid;

    protected virtual void OnTriggerEnter(Collider other)
    {
        // Below a speed of 2 nothing happens. The later sqrMagnitude > 4 test is the same
        // threshold, since 2 squared is 4.
        if (rigid.velocity.magnitude < 2)
        {
            return;
        }

        IHitable otherHitable = other.attachedRigidbody == null ? other.GetComponent<IHitable>() : other.attachedRigidbody.GetComponent<IHitable>();
        if (otherHitable != null)
        {
            if (rigid.velocity.sqrMagnitude > 4)
            {
                // Targets on a rigidbody tagged Vehicle get a unit-length impulse in the direction
                // of travel. All other targets get the full velocity.
                otherHitable.Hit(Controllers.PlayerController.instance.kickDamage, other.attachedRigidbody == null || !other.attachedRigidbody.CompareTag("Vehicle") ? rigid.velocity : rigid.velocity.normalized, true);
            }
        }
    }

    public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
    {
        Controllers.PlayerController.instance.Hit(damage, impulse, false);
    }
}
