/*
 * Forwards animation events from a child animator to the Bot and, if present, the
 * TransformerController in its parents; the recover and shoot events are accepted but do nothing.
 */
using UnityEngine;
using Controllers;
using Managers;

public class BotAnimatorEventHandler : MonoBehaviour {
    private Bot bot;
    private TransformerController transformer;
    
    void Start()
    {
        bot = GetComponentInParent<Bot>();
        transformer = GetComponentInParent<TransformerController>();
    }

    public void OnAnimationEnd()
    {
        bot.OnAnimationEnd();
    }

    public void OnAnimationRecover()
    {
    }

    public void OnAnimationShoot()
    {
    }

    public void OnAnimationKick()
    {
        if(transformer != null)
        {
            transformer.Kick();
        }
    }
}
