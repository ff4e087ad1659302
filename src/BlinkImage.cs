/*
 * While enabled, toggles the target object every delay seconds; disabling stops the loop and
 * leaves the target in its last state.
 */
using UnityEngine;
using System.Collections;

public class BlinkImage : MonoBehaviour {

    [SerializeField] private GameObject go;
    [SerializeField] private float delay = 1f;

    void OnEnable()
    {
        StartCoroutine(BlinkCoroutine());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator BlinkCoroutine()
    {
        while(true)
        {
            yield return new WaitForSeconds(delay);
            go.SetActive(!go.activeInHierarchy);
        }
    }
}
