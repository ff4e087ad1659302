/*
 * Base weapon holding the ammo, cooldown and effect settings that subclasses read when firing. On
 * Start, OnStart calls Reload, which fills the magazine from stored ammo. Fire only gates a shot:
 * it checks the cooldown, restarts it, and misfires when the magazine is empty, but subtracts no
 * ammo. Overrides such as Pistol and Uzi call it first and then spend rounds themselves.
 */
using Managers;
using UnityEngine;

namespace Weapons
{
    public class Weapon : MonoBehaviour
    {
        [SerializeField] protected int uid;
        [SerializeField] private bool isPlayersWeapon;
        [SerializeField] protected GameObject muzzlePrefab;
        [SerializeField] protected GameObject bulletHitPrefab;
        [SerializeField] protected GameObject tracePrefab;
        [SerializeField] protected Transform muzzleTransform;
        [SerializeField] protected int damage = 2;
        [SerializeField] protected float rateOfFire = 1, fireRange = 50;
        /// <summary>
        /// The serialized loadedAmmo is replaced at Start by Reload, so the magazine begins with
        /// min(storedAmmo, capacity).
        /// </summary>
        [SerializeField] protected int capacity = 10, loadedAmmo = 10, storedAmmo;
        [SerializeField] protected float impulse = 0.2f;
        [SerializeField] protected string fireClipName, missfireClipName;
        protected float nextFireTime;

        public int Uid { get { return uid; } }

        public float RateOfFire { get { return rateOfFire; } }

        public float Range { get { return fireRange; } }

        public int Damage { get { return damage; } }

        public float Impulse { get { return impulse; } }

        /// <summary>
        /// Ready only once Time.time has moved past nextFireTime, which Fire and Missfire push
        /// forward.
        /// </summary>
        public bool CanShoot { get { return nextFireTime < Time.time; } }

        public int LoadedAmmo { get { return loadedAmmo; } }

        public int StoredAmmo { get { return storedAmmo; } }

        public int Capacity { get { return capacity; } }

        public bool HaveStoredAmmo { get { return storedAmmo > 0; } }

        private void Start()
        {
            OnStart();
        }

        protected virtual void OnStart()
        {
            Reload();
        }

        /// <summary>
        /// Adds to storage with no cap; rounds reach the magazine only through Reload.
        /// </summary>
        public virtual void AddAmmo(int amount)
        {
            storedAmmo += amount;
        }

        public virtual void Reload(bool add = false)
        {
            if (add)
            {
                // Topping up moves only as much as is stored into the free space: capacity 10,
                // loaded 3 and stored 5 give space 7, leaving 8 loaded and 0 stored. If loaded
                // exceeds capacity, space is negative and the surplus goes back to storage.
                int space = capacity - loadedAmmo;
                loadedAmmo += Mathf.Min(storedAmmo, space);
                storedAmmo -= Mathf.Min(storedAmmo, space);
            }
            else
            {
                // A full reload overwrites the loaded count with up to capacity rounds taken from
                // storage, and the rounds loaded before are not added back: stored 25 with
                // capacity 10 gives 10 loaded and 15 stored.
                loadedAmmo = Mathf.Min(storedAmmo, capacity);
                storedAmmo -= loadedAmmo;
            }
        }

        protected virtual void Missfire()
        {
            // Restarts the cooldown, so an empty weapon misfires at most once per fire interval.
            nextFireTime = Time.time + (1/rateOfFire);
            AudioManager.PlaySound(missfireClipName, transform.position, 1);
        }

        public virtual bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal)
        {
            if (!CanShoot) return false;
            // The cooldown starts before the ammo check, so a misfire also costs a full interval.
            // A rateOfFire of 4 gives 0.25 s between shots, while 0 gives infinity and the weapon
            // never becomes ready again.
            nextFireTime = Time.time + (1/rateOfFire);
            if (loadedAmmo < 1)
            {
                Missfire();
                return false;
            }

            return true;
        }
    }
}
