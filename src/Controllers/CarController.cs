/*
 * Runs a vehicle that can sit parked, be driven by the player through the RCC controller, or be
 * steered by AI along a graph of Waypoints. In AI mode FixedUpdate steers toward the current
 * waypoint and picks a speed cap from turning, brake-zone triggers and periodic box casts ahead,
 * then sets torque and brakes directly on the wheel colliders. Trigger entries advance the
 * waypoint and count brake zones. Hit applies damage, and on death a coroutine burns, explodes and
 * removes the car while raising the destroyed event. Activate and EnableAi switch between player
 * and AI control and manage the engine sound.
 */
using System.Collections;
using UnityEngine;
using Managers;

namespace Controllers
{
    /// <summary>
    /// Declared in this namespace, but the class below implements the global IHitable, so this is a
    /// separate type.
    /// </summary>
    public interface IHitable
    {
        void Hit(int damage, Vector3 velocity, bool isPlayerDamager);
    }

    public class CarController : Bot, global::IHitable
    {
        public Transform ExitPointTransform;
        public bool IsPlayerControlling { get { return isPlayerControlling; }}

        /// <summary>
        /// Set by EnableAi and cleared by Activate; when false, FixedUpdate only holds a parked car
        /// with the rear brakes.
        /// </summary>
        protected bool isAiControling;
        protected bool isPlayerControlling;
        protected RCCCarControllerV2 rcc;
        protected Rigidbody rigid;
        protected AudioSource engineSoundSource;
        protected Waypoint currentWaypoint;
        /// <summary>
        /// Counts the BrakeZone triggers the car is inside under AI, so overlapping zones stay in
        /// effect until the last one is left; it is clamped at zero on exit.
        /// </summary>
        protected int brakeZoneCount;
        protected bool isDangerZone;
        protected bool isStopZone;
        /// <summary>
        /// Set by Scare; once true, brake zones, danger and stop checks no longer cap the AI speed.
        /// </summary>
        protected bool ignoreBrakeZone;
        /// <summary>
        /// Spaces the box casts ahead by raycastDelay seconds.
        /// </summary>
        protected float nextRaycastTime;
        [SerializeField]
        protected GameObject explodePrefab;
        [SerializeField]
        protected GameObject firePrefab;
        [SerializeField]
        protected Material destroyedMaterial;
        [SerializeField]
        private int wantedLevelForKill = 20;

        [Header("AI")]
        [SerializeField]
        protected float maxSteerAngle = 30f;
        [SerializeField]
        protected float maxSpeed = 15f;
        [SerializeField]
        protected float maxBrakeZoneSpeed = 10f;
        [SerializeField]
        protected float maxInDangerSpeed = 10f;
        [SerializeField]
        protected float inMaxTurnSpeed = 3f;
        [SerializeField]
        protected float dangerDistance = 30f;
        [SerializeField]
        protected float stopDistance = 10f;
        [SerializeField]
        protected float raycastDelay = 1f;
        [SerializeField]
        protected int damageOnCollision = 10;
        [SerializeField]
        protected float removeAfterDestroyDelay = 20f;
        [SerializeField]
        protected float explodeAfterBurnDelayMin = 2f;
        [SerializeField]
        protected float explodeAfterBurnDelayMax = 5f;
        [SerializeField]
        protected float damageOnDestroy = 40f;
        [SerializeField]
        protected float damageRadiusOnDestroy = 10f;
        [SerializeField]
        protected float impulseOnDestroy = 15f;
        [SerializeField]
        protected int reward = 20;

        /// <summary>
        /// RCC starts disabled so the car begins uncontrolled; a child named COM must exist, as its
        /// local position becomes the rigidbody's center of mass.
        /// </summary>
        void Awake()
        {
            rcc = GetComponent<RCCCarControllerV2>();
            rigid = GetComponent<Rigidbody>();
            rcc.enabled = false;
            rigid.centerOfMass = transform.Find("COM").transform.localPosition;
        }

        protected virtual void Start()
        {
            // isMissionTarget has to be set before Start for the map icon to match it.
            health = healthMax;

            if (mapIconTarget != null)
            {
                mapIconTarget.SetActive(isMissionTarget);
            }
        }

        protected virtual void FixedUpdate()
        {
            if (IsDead)
            {
                return;
            }

            if (!isAiControling)
            {
                // A car that is physical and not player-driven is held in place by rear brake
                // torque.
                if (!rigid.isKinematic && !rcc.enabled)
                {
                    rcc.RearRightWheelCollider.brakeTorque = 1000f;
                    rcc.RearLeftWheelCollider.brakeTorque = 1000f;
                }

                return;
            }

            if (nextRaycastTime < Time.time)
            {
                Raycast();
                nextRaycastTime = Time.time + raycastDelay;
            }

            // World-space direction to the waypoint; its angle to forward is capped at
            // maxSteerAngle and made negative when the waypoint lies to the left, so 40° to the
            // left gives -30 with the default cap.
            Vector3 localTarget = currentWaypoint.transform.position - transform.position;

            float steer = Mathf.Min(Vector3.Angle(transform.forward, localTarget), maxSteerAngle);

            if (Vector3.Dot(transform.right, localTarget) < 0)
            {
                steer *= -1;
            }

            Steer(steer);

            // Speeds are compared squared to avoid a square root; the zone checks below only lower
            // the cap, and a stop zone forces it to zero.
            float maxS = maxSpeed * maxSpeed;
            float vel = rigid.velocity.sqrMagnitude;

            if (Mathf.Abs(steer) > 15)
            {
                maxS = inMaxTurnSpeed * inMaxTurnSpeed;
            }

            if (!ignoreBrakeZone)
            {
                if (brakeZoneCount > 0)
                {
                    maxS = Mathf.Min(maxS, maxBrakeZoneSpeed * maxBrakeZoneSpeed);
                }

                if (isDangerZone)
                {
                    maxS = Mathf.Min(maxS, maxInDangerSpeed * maxInDangerSpeed);
                }

                if (isStopZone)
                {
                    maxS = 0f;
                }
            }

            // A ±20% band around the cap stops the car from flipping between throttle and brake
            // each step: with maxSpeed 15 the cap is 225, so squared speed under 180 accelerates,
            // over 270 brakes, and between them coasts.
            if (vel < maxS * 0.8f)
            {
                Accelerate(rcc.engineTorque);
                Brake(0, true);
            }
            else if (vel > maxS * 1.2f)
            {
                Accelerate(0);
                // Brake torque is applied at once in a stop zone and eased in elsewhere.
                Brake(rcc.brake, isStopZone);
            } 
            else
            {
                Accelerate(0);
                Brake(0, true);
            }
        }

        public void Scare()
        {
            ignoreBrakeZone = true;
        }

        /// <summary>
        /// Wheel meshes follow their colliders each frame until the car dies.
        /// </summary>
        void Update()
        {
            if (IsDead)
            {
                return;
            }

            ApplyVisual();
        }

        /// <summary>
        /// Snaps to the target angle when within 5°, otherwise eases toward it at a rate based on
        /// the fixed time step, so it belongs in FixedUpdate.
        /// </summary>
        protected void Steer(float angle)
        {
            rcc.FrontLeftWheelCollider.steerAngle = (Mathf.Abs(rcc.FrontLeftWheelCollider.steerAngle - angle) < 5) ?
                angle : Mathf.Lerp(rcc.FrontLeftWheelCollider.steerAngle, angle, Time.fixedDeltaTime * 3f);

            rcc.FrontRightWheelCollider.steerAngle = (Mathf.Abs(rcc.FrontRightWheelCollider.steerAngle - angle) < 5) ?
                angle : Mathf.Lerp(rcc.FrontRightWheelCollider.steerAngle, angle, Time.fixedDeltaTime * 3f);
        }

        /// <summary>
        /// Eases motor torque toward the given value on the driven wheels; any drive type other
        /// than FWD or RWD gives each of the four wheels half the value.
        /// </summary>
        protected void Accelerate(float motor)
        {
            if (rcc._wheelTypeChoise == RCCCarControllerV2.WheelType.FWD)
            {
                rcc.FrontLeftWheelCollider.motorTorque = Mathf.Lerp(rcc.FrontLeftWheelCollider.motorTorque, motor, Time.fixedDeltaTime * 2f);
                rcc.FrontRightWheelCollider.motorTorque = Mathf.Lerp(rcc.FrontRightWheelCollider.motorTorque, motor, Time.fixedDeltaTime * 2f);
            }
            else if (rcc._wheelTypeChoise == RCCCarControllerV2.WheelType.RWD)
            {
                rcc.RearLeftWheelCollider.motorTorque = Mathf.Lerp(rcc.RearLeftWheelCollider.motorTorque, motor, Time.fixedDeltaTime * 2f);
                rcc.RearRightWheelCollider.motorTorque = Mathf.Lerp(rcc.RearRightWheelCollider.motorTorque, motor, Time.fixedDeltaTime * 2f);
            }
            else
            {
                rcc.RearLeftWheelCollider.motorTorque = Mathf.Lerp(rcc.RearLeftWheelCollider.motorTorque, motor * 0.5f, Time.fixedDeltaTime * 2f);
                rcc.RearRightWheelCollider.motorTorque = Mathf.Lerp(rcc.RearRightWheelCollider.motorTorque, motor * 0.5f, Time.fixedDeltaTime * 2f);
                rcc.FrontLeftWheelCollider.motorTorque = Mathf.Lerp(rcc.FrontLeftWheelCollider.motorTorque, motor * 0.5f, Time.fixedDeltaTime * 2f);
                rcc.FrontRightWheelCollider.motorTorque = Mathf.Lerp(rcc.FrontRightWheelCollider.motorTorque, motor * 0.5f, Time.fixedDeltaTime * 2f);
            }
        }

        /// <summary>
        /// With extreme the brake torque is set at once on all four wheels; otherwise each eases
        /// toward it.
        /// </summary>
        protected void Brake(float brake, bool extreme)
        {
            rcc.FrontLeftWheelCollider.brakeTorque = extreme ? brake : Mathf.Lerp(rcc.FrontLeftWheelCollider.brakeTorque, brake, Time.fixedDeltaTime * 5f);
            rcc.FrontRightWheelCollider.brakeTorque = extreme ? brake : Mathf.Lerp(rcc.FrontRightWheelCollider.brakeTorque, brake, Time.fixedDeltaTime * 5f);
            rcc.RearLeftWheelCollider.brakeTorque = extreme ? brake : Mathf.Lerp(rcc.RearLeftWheelCollider.brakeTorque, brake, Time.fixedDeltaTime * 5f);
            rcc.RearRightWheelCollider.brakeTorque = extreme ? brake : Mathf.Lerp(rcc.RearRightWheelCollider.brakeTorque, brake, Time.fixedDeltaTime * 5f);
        }

        void ApplyVisual()
        {
            Vector3 pos;
            Quaternion q;

            rcc.FrontLeftWheelCollider.GetWorldPose(out pos, out q);
            rcc.FrontLeftWheelTransform.position = pos;
            rcc.FrontLeftWheelTransform.rotation = q;

            rcc.FrontRightWheelCollider.GetWorldPose(out pos, out q);
            rcc.FrontRightWheelTransform.position = pos;
            rcc.FrontRightWheelTransform.rotation = q;

            rcc.RearLeftWheelCollider.GetWorldPose(out pos, out q);
            rcc.RearLeftWheelTransform.position = pos;
            rcc.RearLeftWheelTransform.rotation = q;

            rcc.RearRightWheelCollider.GetWorldPose(out pos, out q);
            rcc.RearRightWheelTransform.position = pos;
            rcc.RearRightWheelTransform.rotation = q;
        }

        void Raycast()
        {
            // Casts a box ahead over dangerDistance, skipping the Ground and Ignore Raycast
            // layers.
            int mask = ~LayerMask.GetMask("Ground", "Ignore Raycast");
            RaycastHit[] hits = Physics.BoxCastAll(transform.position, new Vector3(0.75f, 1f, 0.75f), transform.forward, transform.rotation, dangerDistance, mask);

            // Flags are cleared on each cast, so they drop once the path ahead is empty.
            isDangerZone = false;
            isStopZone = false;

            foreach (var h in hits)
            {
                float sqrDistance = Vector3.SqrMagnitude(h.point - transform.position);

                if (sqrDistance < dangerDistance * dangerDistance)
                {
                    isDangerZone = true;
                }

                // Only hits closer than stopDistance set the stop flag; any hit within
                // dangerDistance sets danger.
                if (sqrDistance < stopDistance * stopDistance)
                {
                    isStopZone = true;
                }
            }
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (isAiControling)
            {
                Waypoint wp = other.GetComponent<Waypoint>();

                // Reaching the waypoint being driven to picks a random neighbour as the next one;
                // a waypoint with no neighbours leaves currentWaypoint null.
                if (wp != null && currentWaypoint == wp)
                {
                    currentWaypoint = wp.GetRandomNeighbor();
                }

                if (other.CompareTag("BrakeZone"))
                {
                    brakeZoneCount++;
                }

            }

            // Contacts below 2 m/s cause no hit.
            if (rigid.velocity.magnitude < 2f)
            {
                return;
            }

            // Checks the collider's rigidbody object first, so a hit on any child collider reaches
            // the component beside the rigidbody.
            global::IHitable hitable = (other.attachedRigidbody != null) ? other.attachedRigidbody.GetComponent<global::IHitable>() : other.GetComponent<global::IHitable>();

            if (hitable != null)
            {
                if (rigid.velocity.sqrMagnitude > 4f)
                {
                    // Other vehicles take no damage, humans get the car's velocity as knockback,
                    // and the hit counts as the player's only while the player drives.
                    hitable.Hit(((hitable as MonoBehaviour).CompareTag("Vehicle")) ? 0 : damageOnCollision, ((hitable as MonoBehaviour).CompareTag("Human")) ? rigid.velocity : Vector3.zero, isPlayerControlling);
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (isAiControling)
            {
                if (other.CompareTag("BrakeZone"))
                {
                    // Clamped so an exit without a matching entry, such as one after AI was
                    // enabled inside a zone, cannot leave the count negative.
                    if ((--brakeZoneCount) < 0)
                    {
                        brakeZoneCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Uses RCC's center-of-mass transform instead of averaging colliders as the base does.
        /// </summary>
        public override Vector3 GetCenter()
        {
            return rcc.COM.position;
        }

        /// <summary>
        /// Gives control to or takes it from the player; RCC is enabled to match, and the engine is
        /// started or stopped only when its running state differs.
        /// </summary>
        public void Activate(bool activate)
        {
            isAiControling = false;
            // The AI's engine sound ends with the AI.
            if (engineSoundSource != null)
            {
                GameObject.Destroy(engineSoundSource);
            }
            rcc.enabled = activate;
            isPlayerControlling = activate;

            if (rcc.engineRunning != activate)
            {
                rcc.KillOrStartEngine();
            }
        }

        /// <summary>
        /// Replaces any engine sound, attaching a new one to the car only when enabling;
        /// Accelerate(0) eases motor torque one step toward zero.
        /// </summary>
        public void EnableAi(bool enable, Waypoint nextWp)
        {
            isAiControling = enable;
            currentWaypoint = nextWp;
            Accelerate(0);

            if (engineSoundSource != null)
            {
                GameObject.Destroy(engineSoundSource);
            }

            if (enable)
            {
                engineSoundSource = AudioManager.PlaySound("EngineSound", gameObject, 100000000f, 1f, 5f, 20f);
            }
        }

        /// <summary>
        /// Knockback and sound apply even to a dead car, but damage applies only to a live one, so
        /// the death branch runs once, on the hit that takes health to zero or below.
        /// </summary>
        public void Hit(int damage, Vector3 velocity, bool isPlayerDamager)
        {
            rigid.velocity += velocity;
            AudioManager.PlaySound("KickCar", transform.position, 1f);

            if (IsDead)
            {
                return;
            }

            health -= damage;

            if (IsDead)
            {
                StartCoroutine(DestroyCoroutine());

                if (isPlayerDamager)
                {
                    // Player kills of a mission target are reported to MissionManager; other
                    // player kills add wantedLevelForKill to the wanted level and pay 1 to reward
                    // money, since the int upper bound of Random.Range is exclusive.
                    if (isMissionTarget)
                    {
                        MissionManager.Instance.OnMissionTargetKill();
                    }
                    else
                    {
                        WantedLevelManager.instance.AddWantedPercents(wantedLevelForKill);
                        GameManager.Instance.AddMoney(UnityEngine.Random.Range(1, reward + 1));
                    }
                }
            }
        }

        /// <summary>
        /// Stops AI, then after a random delay swaps to the destroyed material, explodes and
        /// schedules removal. Fire and its sound last through both delays: with a delay of 3 and
        /// removal of 20, fire lasts 23 s and the car goes 20 s after the explosion.
        /// </summary>
        IEnumerator DestroyCoroutine()
        {
            EnableAi(false, null);
            float explodeDelay = UnityEngine.Random.Range(explodeAfterBurnDelayMin, explodeAfterBurnDelayMax);
            GameObject.Destroy(Instantiate(firePrefab, transform.position, Quaternion.identity, transform), removeAfterDestroyDelay + explodeDelay);
            AudioManager.PlaySound("Fire", gameObject, removeAfterDestroyDelay + explodeDelay, 1f, 5f, 50f);

            yield return new WaitForSeconds(explodeDelay);

            // Hides the parent objects of the front-right wheel collider and wheel mesh.
            rcc.FrontRightWheelCollider.transform.parent.gameObject.SetActive(false);
            rcc.FrontRightWheelTransform.parent.gameObject.SetActive(false);

            foreach (var r in GetComponentsInChildren<MeshRenderer>())
            {
                r.sharedMaterial = destroyedMaterial;
            }

            GameObject.Destroy(gameObject, removeAfterDestroyDelay);
            // Trigger and Ignore Raycast layers are left out of the explosion.
            Explosion.Explode(explodePrefab, transform.position, damageRadiusOnDestroy, damageOnDestroy, impulseOnDestroy, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), false);
            InvokeDestroyedEvent();
        }

        void OnDestroy()
        {
            // Listeners are told here as well, so any removal raises the event; a car killed by
            // Hit raises it both at the explosion and at removal.
            InvokeDestroyedEvent();
        }
    }
}
