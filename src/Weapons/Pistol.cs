/*
 * Single-shot weapon: once the base cooldown and ammo gate passes, it spends one round, plays the
 * fire sound, and spawns short-lived muzzle, tracer and optional impact effects aimed from the
 * muzzle at the hit point.
 */
namespace Weapons
{
    public class Pistol : Weapon
    {
        public override bool Fire(UnityEngine.Vector3 hitPoint, bool hit, UnityEngine.Vector3 hitNormal)
        {
            if(!base.Fire(hitPoint, hit, hitNormal)) return false;

            loadedAmmo--;
            Managers.AudioManager.PlaySound(fireClipName, gameObject, 0, 1, 5, 50);

            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.LookRotation(hitPoint-muzzleTransform.position);

            UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(muzzlePrefab, muzzleTransform.position, rotation), 0.5f);
            // The tracer spawns 5 units out along the aim and lives fireRange/300 seconds, so the
            // default 50 gives about 0.17 s.
            UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(tracePrefab, muzzleTransform.position + (hitPoint-muzzleTransform.position).normalized*5, rotation), fireRange/300f);

            if (hit) UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(bulletHitPrefab, hitPoint, UnityEngine.Quaternion.LookRotation(hitNormal)), 5f);

            return true;
        }
    }
}
