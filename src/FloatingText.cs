/*
 * Shows a text label that rises at a constant speed and destroys itself once its lifetime ends.
 * The public fields must be set before Start runs, because Start copies them into the label only
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour
{
    public string text;
    public float speed;
    public float lifetime;
    public bool isRed;
    private float deathTime;

    void Start()
    {
        deathTime = Time.time + lifetime;

        GetComponentInChildren<Text>().text = text;
        GetComponentInChildren<Text>().color = isRed ? Color.red : Color.green;
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += Vector3.up * speed * Time.deltaTime;

        if (deathTime <= Time.time) Destroy(gameObject);
    }
}
