/*
 * Receives animation events on a child animator object and forwards them to the PlayerController
 * in its parents, so animation clips decide when transform, attack and recovery steps run. The
 * reload event only plays a sound.
 */
using UnityEngine;
using Controllers;
using Managers;

public class AnimatorEventHandler : MonoBehaviour {
    private PlayerController playerController;

	// Use this for initialization
	void Start () {
        // Found once here, so a PlayerController must exist on this object or a parent before any
        // event fires.
        playerController = GetComponentInParent<PlayerController>();
	}

    public void OnAnimationEnd()
    {
        playerController.OnAnimationEnd();
    }

    public void BecameCar()
    {
        playerController.BecameCar();
    }

    public void BecameRobot()
    {
        playerController.BecameRobot();
    }

    public void OnAnimationKick()
    {
        playerController.OnAnimationKick();
    }

    public void OnAnimationPunch()
    {
        playerController.OnAnimationPunch();
    }

    public void OnAnimationShoot()
    {
        playerController.OnAnimationShoot();
    }

    public void OnAnimationReload()
    {
        AudioManager.PlaySound("Reload", 1f);
    }

    public void OnAnimationRecover()
    {
        playerController.OnAnimationRecover();
    }
}
