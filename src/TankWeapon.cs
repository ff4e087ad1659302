/*
 * Weapon whose shot is an explosion at the aim point rather than muzzle effects. It spends one
 * loaded round per accepted shot and ignores the hit flag and normal.
 */
using Weapons;

public class TankWeapon : Weapon
{
    [UnityEngine.SerializeField] private UnityEngine.GameObject explosionPrefab;

    public override bool Fire(UnityEngine.Vector3 hitPoint, bool hit, UnityEngine.Vector3 hitNormal)
    {
        // Repeats the base cooldown and misfire checks without calling base.Fire.
        if (!CanShoot) return false;
        nextFireTime = UnityEngine.Time.time + (1/rateOfFire);
        if (loadedAmmo < 1)
        {
            Missfire();
            return false;
        }
        loadedAmmo--;

        // ~GetMask selects every layer except the three named ones; 5 and 10 sit where Rocket
        // passes damageRadius and impulse.
        Explosion.Explode(explosionPrefab, hitPoint, 5, damage, 10, ~UnityEngine.LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"));

        return true;
    }
}
