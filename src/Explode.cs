/*
 * Destroys its object after destroyDelay and plays a one-shot 3D sound on it, with minimum
 * distance 20 and maximum distance soundRange.
 */
using UnityEngine;
using Managers;

public class Explode : MonoBehaviour {

    [SerializeField] private string soundName = "Explosion";
    [SerializeField] private float soundRange = 100;

    [SerializeField] private float destroyDelay = 1f;

    void Start () {
        Destroy(gameObject, destroyDelay);
        AudioManager.PlaySound(soundName, gameObject, 0f, 1,20,soundRange);
    }
}
