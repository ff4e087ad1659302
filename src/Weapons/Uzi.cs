/*
 * Burst weapon: each accepted Fire spends up to shotsPerTime rounds at once. A coroutine then
 * plays muzzle, tracer, impact and sound effects for each round 0.1 s apart, all aimed at the hit
 * point captured when firing.
 */
using System.Collections;

namespace Weapons
{
    public class Uzi : Weapon
    {
        [UnityEngine.SerializeField] private int shotsPerTime = 5;

        public override bool Fire(UnityEngine.Vector3 hitPoint, bool hit, UnityEngine.Vector3 hitNormal)
        {
            if (!base.Fire(hitPoint, hit, hitNormal)) return false;

            // base.Fire ensured at least one round is loaded, so with 3 loaded and shotsPerTime 5
            // this fires 3 and empties the magazine.
            int shootCount = UnityEngine.Mathf.Min(loadedAmmo, shotsPerTime);
            loadedAmmo -= shootCount;

            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.LookRotation(hitPoint - muzzleTransform.position);

            // A new burst cancels any unfinished one; that burst's ammo was already spent, so its
            // remaining shots show no effects.
            StopAllCoroutines();
            StartCoroutine(MuzzlesCoroutine(rotation, (hitPoint - muzzleTransform.position).normalized, shootCount, hit, hitPoint, hitNormal));

            return true;
        }

        private IEnumerator MuzzlesCoroutine(UnityEngine.Quaternion rotation, UnityEngine.Vector3 dir, int count, bool hit, UnityEngine.Vector3 hitPoint, UnityEngine.Vector3 hitNormal)
        {
            for (int i = 0; i < count; i++)
            {
                // Muzzle position is reread on each step, but rotation, direction and hit point
                // stay as captured.
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(muzzlePrefab, muzzleTransform.position, rotation), 0.5f);
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(tracePrefab, muzzleTransform.position + dir * 5, rotation), fireRange / 300f);
                if (hit)
                    UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(bulletHitPrefab, hitPoint, UnityEngine.Quaternion.LookRotation(hitNormal)), 5f);
                Managers.AudioManager.PlaySound(fireClipName, gameObject, 0, 1, 5, 50);

                yield return new UnityEngine.WaitForSeconds(0.1f);
            }
        }
    }
}
