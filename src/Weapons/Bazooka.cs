/*
 * Each reload that leaves ammo loaded spawns a rocket parented at the spawn point. Each shot
 * detaches that rocket, aims it at the hit point and launches it, so Fire depends on Reload having
 * created a rocket first.
 */
using UnityEngine;
using Managers;

namespace Weapons
{	
	public class Bazooka : Weapon 
	{
		[SerializeField]
		GameObject rocketPrefab;
		[SerializeField]
		Transform rocketSpawnpoint;

		Rocket rocket;

		public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal)
		{		
			if (!base.Fire(hitPoint, hit, hitNormal)) return false;

			loadedAmmo--;
			// Unparenting first lets the rocket fly without following the weapon's movement.
			rocket.transform.SetParent (null);
			rocket.transform.rotation = Quaternion.LookRotation (hitPoint - rocketSpawnpoint.position);
			rocket.Launch ();
			AudioManager.PlaySound(fireClipName, 1);

			return true;
		}

		public override void Reload(bool add = false)
		{
			base.Reload(add);
			if (loadedAmmo > 0)
			{
				GameObject rocketObject = GameObject.Instantiate(rocketPrefab, rocketSpawnpoint.position, rocketSpawnpoint.rotation);
				rocketObject.transform.parent = rocketSpawnpoint;
				// Local position and rotation are reset after parenting, so the rocket sits
				// exactly on the spawn point.
				rocketObject.transform.localPosition = Vector3.zero;
				rocketObject.transform.localRotation = Quaternion.identity;
				rocket = rocketObject.GetComponent<Rocket>();
			}
		}

        protected override void OnStart()
        {
            base.OnStart();
        }
    }
}
