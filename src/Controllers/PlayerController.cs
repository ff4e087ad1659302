/*
 * Drives the player's robot, which can also take a car form. It reads touch and joystick input,
 * moves and animates the body, and keeps the health, shield and energy pools. A StateMachine holds
 * the Walking, Transformating and Driving states, and Update and FixedUpdate hand work to the
 * current state's callbacks. Transformating only starts the in-between animation, and BecameCar or
 * BecameRobot later leave that state. The attack and jump buttons set flags or animator triggers,
 * and the actual hits happen in the OnAnimation methods. Hit drains shield before health, and
 * death runs LoseCoroutine, which pauses the game.
 */
namespace Controllers
{
    using Gamelogic.Extensions;
    using Managers;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Serialization;
    using UnityStandardAssets.CrossPlatformInput;

    public class PlayerController : MonoBehaviour, global::IHitable

    {
        /// <summary>
        /// Set in Awake, and other scripts such as SoldierController read the player through it in
        /// their Start. Each Awake overwrites it, so with several players the last one to wake is
        /// the one others find.
        /// </summary>
        public static PlayerController instance;

        public float Health { get { return health; } }
        public int HealthMax { get { return healthMax; } }
        public float Shield { get { return shield; } }
        public int ShieldMax { get { return shieldMax; } }
        public float Energy { get { return energy; } }
        public int EnergyMax { get { return energyMax; } }

        public enum State
        {
            Walking,
            Transformating,
            Driving
        }

        /// <summary>
        /// These multiply the touch drag delta. A 10-pixel horizontal drag in one frame gives
        /// mouseX 7, which WalkingStateUpdate turns into 7 * 100 * deltaTime degrees of yaw.
        /// </summary>
        [Header("Управление")]
        private float xSensitivity = 0.7f;
        private float ySensitivity = 0.3f;

        [Header("Настройки камеры")]
        [SerializeField] private Transform cameraTransform;
        [SerializeField] private Transform wallCameraTransform;
        [SerializeField] private DeathCameraController deathCamera;
        [SerializeField] private RCCCarCamera rccCamera;
        /// <summary>
        /// Overwritten in LoadPrefs from speedPowerLevels. It is the walking speed in units per
        /// second, and scaled, the car's top speed in Start.
        /// </summary>
        [SerializeField] private float maxSpeed;
        /// <summary>
        /// Pitch limits in degrees for the look camera, passed to ClampAngle. Negative values work
        /// because ClampAngle wraps them into 0 to 360.
        /// </summary>
        [SerializeField] private float minX;
        [SerializeField] private float maxX;
        [SerializeField] private Joystick joystick;
        [SerializeField] private GameObject ropeHeroObject;

        [Header("Герой")]
        [SerializeField] private float jumpForce = 5;
        [SerializeField] private int jumpEnergyCost = 10;
        [SerializeField] private int jumpDamage = 10;
        /// <summary>
        /// Minimum seconds between ground raycasts in GroundedCheck.
        /// </summary>
        [SerializeField] private float groundCheckDelay = 0.3f;
        [SerializeField] private float kickImpulse = 1000;
        /// <summary>
        /// Replaced in LoadPrefs by the level value from kickPowerLevels.
        /// </summary>
        public int kickDamage = 25;
        [SerializeField] private int punchDamage = 25;
        [SerializeField] private int punchEnergyCost = 5;
        [SerializeField] private int healthMax = 100;
        [SerializeField] private int shootDamage = 5;
        [SerializeField] private int shootEnergyCost = 5;
        [SerializeField] private float kickRadius = 1;
        private bool isGrounded = true;
        private float nextGroundCheck;

        /// <summary>
        /// Filled to their maxima in Start. Until then health is 0, so IsDead is true: Hit returns
        /// at once, and Update and FixedUpdate skip the state logic.
        /// </summary>
        private float health;
        private float shield;
        private int shieldMax;
        private float energy;
        private float regenTimer;
        private int energyMax;
        private float lastDamageTime;
        private float nextRegenTime;

        [SerializeField] private CrosshairTrigger crosshairTrigger;

        [Header("Оружие")]
        [SerializeField] private Weapons.Weapon weapon;
        [SerializeField] private LayerMask shootLayerMask;
        [SerializeField] private Sprite kickIcon;

        public bool IsDead { get { return health <= 0; } }

        [SerializeField] private CapsuleCollider capsuleCollider;



        private float speed;
        private float sideSpeed;
        private float mouseX;
        private float mouseY;
        private float horizAxis;
        private float vertAxis;
        /// <summary>
        /// ButtonJump sets jump, and the next grounded WalkingStateFixedUpdate consumes it.
        /// jumpAttack stays set until GroundedCheck sees the landing.
        /// </summary>
        private bool jump;
        private bool jumpAttack;
        private bool mouseDownL;
        private bool mouseDownR;
        private float fallTime;
        /// <summary>
        /// Set while a kick, punch or shoot animation plays, and cleared by OnAnimationEnd. While
        /// it is set, look, movement, attacks, jumps and Transformating are refused.
        /// </summary>
        private bool isAnimating;

         [SerializeField] private CarController carInTarget;
        private Collider wallInTarget;

        private StateMachine<State> state;

        public State CurrentState { get { return state.CurrentState; } }
        private Rigidbody rigid;
        private Animator animator;
        
        [SerializeField] private GameObject jumpWaveParticle;
        [SerializeField] private GameObject punchWaveParticle;

        [SerializeField] private GameObject robotBot;

        [SerializeField] private GameObject transformingBot;
        [SerializeField] private Animator transformingBotAnimator;

        [SerializeField] private GameObject car;

        [SerializeField] private SkinnedMeshRenderer robotMeshRenderer;
        [SerializeField] private MeshRenderer carMeshRenderer;
        [SerializeField] private Material[] skinMaterials;
        [SerializeField] private Material BurnedMaterial;

        [SerializeField] private GameObject burnParticle;

        /// <summary>
        /// Each array is indexed by the upgrade level saved in PlayerPrefs. Every array must be
        /// longer than the highest level that can be saved for its slot.
        /// </summary>
        [SerializeField] private int[] healthLevels;
        [SerializeField] private int[] shieldLevels;
        [SerializeField] private int[] energyLevels;
        [SerializeField] private int[] gunPowerLevels;
        [SerializeField] private int[] kickPowerLevels;
        [SerializeField] private int[] punchPowerLevels;
        [SerializeField] private int[] jumpPowerLevels;
        [SerializeField] private float[] speedPowerLevels;

        [SerializeField] private AudioSource stepSource;

        private void Awake()
        {
            instance = this;
            animator = GetComponentInChildren<Animator>();
            rigid = GetComponentInChildren<Rigidbody>();
            state = new StateMachine<State>();
            // Transformating is registered without callbacks, unlike Walking and Driving.
            state.AddState(State.Walking, WalkingStateBegin, WalkingStateUpdate, WalkingStateFixedUpdate);
            state.AddState(State.Driving, DrivingStateBegin, DrivingStateUpdate);
            state.AddState(State.Transformating);
            // Play starts in robot form. The transforming model and the car stay hidden until
            // Transformating shows them.
            robotBot.SetActive(true);
            transformingBot.SetActive(false);
            car.SetActive(false);

            // Runs in Awake so the maxima and damage values are ready before Start fills the
            // pools.
            LoadPrefs();
        }

        private void LoadPrefs()
        {
            // The selected skin index picks both the material and the upgrade keys, so it must be
            // below skinMaterials.Length.
            var currentItem = PlayerPrefs.GetInt("selectedItem", 0);
            carMeshRenderer.sharedMaterial = skinMaterials[currentItem];
            robotMeshRenderer.sharedMaterial = skinMaterials[currentItem];

            // Keys are built from the skin index and a slot number; skin 2, slot 3 gives
            // "Item2Upgrade3". Slots 0 to 7 are health, shield, energy, gun, kick, punch, jump and
            // speed, and a missing key reads as level 0.
            healthMax = healthLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 0, 0)];
            shieldMax = shieldLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 1, 0)];
            energyMax = energyLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 2, 0)];
            shootDamage = gunPowerLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 3, 0)];
            kickDamage = kickPowerLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 4, 0)];
            punchDamage = punchPowerLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 5, 0)];
            jumpDamage = jumpPowerLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 6, 0)];
            maxSpeed = speedPowerLevels[PlayerPrefs.GetInt("Item" + currentItem + "Upgrade" + 7, 0)];

        }


        private void Start()
        {
            AudioManager.PlayMusic("Game");

            // For example, a speedPowerLevels value of 5 gives the car a maxspeed of 40 + 5 * 4 =
            // 60.
            car.GetComponent<RCCCarControllerV2>().maxspeed = 40 + maxSpeed*4;

            // The pools start full, using the maxima LoadPrefs set in Awake.
            health = healthMax;
            energy = energyMax;
            shield = shieldMax;
            state.CurrentState = State.Walking;
        }

        public void AddShield(int percents)
        {
            // Adds a percent of the maximum, then clamps. With shieldMax 200 and 30 percent,
            // shield rises by 60 but never past 200.
            shield += (shieldMax / 100f) * percents;
            if (shield > shieldMax)
                shield = shieldMax;
        }

        private void SpentShield(int amount)
        {
            // The warning plays only when this hit crosses the 25 percent line from above. With
            // shieldMax 200 and shield 60, a 20 hit leaves 40, below 50, and plays it; a further
            // hit from 40 does not. Shield may go negative here, and Hit turns the excess into
            // health damage.
            if (shield > shieldMax / 100f * 25f && shield - amount < shieldMax / 100f * 25f)
                AudioManager.PlaySound("lowShield");
            shield -= amount;
        }

        public void AddEnergy(int percents)
        {
            energy += (energyMax / 100f) * percents;
            if (energy > energyMax)
                energy = energyMax;
        }

        private bool CheckEnergy(int amount)
        {
            return energy >= amount;
        }

        private void SpentEnergy(int amount)
        {
            energy -= amount;
        }
        public void AddHP(int percents)
        {
            // Unlike AddShield, this divides integers first. healthMax 150 gives 1 per percent, so
            // 20 percent adds 20 rather than 30.
            health += healthMax / 100 * percents;
            if (health > healthMax)
                health = healthMax;
        }
        private void SpentHp(int amount)
        {
            // The threshold uses integer division too: healthMax 100 gives 25. The sound plays
            // only on the hit that crosses it from above.
            if (health > healthMax / 100 * 25 && health - amount < healthMax / 100 * 25)
                AudioManager.PlaySound("lowHp");
            health -= amount;
        }

        private void WalkingStateBegin()
        {
            // Hides the car camera and moves the walking camera rig to the car camera's pose, so
            // the view carries on from driving. The MainCamera tag moves as well, because
            // Camera.main, used for aiming and the crosshair, finds the camera by that tag.
            rccCamera.gameObject.SetActive(false);
            rccCamera.tag = "Untagged";
            wallCameraTransform.gameObject.SetActive(false);
            wallCameraTransform.tag = "Untagged";
            cameraTransform.parent.gameObject.SetActive(true);
            cameraTransform.parent.position = rccCamera.transform.position;
            cameraTransform.parent.rotation = rccCamera.transform.rotation;
            cameraTransform.tag = "MainCamera";
            animator.SetBool("Grounded", false);   
            ropeHeroObject.SetActive(true);
            // Driving made the body kinematic, and walking movement needs physics again.
            rigid.isKinematic = false;
            rigid.useGravity = true;
            isAnimating = false;
            // Keeps only the yaw, dropping any pitch or roll taken over from the car's rotation in
            // Transformating.
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
            UiManager.Instance.UpdateGui();
            capsuleCollider.enabled = true;
        }

        private void WalkingStateUpdate()
        {
            // During attack animations, look input is ignored and speed and sideSpeed keep their
            // last values.
            if (isAnimating)
                return;

            if (isGrounded)
            {
                // Yaw turns the whole body; pitch turns only the camera and is then clamped by
                // ClampAngle.
                transform.Rotate(Vector3.up, mouseX *Time.deltaTime*100);
                cameraTransform.Rotate(Vector3.right, mouseY * Time.deltaTime * -100);
                cameraTransform.rotation = Quaternion.Euler(ClampAngle(cameraTransform.rotation.eulerAngles.x, minX, maxX),
                                                            cameraTransform.rotation.eulerAngles.y,
                                                            cameraTransform.rotation.eulerAngles.z);
                // speed and sideSpeed only drive the step sound in Update. The real velocity is
                // set in WalkingStateFixedUpdate.
                speed = vertAxis;
                sideSpeed = horizAxis;
            }
            else
            {
                // In the air these are zeroed, so Update stops the step sound.
                speed = 0;
                sideSpeed = 0;
            }

        }

        /// <summary>
        /// Clamps an angle to the arc from min to max that may run through the 360 wrap, comparing
        /// in half-turns. Each value above 180 is lowered by 180 and flips the sense of the
        /// comparison. With min -30 (wrapped to 330) and max 60: 350 stays, 300 fails the min test
        /// and becomes 330, and 90 fails the max test and becomes 60. The result is always in 0 to
        /// 360.
        /// </summary>
        private float ClampAngle(float angle, float min, float max)
        {
            angle = Mathf.Repeat(angle, 360);
            min = Mathf.Repeat(min, 360);
            max = Mathf.Repeat(max, 360);
            bool inverse = false;
            var tmin = min;
            var tangle = angle;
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
            var result = !inverse ? tangle > tmin : tangle < tmin;
            // A value below min snaps to min, and the max test below then runs on the snapped
            // value.
            if (!result)
                angle = min;

            inverse = false;
            tangle = angle;
            var tmax = max;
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

        /// <summary>
        /// The public transform action, refused during attack animations. From Walking it hides the
        /// robot, shows the transforming model in its place and puts the car at the robot's pose.
        /// From Driving it hides the car and moves this root onto it. Called again while already
        /// Transformating, it only replays the sound.
        /// </summary>
        public void Transformating()
        {
            if (isAnimating)
                return;
            switch (CurrentState)
            {
                case State.Walking:
                    robotBot.SetActive(false);
                    transformingBot.transform.position = robotBot.transform.position;
                    transformingBot.SetActive(true);
                    transformingBotAnimator.SetTrigger("CarMode");
                    car.transform.position = robotBot.transform.position;
                    car.transform.rotation = robotBot.transform.rotation;
                    break;
                case State.Transformating:
                    break;
                case State.Driving:
                    car.SetActive(false);
                    transformingBot.transform.position = car.transform.position;
                    transformingBot.SetActive(true);
                    transformingBotAnimator.SetTrigger("RobotMode");
                    transform.position = car.transform.position;
                    transform.rotation = car.transform.rotation;
                    break;
            }
            AudioManager.PlaySound("transformation");
            // BecameCar and BecameRobot are the methods that leave this state.
            state.CurrentState = State.Transformating;
        }

        private void WalkingStateFixedUpdate()
        {
            // The crosshair keeps updating during attack animations, but movement does not.
            UpdateCrosshair();

            if (isAnimating)
                return;
            GroundedCheck();

            if (isGrounded)
            {
                if (jump)
                {
                    jump = false;
                    isGrounded = false;
                    animator.SetTrigger("Jump");
                    // Only the vertical velocity is replaced, so running speed carries into the
                    // jump.
                    rigid.velocity = new Vector3(rigid.velocity.x, jumpForce, rigid.velocity.z);
                    // Pushes the next ground raycast later. Otherwise the ray, still touching
                    // ground at takeoff, would mark the player grounded again at once.
                    nextGroundCheck += 0.5f;
                }
                else
                {
                    // While grounded, the whole velocity is overwritten each step, including y,
                    // and strafing runs at half speed. vertAxis 1, horizAxis 1 and maxSpeed 6 give
                    // 6 forward plus 3 sideways.
                    rigid.velocity = transform.forward * vertAxis * maxSpeed + transform.right * horizAxis * maxSpeed * 0.5f;
                    animator.SetFloat("Speed", vertAxis + Mathf.Abs(horizAxis));
                    animator.SetBool("Grounded", true);
                    fallTime = 0;
                }

            }
            else
            {
                fallTime += Time.fixedDeltaTime;
                animator.SetBool("Grounded", false);
            }

        }

        private void RobotState()
        {

        }

        /// <summary>
        /// Camera.main is read before the tags are swapped, while it still returns the walking
        /// camera, so the car camera starts from the walking view.
        /// </summary>
        private void DrivingStateBegin()
        {
            UiManager.Instance.UpdateGui();
            UiManager.Instance.UseCarButton(false);

            rccCamera.transform.position = Camera.main.transform.position;
            rccCamera.transform.rotation = Camera.main.transform.rotation;

            cameraTransform.parent.gameObject.SetActive(false);
            cameraTransform.tag = "Untagged";
            rccCamera.tag = "MainCamera";
            rccCamera.playerCar = car.transform;
            rccCamera.gameObject.SetActive(true);
            car.transform.rotation = transform.rotation;
            // A kinematic body is not moved by physics, so DrivingStateUpdate can place the root
            // on the car each frame.
            rigid.isKinematic = true;
            crosshairTrigger.ResetTarget();
        }
        private void DrivingStateUpdate()
        {
            // Keeps this root on the car, so Hit, the kick and punch centres, and LoseCoroutine,
            // which all use this transform, follow the car.
            transform.position = car.transform.position;
            transform.rotation = car.transform.rotation;
        }
        private void Update()
        {
            // The step sound stops when the time scale is near zero. It starts only while walking
            // with speed or sideSpeed beyond a 0.05 dead zone.
            if (Time.timeScale < 0.05f && stepSource.isPlaying)
                stepSource.Stop();

            if (speed < -0.05f || speed > 0.05f || sideSpeed < -0.05f || sideSpeed > 0.05f)
            {
                if (state.CurrentState == State.Walking && !stepSource.isPlaying && Time.timeScale >= 0.05f)
                    stepSource.Play();
            }
            else
            {
                if (stepSource.isPlaying)
                    stepSource.Stop();
            }

            horizAxis = CrossPlatformInputManager.GetAxis("Horizontal");
            vertAxis = CrossPlatformInputManager.GetAxis("Vertical");
            bool mouseMove = false;
            // The first touch that is neither over UI nor the joystick's finger is the look drag,
            // and other touches are ignored. With no such touch, look input is zero.
            foreach (var item in Input.touches)
            {
                if (!EventSystem.current.IsPointerOverGameObject(item.fingerId) && item.fingerId != joystick.dragTouchId)
                {
                    mouseX = item.deltaPosition.x * xSensitivity;
                    mouseY = item.deltaPosition.y * ySensitivity;
                    mouseMove = true;
                    break;
                }
            }
            if (!mouseMove)
            {
                mouseX = 0;
                mouseY = 0;
            }

            // Input is still read when dead, but state logic, energy regeneration and the info
            // panel stop.
            if (IsDead)
                return;

            state.Update();

            if (energy < energyMax)
                energy += (energyMax / 100) * Time.deltaTime;


            UiManager.Instance.UpdateInfoPanel();
        }

        private void FixedUpdate()
        {
            if (IsDead)
                return;

            state.FixedUpdate();
        }

        /// <summary>
        /// Runs at most once per groundCheckDelay seconds. The landing test comes first: a pending
        /// jumpAttack sets off the damaging wave only on the check where a player who was not
        /// grounded finds ground within 1.92 units below. That happens once per jump.
        /// </summary>
        private void GroundedCheck()
        {
            if (nextGroundCheck < Time.time)
            {
                nextGroundCheck = Time.time + groundCheckDelay;
                if (!isGrounded)
                {
                    isGrounded = Physics.Raycast(transform.position, Vector3.down, 1.6f * 1.2f);
                    if (isGrounded)
                    {
                        if (jumpAttack)
                        {
                            Explosion.Explode(jumpWaveParticle, transform.position, 15, jumpDamage, 25, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), true);
                            jumpAttack = false;
                        }
                    }
                }
                // Grounded state is refreshed on every check, so walking off a ledge clears it.
                isGrounded = Physics.Raycast(transform.position, Vector3.down, 1.6f * 1.2f);
                Debug.DrawRay(transform.position, Vector3.down * (1.6f * 1.2f));
            }
        }

        private void UpdateCrosshair()
        {
            var target = crosshairTrigger.GetTarget();
            // The target needs an ITargetable component, whose centre is projected to screen
            // space. With no target, the crosshair is hidden.
            if (target != null)
            {
                UiManager.Instance.CrosshairPos(Camera.main.WorldToScreenPoint(target.GetComponent<ITargetable>().GetCenter()), true);

            }
            else
            {
                UiManager.Instance.CrosshairPos(Vector3.zero, false);
            }
        }

        /// <summary>
        /// Type 2 shoots, 0 kicks and 1 punches. Kicking is free, while shooting and punching need
        /// and spend energy. Each only starts an animation and sets isAnimating; the hit itself
        /// comes from OnAnimationShoot, OnAnimationKick or OnAnimationPunch, and OnAnimationEnd
        /// lifts the lock.
        /// </summary>
        public void ButtonAttack(int type)
        {
            if (isAnimating || !isGrounded)
                return;
            if (type == 2 && CheckEnergy(shootEnergyCost))
            {
                SpentEnergy(shootEnergyCost);
                animator.SetTrigger("Shoot");
                isAnimating = true;
            }
            if (type == 0)
            {
                animator.SetTrigger("Kick");
                // Integer Random.Range excludes its upper bound, so the sound is Kick1 or Kick2.
                AudioManager.PlaySound("Kick" + Random.Range(1, 3));
                isAnimating = true;
            }
            else if (type == 1 && CheckEnergy(punchEnergyCost))
            {
                SpentEnergy(punchEnergyCost);
                animator.SetTrigger("Punch");
                AudioManager.PlaySound("Kick" + Random.Range(1, 3));
                isAnimating = true;
            }
        }

        /// <summary>
        /// Aims along the UI crosshair ray if there is one, else straight ahead from the main
        /// camera. On a miss, the shot is drawn to the far end of the weapon range.
        /// </summary>
        public void OnAnimationShoot()
        {
            Ray ray;
            if (!UiManager.Instance.CrosshairRay(out ray))
            {
                ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            }

            RaycastHit hit;
            Vector3 normal = Vector3.zero;
            if (Physics.Raycast(ray, out hit, weapon.Range, shootLayerMask))
            {
                normal = hit.normal;
                bool fired = weapon.Fire(hit.point, true, normal);
                global::IHitable hitComp;

                // The IHitable is looked up on the collider's rigidbody first, or on the collider
                // itself when there is no rigidbody. Damage applies only if weapon.Fire reports
                // that it fired.
                if (hit.collider.attachedRigidbody != null)
                    hitComp = hit.collider.attachedRigidbody.GetComponent<global::IHitable>();
                else
                    hitComp = hit.collider.GetComponent<global::IHitable>();

                if (hitComp != null && fired)
                    hitComp.Hit(shootDamage, Camera.main.transform.forward * 10f, true);
            }
            else
                weapon.Fire(ray.GetPoint(weapon.Range), false, normal);
        }

        /// <summary>
        /// Energy is spent at once, but the launch happens on the next WalkingStateFixedUpdate.
        /// jumpAttack arms the landing wave in GroundedCheck.
        /// </summary>
        public void ButtonJump()
        {
            if (isAnimating || !isGrounded)
                return;
            if (CheckEnergy(jumpEnergyCost))
            {
                SpentEnergy(jumpEnergyCost);
                AudioManager.PlaySound("jump");
                jump = true;
                jumpAttack = true;
            }
        }

        public void OnAnimationEnd()
        {
            isAnimating = false;
        }

        /// <summary>
        /// Finishes the change into the car, which Transformating had already placed at the robot's
        /// pose.
        /// </summary>
        public void BecameCar()
        {
            state.CurrentState = State.Driving;
            isAnimating = false;
            transformingBot.SetActive(false);
            car.SetActive(true);
        }

        /// <summary>
        /// Puts the robot model where the car is; Transformating had already moved this root there.
        /// </summary>
        public void BecameRobot()
        {
            state.CurrentState = State.Walking;
            isAnimating = false;
            transformingBot.SetActive(false);
            robotBot.transform.position = car.transform.position;
            robotBot.SetActive(true);
        }

        public void OnAnimationKick()
        {
            // The sphere is centred one unit ahead. Only the first collider in the returned array
            // with an IHitable that is not this player is hit, pushed along the facing with
            // kickImpulse.
            var colliders = Physics.OverlapSphere(transform.position + transform.forward, kickRadius);

            if (colliders.Length > 0)
            {
                foreach (var item in colliders)
                {
                    global::IHitable hitComp;
                    if (item.attachedRigidbody != null)
                        hitComp = item.attachedRigidbody.GetComponent<global::IHitable>();
                    else
                        hitComp = item.GetComponent<global::IHitable>();

                    if (hitComp == null || hitComp as PlayerController == this)
                        continue;
                    hitComp.Hit(kickDamage, transform.forward * kickImpulse, true);

                    break;
                }

            }
        }

        public void OnAnimationPunch()
        {
            // Area damage around the player, with a layer mask that leaves out the named trigger
            // layers.
            Explosion.Explode(punchWaveParticle, transform.position, 10, punchDamage, 15, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), true);
        }

        public void OnAnimationRecover()
        {
            animator.SetBool("KnockedOut", false);
        }

        /// <summary>
        /// Shield absorbs damage first, and any overflow becomes health damage. Shield 10 against
        /// 25 damage drops to -15, then 15 comes off health and shield is set to 0. The UI health
        /// animation always receives the full damage.
        /// </summary>
        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            if (IsDead)
                return;
            if (shield > 0)
            {
                SpentShield(damage);
                if (shield < 0)
                {
                    SpentHp(-(int)shield);
                    shield = 0;
                }
            }
            else
                SpentHp(damage);
            lastDamageTime = Time.time;
            if (IsDead)
            {
                // The death wave reuses the jump effect with 0 damage.
                Explosion.Explode(jumpWaveParticle, transform.position, 15, 0, 30, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), true);
                StartCoroutine(LoseCoroutine());
            }
            UiManager.Instance.HealthChangeAnim(-damage);
            UiManager.Instance.UpdateInfoPanel();
        }

        /// <summary>
        /// Switches to the death camera, frees every rigidbody constraint, pushes the body forward
        /// and gives both models the burned material. Three seconds later it pauses the game and
        /// shows the lose panel.
        /// </summary>
        private IEnumerator LoseCoroutine()
        {
            deathCamera.gameObject.SetActive(true);
            rccCamera.gameObject.SetActive(false);
            cameraTransform.gameObject.SetActive(false);
            wallCameraTransform.gameObject.SetActive(false);
            rigid.isKinematic = false;
            rigid.constraints = RigidbodyConstraints.None;
            rigid.AddForce(transform.forward*500, ForceMode.Impulse);
            // The death camera takes the walking camera's pose when walking, or a spot one unit
            // above the body otherwise.
            deathCamera.transform.position = CurrentState != State.Walking ? transform.position + Vector3.up : cameraTransform.position;
            deathCamera.transform.rotation = CurrentState != State.Walking ? Quaternion.identity : cameraTransform.rotation;
            carMeshRenderer.sharedMaterial = BurnedMaterial;
            robotMeshRenderer.sharedMaterial = BurnedMaterial;
            Instantiate(burnParticle, transform.position, Quaternion.identity, transform);

            yield return new WaitForSeconds(3);
            GameManager.Instance.SetPause(true);
            UiManager.Instance.ShowLosePanel(true);
            GBNHZshow.Instance.Show("win");
        }


    }
}
