/*
 * Kills any damageable object that leaves the trigger volume, looking for IHitable on the attached
 * rigidbody first and on the collider otherwise. If the object is a car the player is driving, the
 * player also takes a separate hit of 1000.
 */
using UnityEngine;

public class OutOfMapDeath : MonoBehaviour
{
    void OnTriggerExit(Collider other)
    {
        IHitable hitable = null;

        if(other.attachedRigidbody != null)
        {
            hitable = other.attachedRigidbody.GetComponent<IHitable>();
        }
        else
        {
            hitable = other.GetComponent<IHitable>();
        }

        if (hitable != null && !hitable.IsDead)
        {
            hitable.Hit(100000, Vector3.zero, false);
            if(hitable is Controllers.CarController && (hitable as Controllers.CarController).IsPlayerControlling)
            {
                FindObjectOfType<Controllers.PlayerController>().Hit(1000, Vector3.zero, false);
            }
        }
    }
}
