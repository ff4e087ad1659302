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
            // The player, or its car, loses its health plus shield in one blow; any other target
            // takes a blow that no health survives.
            var player = Controllers.PlayerController.instance;
            hitable.Hit(hitable is Controllers.PlayerController || hitable is PlayerCar ? (int)player.Health + (int)player.Shield : int.MaxValue, Vector3.zero, false);
            if (hitable is Controllers.CarController && (hitable as Controllers.CarController).IsPlayerControlling)
            {
                FindObjectOfType<Controllers.PlayerController>().Hit(1000, Vector3.zero, false);
            }
        }
    }
}
