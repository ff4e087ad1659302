using UnityEngine;
using Controllers;
using Managers;

public class Cube : MonoBehaviour
{
    [SerializeField]private type myType;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            switch (myType)
            {
                case type.hp:
                    PlayerController.instance.AddHP(25);
                    AudioManager.PlaySound("hpCube");
                    break;
                case type.shield:
                    PlayerController.instance.AddShield(50);
                    AudioManager.PlaySound("shieldCube");
                    break;
                case type.energy:
                    PlayerController.instance.AddEnergy(50);
                    AudioManager.PlaySound("energyCube");
                    break;
            }
            // The pickup is consumed by any collider tagged Player, whatever its type.
            Destroy(gameObject);
        }
    }

    private enum type { hp,shield,energy}
}
