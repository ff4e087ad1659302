/*
 * Plays the click sound each time the Button on this object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Managers;

[RequireComponent(typeof(Button))]
public class ClickSound : MonoBehaviour {

	void Start () {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            AudioManager.PlaySound("Click", 1f);
        });
	}
}
