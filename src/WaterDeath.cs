using UnityEngine;

public class WaterDeath : MonoBehaviour {
    void OnTriggerEnter(Collider other)
    {
        IHitable hitable = null;

        if (other.attachedRigidbody != null)
        {
            hitable = other.attachedRigidbody.GetComponent<IHitable>();
        }
        else
        {
            hitable = other.GetComponent<IHitable>();
        }

        if (hitable != null && !hitable.IsDead)
        {
            // The hit equals health plus shield, so the target is meant to lose everything in one
            // blow.
            hitable.Hit((int)Controllers.PlayerController.instance.Health + (int)Controllers.PlayerController.instance.Shield, Vector3.zero, false);
            if (hitable is Controllers.CarController && (hitable as Controllers.CarController).IsPlayerControlling)
            {
                FindObjectOfType<Controllers.PlayerController>().Hit(1000, Vector3.zero, false);
            }
        }
    }
}
