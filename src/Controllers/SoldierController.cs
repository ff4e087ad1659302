/*
 * Runs an enemy soldier that chases the player on the NavMesh and fires its weapon while in range.
 * After Return, it walks to a given point and then hides itself. When hit, the nav agent is
 * switched off so the rigidbody can take the impulse, and OnAnimationEnd switches it back on.
 * Killing blows from the player pay money and raise the wanted level. A soldier that falls behind
 * beyond destroyRange is destroyed.
 */
namespace Controllers
{
    using UnityEngine;
    using UnityEngine.AI;
    using System.Collections;

    public class SoldierController : Bot, global::IHitable

    {
        [SerializeField] protected Weapons.Weapon weapon;

        protected float nextFireTime;


        protected Transform playerTransform;
        protected PlayerController playerController;
        protected NavMeshAgent nav;
        protected Animator animator;
        protected Rigidbody rigid;

        /// <summary>
        /// Set while chasing the player: Return clears it and Follow sets it again.
        /// </summary>
        protected bool isFollow;

        [SerializeField] protected float destroyRange = 200;
        [SerializeField] protected int reward = 100;
        [SerializeField] int wantedLevelForKill = 20;

        /// <summary>
        /// Set by Follow and cleared when a returning soldier reaches its point and deactivates.
        /// </summary>
        public bool IsOutside { get; protected set; }

        /// <summary>
        /// Needs PlayerController.instance, which the player sets in Awake. Stopping 10 units
        /// inside weapon range keeps the player in reach: a range of 40 stops the agent at 30.
        /// </summary>
        void Start()
        {
            nav = GetComponent<NavMeshAgent>();
            animator = GetComponentInChildren<Animator>();
            rigid = GetComponent<Rigidbody>();
            playerTransform = PlayerController.instance.transform;
            playerController = PlayerController.instance;
            isFollow = true;
            nav.stoppingDistance = weapon.Range - 10;
            health = healthMax;
        }

        public void Follow()
        {
            // Follow can run on an inactive soldier before Start has fetched the agent, hence this
            // fallback lookup.
            if (nav == null)
                nav = GetComponent<NavMeshAgent>();
            nav.stoppingDistance = weapon.Range - 10;
            isFollow = true;
            IsOutside = true;
            gameObject.SetActive(true);
        }

        public void Return(Vector3 destination)
        {
            // Once within 5 units of the destination, FixedUpdate hides the soldier.
            nav.stoppingDistance = 5;
            nav.SetDestination(destination);
            isFollow = false;
        }

        protected virtual void FixedUpdate()
        {
            if (IsDead || playerController.IsDead || isAnimating)
                return;

            if (isFollow)
            {
                nav.SetDestination(playerTransform.position);

                // Turns toward the player, flattened to the horizontal, only once the agent has
                // stopped.
                if (nav.remainingDistance <= nav.stoppingDistance)
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - transform.position,Vector3.up)), Time.fixedDeltaTime*5);
                
                if ((transform.position-playerTransform.position).sqrMagnitude < weapon.Range * weapon.Range)
                {
                    if (weapon.CanShoot)
                    {
                        // The ray starts one unit up and follows the soldier's facing, not a line
                        // to the player. Whatever rigidbody it hits takes the weapon's damage,
                        // flagged as not from the player.
                        var ray = new Ray(transform.position + Vector3.up * 1f, transform.forward);
                        Debug.DrawLine(ray.origin, ray.GetPoint(weapon.Range), Color.green, 0.5f);
                        RaycastHit hit;
                        if (Physics.Raycast(ray, out hit, weapon.Range, ~LayerMask.GetMask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast")) && hit.collider.attachedRigidbody != null)
                        {
                            weapon.Fire(hit.point, true, hit.normal);
                            hit.collider.attachedRigidbody.GetComponent<global::IHitable>().Hit(weapon.Damage, Vector3.zero, false);
                        }
                    }
                    animator.SetBool("Attacking", true);
                }
                else
                {
                    animator.SetBool("Attacking", false);
                    // Compares squared distances: a destroyRange of 200 means beyond 40000.
                    if ((transform.position - playerTransform.position).sqrMagnitude > destroyRange * destroyRange)
                    {
                        Destroy(gameObject);
                        InvokeDestroyedEvent();
                    }
                }
            }
            else
            {
                animator.SetBool("Attacking", false);
                // pathPending is checked so a freshly set destination is not mistaken for already
                // reached.
                if (!nav.pathPending && nav.remainingDistance <= nav.stoppingDistance)
                {
                    IsOutside = false;
                    gameObject.SetActive(false);
                }

            }
        }

        void Update()
        {
            animator.SetFloat("Speed", nav.velocity.magnitude);
        }

        /// <summary>
        /// The impulse is added even to a dead body, but health, animation and rewards change only
        /// for a living one. The reward is a random integer from 1 to reward inclusive. A living
        /// soldier hit with an impulse above speed 1 plays the knock-back and a scream, and
        /// otherwise a flinch. isAnimating stays set until OnAnimationEnd.
        /// </summary>
        public virtual void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // The agent is turned off first, so the body is no longer kinematic when the impulse
            // is added.
            if (!IsDead)
                Activate(false);
            rigid.velocity += impulse;
            if (IsDead)
                return;

            health -= damage;

            isAnimating = true;
            if (IsDead)
            {
                StartCoroutine(DeathCoroutine());
                if(isPlayerDamager)
                {
                    Managers.GameManager.Instance.OnSoldierKill();
                    Managers.GameManager.Instance.AddMoney(Random.Range(1, reward+1));
                    Managers.WantedLevelManager.instance.AddWantedPercents(wantedLevelForKill);
                }
            }
            else
                if (impulse.sqrMagnitude > 1)
            {
                animator.SetTrigger("DeathBack");
                    Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);
            }
            else
                animator.SetTrigger("Hit");
        }

        protected void Activate(bool activate)
        {
            // The kinematic flag and the agent move together: true gives agent-driven movement,
            // and false hands the body to physics.
            rigid.isKinematic = activate;
            nav.enabled = activate;
        }

        public override void OnAnimationEnd()
        {
            base.OnAnimationEnd();
            // After a hit animation, agent control comes back.
            Activate(true);
        }

        protected IEnumerator DeathCoroutine()
        {
            // The destroyed event is raised at once, before the body finishes falling.
            InvokeDestroyedEvent();
            Activate(false);
            animator.SetBool("IsDead", true);
            Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);
            // After this turn, forward points against the velocity, so the test below gives
            // DeathBack. DeathForward can only come when the speed is 1 or less.
            if (rigid.velocity.sqrMagnitude > 1)
                transform.rotation = Quaternion.LookRotation(-rigid.velocity, Vector3.up);
            if (Vector3.Dot(rigid.velocity, transform.forward) > 0)
                animator.SetTrigger("DeathForward");
            else
                animator.SetTrigger("DeathBack");

            yield return new WaitForSeconds(1);

            // Checks once a second until the body nearly stops, giving up after about five
            // seconds.
            var maxDelayTime = Time.time + 5f;
            while (rigid.velocity.sqrMagnitude > 0.5f && maxDelayTime> Time.time)
            {
                yield return new WaitForSeconds(1);
            }

            // Then it freezes the body and disables every child collider.
            rigid.isKinematic = true;
            foreach (var item in GetComponentsInChildren<Collider>())
            {
                item.enabled = false;
            }

            yield return new WaitForSeconds(4);
            Destroy(gameObject, 3);

            // Sinks at 0.3 units per second until the Destroy scheduled 3 seconds earlier removes
            // the object, about 0.9 units in all.
            while (true)
            {
                yield return new WaitForEndOfFrame();
                transform.position += Vector3.down * Time.deltaTime*0.3f;
            }

        }
    }

}
