/*
 * Locks a button for a set time after StartCooldown and shows the remaining time as an image fill
 * going from full to empty. Disabling the object or setting Cooldown cancels a running cooldown
 * and unlocks the button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Managers;

public class ButtonCooldown : MonoBehaviour {

    [SerializeField]
    private Button button;
    [SerializeField]
    private Image image;
    [SerializeField]
    private float cooldown = 3f;

    public float Cooldown
    {
        get
        {
            return cooldown;
        }
        set
        {
            cooldown = value;
            // Reuses the disable reset, so the new duration applies from the next StartCooldown.
            OnDisable();
        }
    }

    void Start()
    {
        image.fillAmount = 0f;
    }

    void OnDisable()
    {
        StopAllCoroutines();
        button.interactable = true;
        image.fillAmount = 0f;
    }

    public void StartCooldown()
    {
        StartCoroutine(CooldownCoroutine());
    }

    IEnumerator CooldownCoroutine()
    {
        var cdEndTime = Time.time + cooldown;
        button.interactable = false; 

        while (cdEndTime > Time.time)
        {
            // With cooldown 3 and 1 second elapsed, the fill is 2/3.
            image.fillAmount = Mathf.Clamp01((cdEndTime - Time.time) / cooldown);
            yield return null;
        }

        image.fillAmount = 0f;
        button.interactable = true;
    }
}
