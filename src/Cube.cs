/*
 * A pickup that acts when a Player-tagged collider enters its trigger. It grants the player 25
 * health, 50 shield or 50 energy according to its type, plays the matching sound and destroys
 * itself.
 */
using UnityEngine;
using Controllers;
using Managers;

public class Cube : MonoBehaviour
{
    [SerializeField]private CubeType myType;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            switch (myType)
            {
                case CubeType.hp:
                    PlayerController.instance.AddHP(25);
                    AudioManager.PlaySound("hpCube");
                    break;
                case CubeType.shield:
                    PlayerController.instance.AddShield(50);
                    AudioManager.PlaySound("shieldCube");
                    break;
                case CubeType.energy:
                    PlayerController.instance.AddEnergy(50);
                    AudioManager.PlaySound("energyCube");
                    break;
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The type is held in a private serialized field, so it is chosen per prefab in the inspector.
    /// </summary>
    private enum CubeType { hp,shield,energy}
}
