/*
 * Enemy helicopter that chases the player with a NavMeshAgent and, inside attackDistance, turns
 * its model toward the player and fires hitscan shots at a fixed rate. Each shot casts one ray
 * from the model to find an aim point and a second ray from a random muzzle toward that point,
 * then spawns effects and calls Hit on any IHitable that is struck. When its health reaches zero
 * it switches to physics and spins, and after a random delay it swaps materials, explodes and is
 * removed.
 */
using UnityEngine;
using Managers;
using UnityEngine.AI;

namespace Controllers
{
    public class HelicopterController : Bot, global::IHitable
    {
        private Transform playerTransform;
        private PlayerController playerController;
        private NavMeshAgent nav;
        private Rigidbody rigid;
        /// <summary>
        /// Time.time before which Fire does nothing; each shot moves it forward by 1 / rateOfFire.
        /// </summary>
        private float nextFireTime;

        /// <summary>Дистанция на которой начинает атаковать игрока</summary>
        [SerializeField]
        private float attackDistance = 30f;
        /// <summary>Кол-во выстрелов в секунду</summary>
        [SerializeField]
        private float rateOfFire = 1f;
        /// <summary>Трансформа модели</summary>
        [SerializeField]
        private Transform modelTransform;        
        [SerializeField]
        private Transform[] muzzleTransforms;        
        [SerializeField]
        private GameObject muzzlePrefab;        
        [SerializeField]
        private GameObject bulletHitPrefab;        
        [SerializeField]
        private GameObject tracePrefab;
        [SerializeField]
        private int damage = 2;
        [SerializeField]
        private float impulse = 0.2f;

        [SerializeField]
        private string fireClipName;
        [SerializeField]
        private string[] bulletImpactClipNames;
        [SerializeField]
        private float removeAfterDestroyDelay = 20;
        
        /// <summary>Мин. время после которого взорвется</summary>
        [SerializeField]
        private float explodeAfterBurnDelayMin = 2f;
        /// <summary>Макс. время после которого взорвется</summary>
        [SerializeField]
        private float explodeAfterBurnDelayMax = 5f;
        [SerializeField]
        private GameObject explodePrefab;
        [SerializeField]
        private GameObject firePrefab;
        [SerializeField]
        private float damageOnDestroy = 40f;
        [SerializeField]
        private float damageRadiusOnDestroy = 10f;
        [SerializeField]
        private float impulseOnDestroy = 15f;
        [SerializeField]
        private Material destroyedMaterial;


        [SerializeField]
        private int reward = 200;

        private void Start()
        {
            playerTransform =  GameObject.FindGameObjectWithTag("Player").transform;
            playerController = playerTransform.GetComponent<PlayerController>();
            nav = GetComponent<NavMeshAgent>();
            rigid = GetComponent<Rigidbody>();

            // The agent stops 10 units inside firing range, at 20 with the default of 30, so it
            // halts where it can still shoot.
            nav.stoppingDistance = attackDistance - 10;

            health = healthMax;
        }

        private void FixedUpdate()
        {
            if (IsDead || playerController.IsDead)
            {
                return;
            }

            if (Vector3.SqrMagnitude(modelTransform.position - playerTransform.position) < attackDistance * attackDistance)
            {
                // The model turns smoothly toward the player, then its pitch is limited to 70
                // degrees either way. localEulerAngles reads back in the range 0 to 360, which is
                // why ClampAngle is used instead of Mathf.Clamp.
                modelTransform.rotation = Quaternion.Lerp(modelTransform.rotation, Quaternion.LookRotation((playerTransform.position - modelTransform.position)), Time.fixedDeltaTime * 3f);
                modelTransform.localEulerAngles = new Vector3(ClampAngle(modelTransform.localEulerAngles.x, -70, 70), modelTransform.localEulerAngles.y, modelTransform.localEulerAngles.z);

                Fire();
            }
            else
            {
                // Out of range, the model eases back to the body's own orientation.
                modelTransform.localRotation = Quaternion.Lerp(modelTransform.localRotation, Quaternion.identity, Time.fixedDeltaTime * 2f);
            }

            NavMeshHit hit;
            NavMesh.SamplePosition(playerTransform.position, out hit, 100f, LayerMask.GetMask("Road", "SideWalks"));
            // The destination is reset to the player's position on every physics step.
            nav.SetDestination(playerTransform.position);
        }

        private void Fire()
        {
            if (nextFireTime > Time.time)
            {
                return;
            }
            // With rateOfFire 2, shots come at most every 0.5 s.
            nextFireTime = Time.time + 1 / rateOfFire;

            var muzzle = muzzleTransforms[Random.Range(0, muzzleTransforms.Length)];
            var ray = new Ray(modelTransform.position, modelTransform.forward);

            var isHit = false;
            // If the model ray hits nothing, the aim point is the ray's end at attackDistance and
            // the normal faces back along the shot.
            var hitPoint = ray.GetPoint(attackDistance);
            var hitNormal = -ray.direction;
            RaycastHit r;
            // The mask inverts the listed layers, so triggers and raycast-ignored layers never
            // stop a shot.
            if (Physics.Raycast(ray, out r, attackDistance, ~LayerMask.GetMask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast")))
            {
                isHit = true;
                hitPoint = r.point;
                hitNormal = r.normal;
            }

            var muzzleRay = new Ray(muzzle.position, hitPoint - muzzle.position);
            // The second ray starts at the chosen muzzle. Anything it meets before the aim point
            // becomes the impact, so cover between the muzzle and the target takes the shot.
            if (Physics.Raycast(muzzleRay, out r, attackDistance, ~LayerMask.GetMask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast")))
            {
                isHit = true;
                hitPoint = r.point;
                hitNormal = r.normal;
            }


            AudioManager.PlaySound(fireClipName, muzzle.gameObject, 0f, 1f, 10f, 60f);

            var muzzleRot = Quaternion.LookRotation(hitPoint - muzzle.position);
            Destroy(Instantiate(muzzlePrefab, muzzle.position, muzzleRot), 0.5f);
            // The tracer starts 5 units out along the shot and lives attackDistance/300 seconds,
            // which is 0.1 s at the default 30.
            Destroy(Instantiate(tracePrefab, muzzle.position + (hitPoint - muzzle.position).normalized * 5f, muzzleRot), attackDistance/300f);


            if (isHit)
            {
                Destroy(Instantiate(bulletHitPrefab, hitPoint, Quaternion.LookRotation(hitNormal)), 5f);
                AudioManager.PlaySound(bulletImpactClipNames[Random.Range(0, bulletImpactClipNames.Length)], hitPoint, 1f);

                global::IHitable hit = null;
                // The IHitable on the collider's rigidbody is preferred, so hits on child
                // colliders reach the component on the body's object.
                if (r.collider.attachedRigidbody != null)
                {
                    hit = r.collider.attachedRigidbody.GetComponent<global::IHitable>();
                }
                else
                {
                    hit = r.collider.GetComponent<global::IHitable>();
                }

                if (hit != null)
                {
                    // The impulse follows the model's facing, not the muzzle ray.
                    hit.Hit(damage, modelTransform.forward * impulse, false);
                }
            }
        }

        /// <summary>
        /// Clamps an angle in degrees to the arc from min to max using 0 to 360 values. With min
        /// -70 and max 70: 280 becomes 290 (that is, -70), 100 becomes 70, and 300 is kept. Each
        /// check folds values over 180 into the lower half, and the inverse flag flips the
        /// comparison when exactly one of the two values was folded.
        /// </summary>
        private float ClampAngle(float angle, float min, float max)
        {
            angle = Mathf.Repeat(angle, 360);
            min = Mathf.Repeat(min, 360);
            max = Mathf.Repeat(max, 360);
            bool inverse = false;
            float tmin = min;
            float tangle = angle;
            if (min > 180)
            {
                inverse = !inverse;
                tmin -= 180;
            }
            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }
             
            bool result = !inverse ? tangle > tmin : tangle < tmin;
            if (!result)
                angle = min;
             
            inverse = false;
            tangle = angle;
            float tmax = max;
            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }
            if (max > 180)
            {
                inverse = !inverse;
                tmax -= 180;
            }
             
            result = !inverse ? tangle < tmax : tangle > tmax;
            if (!result)
                angle = max;

            return angle;
        }

        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // The impulse is applied even after death, so the wreck can still be knocked around.
            rigid.velocity += impulse;

            if (IsDead) return;

            health -= damage;

            if (IsDead)
            {
                InvokeDestroyedEvent();

                // Handing the body to physics and turning off the agent lets the wreck fall.
                rigid.isKinematic = false;
                nav.enabled = false;

                StartCoroutine(DestroyCoroutine());

                // Only player kills are counted and paid.
                if (isPlayerDamager)
                {
                    GameManager.Instance.OnHelicopterKill();
                    GameManager.Instance.AddMoney(reward);
                }
            }
        }

        private System.Collections.IEnumerator DestroyCoroutine()
        {
            // A one-off spin so the falling wreck rotates.
            rigid.AddTorque(0, 1, 0.5f, ForceMode.VelocityChange);

            GetComponentInChildren<Animator>().SetTrigger("Death");

            var explodeDelay = Random.Range(explodeAfterBurnDelayMin, explodeAfterBurnDelayMax);

            // The fire lasts removeAfterDestroyDelay plus the random delay, so it ends with the
            // object: 23 s for 20 plus 3.
            Destroy(Instantiate(firePrefab, modelTransform.position, Quaternion.identity, transform), removeAfterDestroyDelay + explodeDelay);
            AudioManager.PlaySound("Fire", modelTransform.gameObject, removeAfterDestroyDelay + explodeDelay, 1f, 5f, 50f);

            yield return new WaitForSeconds(explodeDelay);

            // After the burn delay, every child mesh gets the destroyed material at once.
            foreach (var mr in GetComponentsInChildren<MeshRenderer>())
            {
                mr.sharedMaterial = destroyedMaterial;
            }
            

            // Removal is scheduled before the explosion, so the wreck stays for
            // removeAfterDestroyDelay seconds after exploding.
            Destroy(gameObject, removeAfterDestroyDelay);

            Explosion.Explode(explodePrefab, modelTransform.position, damageRadiusOnDestroy, damageOnDestroy, impulseOnDestroy, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), false);
        }
    }
}
