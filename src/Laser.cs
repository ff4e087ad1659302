/*
 * A hitscan shot. Once the base Weapon check passes, it spends one round, plays the fire sound and
 * spawns short-lived muzzle, trace and impact effects along the aim line.
 */
using UnityEngine;
using Managers;
using Weapons;

public class Laser : Weapon 
{
    public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal)
    {
        if (!base.Fire(hitPoint, hit, hitNormal)) return false;

        loadedAmmo--;
        AudioManager.PlaySound(fireClipName, gameObject, 0, 1, 5, 50);
        Quaternion shotRotation = Quaternion.LookRotation(hitPoint - muzzleTransform.position);
        Destroy(Instantiate(muzzlePrefab, muzzleTransform.position, shotRotation, muzzleTransform), 0.1f);
        // The trace starts 5 units ahead of the muzzle and lives fireRange / 200 seconds, so a
        // range of 100 gives 0.5 s.
        Destroy(Instantiate(tracePrefab, muzzleTransform.position + (hitPoint - muzzleTransform.position).normalized * 5f, shotRotation), fireRange / 200);
        if (hit)
        {
            Destroy(Instantiate(bulletHitPrefab, hitPoint, Quaternion.LookRotation(hitNormal)), 5);
        }

        return true;
    }
}
