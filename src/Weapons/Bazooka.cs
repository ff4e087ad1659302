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

		/// <summary>
		/// One rocket sits at the spawn point; firing detaches it and aims it at the hit point.
		/// </summary>
		public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal)
		{		
			if (!base.Fire(hitPoint, hit, hitNormal)) return false;

			loadedAmmo--;
			rocket.transform.SetParent (null);
			rocket.transform.rotation = Quaternion.LookRotation (hitPoint - rocketSpawnpoint.position);
			rocket.Launch ();
			AudioManager.PlaySound(fireClipName, 1);

			return true;
		}

		/// <summary>
		/// A new rocket is attached only when ammo is loaded, so Fire relies on a reload having
		/// happened first.
		/// </summary>
		public override void Reload(bool add = false)
		{
			base.Reload(add);
			if (loadedAmmo > 0)
			{
				// The rocket is parented and zeroed locally so it moves with the launcher until it
				// is fired.
				GameObject tmp = GameObject.Instantiate(rocketPrefab, rocketSpawnpoint.position, rocketSpawnpoint.rotation);
				tmp.transform.parent = rocketSpawnpoint;
				tmp.transform.localPosition = Vector3.zero;
				tmp.transform.localRotation = Quaternion.identity;
				rocket = tmp.GetComponent<Rocket>();
			}
		}

        protected override void OnStart()
        {
            base.OnStart();
        }
    }
}
