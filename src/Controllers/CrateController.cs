/*
 * Breakable prop that is pushed by hits and, once its health runs out, reports the kill, replaces
 * itself with a timed debris effect and plays a sound.
 */
using UnityEngine;
using Controllers;

namespace Controllers
{
    public class CrateController : Bot, global::IHitable
    {
        [SerializeField]
        private GameObject destructionPrefab;
        [SerializeField]
        private float destroyAfterDestructTime = 2f;
        [SerializeField]
        private string destructSound;
        private Rigidbody rigid;

        private void Start()
        {
            rigid = GetComponent<Rigidbody>();

            health = healthMax;
        }

        public void Hit(int damage, Vector3 velocity, bool isPlayerDamager)
        {
            // Mission targets ignore hits that do not come from the player, including the push.
            if (isMissionTarget && !isPlayerDamager) return;

            rigid.velocity += velocity;

            Managers.AudioManager.PlaySound("KickCar", transform.position, 1f);
            
            // The push and the impact sound above still apply to a dead crate; only the damage
            // stops here.
            if (IsDead) return;

            health -= damage;           

            if (IsDead)
            {
                InvokeDestroyedEvent();

                if (isPlayerDamager)
                {
                    if (isMissionTarget)
                    {
                        Managers.MissionManager.Instance.OnMissionTargetKill();
                    }
                    else
                    {
                        Managers.GameManager.Instance.OnObjectKill();
                    }
                }

                // Destroy is deferred to the end of the frame, so transform is still valid for the
                // debris and the sound below.
                Destroy(gameObject);
                
                Destroy(Instantiate(destructionPrefab, transform.position, transform.rotation), destroyAfterDestructTime);

                Managers.AudioManager.PlaySound(destructSound, transform.position, 1f);
            }
        }
    }
}
