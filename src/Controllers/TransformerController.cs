/*
 * Drives a soldier that fights both in melee and at range, once per physics tick. While following,
 * it chases the player on the nav mesh and faces them on arrival. It shoots when the player is
 * inside weapon range but beyond melee distance, and switches the animator to melee when closer.
 * Outside weapon range it resumes the chase, and it removes itself once past destroyRange. When
 * not following, it hides itself on reaching its nav target.
 */
using Managers;
using UnityEngine;

namespace Controllers
{
    public class TransformerController : SoldierController
    {
        [SerializeField] private float meleeRange = 4f;

        protected override void FixedUpdate()
        {
            // Nothing runs while either side is dead or isAnimating is set, so nav destinations
            // and animator flags keep their last values.
            if (IsDead || playerController.IsDead || isAnimating)
                return;

            if (isFollow)
            {
                nav.SetDestination(playerTransform.position);
                if (nav.remainingDistance <= nav.stoppingDistance)
                {
                    // Turning happens here because the agent stops at its stopping distance;
                    // flattening onto the ground plane keeps the rotation to yaw only.
                    transform.rotation = Quaternion.Lerp(transform.rotation, 
                        Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - transform.position, Vector3.up)), 
                        Time.fixedDeltaTime * 5f);
                }
                var sqrMagn = Vector3.SqrMagnitude(transform.position - playerTransform.position);
                // The squared distance is tested against Range² − 5; with Range 10 the band starts
                // below 95, about 9.75 units.
                if (sqrMagn < weapon.Range * weapon.Range-5)
                {
                    nav.Stop();
                    // The squared distance is compared with meleeRange as is, so the default 4
                    // puts the melee switch at 2 units.
                    if (sqrMagn > meleeRange)
                    {
                        if (weapon.CanShoot)
                        {
                            var r = new Ray(transform.position + Vector3.up * 1, transform.forward);
                            Debug.DrawLine(r.origin, r.GetPoint(weapon.Range), Color.green, 0.5f);
                            // The listed trigger layers are masked out, and only a hit whose
                            // rigidbody is tagged Player counts.
                            if (Physics.Raycast(r,out var hitInfo, weapon.Range, ~LayerMask.GetMask("Triggers",
                                    "TrafficTriggers",
                                    "PlayerCarTrigger",
                                    "Ignore Raycast")) && hitInfo.collider.attachedRigidbody != null && 
                                hitInfo.collider.attachedRigidbody.CompareTag("Player"))
                            {
                                weapon.Fire(hitInfo.point, true, hitInfo.normal);
                                hitInfo.collider.attachedRigidbody.GetComponent<global::IHitable>().Hit(weapon.Damage,Vector3.zero,false);
                            }
                        }
                        // Set whenever the player is in the ranged band, even while the weapon
                        // cannot shoot.
                        animator.SetBool("Attacking", true);
                    }
                    else
                    {
                        animator.SetBool("Attacking", false);
                        animator.SetBool("AttackingMelee", true);
                    }
                }
                else
                {
                    nav.Resume();
                    animator.SetBool("Attacking", false);
                    animator.SetBool("AttackingMelee", false);

                    // Destroy takes effect at the end of the frame, so the event call below still
                    // runs on this object.
                    if (sqrMagn > destroyRange*destroyRange)
                    {
                        Destroy(gameObject);
                        InvokeDestroyedEvent();
                    }
                }
            }
            else
            {
                animator.SetBool("Attacking", false);
                // With no follow target the agent keeps its last destination; on arrival it is
                // marked as not outside and deactivated.
                if (nav.remainingDistance <= nav.stoppingDistance)
                {
                    IsOutside = false;
                    gameObject.SetActive(false);
                }
            }
        }

        public void Kick()
        {
            var sqrMagn = Vector3.SqrMagnitude(transform.position - playerTransform.position);
            // Distance is re-checked at the moment of the kick with the same unsquared threshold,
            // so a player who stepped away takes no damage.
            if (sqrMagn <= meleeRange)
            {
                // Fixed 25 damage; the soldier's position goes into the impulse argument.
                playerController.Hit(25,transform.position,false);
            }
        }

        public override void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // Checked before subtracting so a dead soldier cannot die twice; the second check
            // catches the hit that crosses zero.
            if (IsDead)
                return;
            health -= damage;
            if (IsDead)
            {
                StartCoroutine(DeathCoroutine());
                if (isPlayerDamager)
                {
                    GameManager.Instance.OnSoldierKill();
                    // Integer Random.Range excludes the upper bound, so with reward 3 the payout
                    // is 1, 2 or 3.
                    GameManager.Instance.AddMoney(Random.Range(1, reward + 1));
                }
            }
            else
            {
                animator.SetTrigger("Hit");
            }
        }
    }

}
