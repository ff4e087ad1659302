/*
 * Pedestrian that walks between waypoints picked by the traffic manager using a NavMeshAgent, and
 * runs faster for a while after a scare. A fatal hit plays a death animation and drops the body
 * under physics, then the body is frozen, stripped of colliders, sunk into the ground and removed.
 * Player kills of a mission target report to the mission manager; other player kills raise the
 * wanted level and pay a reward.
 */
using Controllers;
using Managers;
using UnityEngine;


[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Animator))]    
[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
public class HumanController : Bot, IHitable
{
    /// <summary>
    /// Seconds left of running at speed 5; a scare sets it to 20.
    /// </summary>
    private float fearTimer;
    private float speed;

    private Animator animator;
    private UnityEngine.AI.NavMeshAgent nav;
    private Rigidbody rigid;

    /// <summary>
    /// минимальная скорость ходьбы
    /// </summary>
    [SerializeField]
    private float moveSpeedMin = 2.0f;

    /// <summary>
    /// максимальная скорость ходьбы
    /// </summary>
    [SerializeField]
    private float moveSpeedMax = 4.0f;
    
    [SerializeField]
    private int reward = 10;


    /// <summary>
    /// Components and health are set in Awake, so Hit works even before Start.
    /// </summary>
    private void Awake()
    {
        health = healthMax;
        animator = GetComponentInChildren<Animator>();
        nav = GetComponent<UnityEngine.AI.NavMeshAgent>();
        rigid = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        if (mapIconTarget != null)
        {
            mapIconTarget.SetActive(isMissionTarget);
        }

        if (IsDead) return;

        nav.enabled = true;
        nav.SetDestination(NewDestination());

        // The walker's own speed, fixed for its lifetime; between 2 and 4 with the defaults.
        speed = UnityEngine.Random.Range(moveSpeedMin, moveSpeedMax);
        nav.speed = speed;

        animator.SetFloat("Speed", 0);
    }

    private void Update()
    {
        if (IsDead) return;


        animator.SetFloat("Speed", nav.desiredVelocity.magnitude);

        // Проверим, может ли человек сменить путевую точку
        if (!nav.pathPending &&
            (nav.pathStatus == UnityEngine.AI.NavMeshPathStatus.PathPartial ||
             nav.pathStatus == UnityEngine.AI.NavMeshPathStatus.PathInvalid))
        {
            // A partial or invalid path gets a new waypoint as soon as path calculation has
            // finished.
            nav.SetDestination(NewDestination());
        }
        // Человек прибыл по назначению - выберем следующую путевую точку и устремимся к ней
        else if (nav.hasPath && nav.remainingDistance <= nav.stoppingDistance)
        {
            nav.SetDestination(NewDestination());
        }

        if (fearTimer > 0)
        {
            fearTimer -= Time.deltaTime;
            // While scared, the agent runs at 5, then returns to its own speed when the timer runs
            // out.
            nav.speed = 5f;
        }
        else
        {
            nav.speed = speed;
        }
    }

    private System.Collections.IEnumerator DeathCoroutine()
    {
        nav.enabled = false;

        InvokeDestroyedEvent();

        yield return new WaitForSeconds(1);

        // Wait until it has calmed down
        var maxDelayTime = Time.time + 5f;
        // Waits in 1 s steps until the body nearly stops (speed under about 0.22) or 5 more
        // seconds pass.
        while (rigid.velocity.sqrMagnitude > 0.05f && maxDelayTime > Time.time)
        {
            yield return new WaitForSeconds(1);
        }

        rigid.isKinematic = true;

        // Colliders are disabled so the body no longer collides with anything.
        foreach (var collider in GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }

        yield return new WaitForSeconds(4);

        // The body sinks 0.3 units per second during the 3 s before removal, about 0.9 units; the
        // loop ends when the object is destroyed.
        Destroy(gameObject, 3f);

        while (true)
        {
            yield return new WaitForEndOfFrame();
            transform.position += Vector3.down * Time.deltaTime * 0.3f;
        }
    }

    private Vector3 NewDestination(bool oppositeWay = false)
    {
        // Looks for the next waypoint ahead, or behind when oppositeWay is set, then tries the
        // reverse direction.
        Transform wp = TrafficManager.Instance.GetNextHumanWaypoint(transform.position,transform.forward * (oppositeWay ? -1 : 1));
        if (wp == null)
        {
            wp = TrafficManager.Instance.GetNextHumanWaypoint(transform.position, - transform.forward * (oppositeWay ? -1 : 1));
        }
        if (wp == null)
        {
            Debug.Log("Null wp", gameObject);
            // Debug.Break pauses the editor.
            Debug.Break();
        }
        // With no waypoint the walker stays where it is and looks again on arrival.
        return wp != null ? wp.position : transform.position;
    }

    private void DeathHappened(Vector3 pos)
    {
        NewDestination(true);

        fearTimer = 20;
        // The integer Random.Range excludes 4, so one of ScreamMale1 to ScreamMale3 is played.
        AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0f, 1f, 5f, 50f);
    }

    public void Scare()
    {
        // A scare turns the walker toward a waypoint behind it.
        nav.SetDestination(NewDestination(true));

        fearTimer = 20;
        AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0f, 1f, 5f, 50f);
    }

    public void Hit(int damage, Vector3 velocity, bool isPlayerDamager)
    {
        if (IsDead) return;
        if (isMissionTarget && !isPlayerDamager) return;

        AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0f, 1f, 5f, 50f);
        
        // A fast hit turns the body to face the hit and plays the hard backward fall; a slow one
        // picks forward or backward from the hit direction.
        if (velocity.magnitude > 2f)
        {
            transform.rotation = Quaternion.LookRotation(-velocity, Vector3.up);
            animator.SetTrigger("DeathBackwardHard");
        }
        else
        {
            if (Vector3.Dot(velocity, transform.forward) > 0f)
            {
                animator.SetTrigger("DeathForward");
            }
            else
            {
                animator.SetTrigger("DeathBackward");
            }
        }

        // The body is handed to physics and takes the hit velocity.
        rigid.isKinematic = false;
        rigid.velocity = velocity;
        
        health -= damage;
        if (health < 0) health = 0;
        

        if (IsDead)
        {
            if (isPlayerDamager)
            {
                if (isMissionTarget)
                {
                    MissionManager.Instance.OnMissionTargetKill();
                }
                else
                {
                    // Killing a pedestrian who is not a mission target raises the wanted level by
                    // 20 percent and pays the reward.
                    WantedLevelManager.instance.AddWantedPercents(20);
                    GameManager.Instance.AddMoney(reward);
                }
            }
            StartCoroutine(DeathCoroutine());
        }

    }

    public override Vector3 GetCenter()
    {
        // Aim point 1.3 units above the pivot along the body's up axis.
        return transform.position + transform.up * 1.3f;
    }

    private void OnDestroy()
    {
        // Also raises the destroyed event when the walker is removed without dying, so listeners
        // drop it.
        InvokeDestroyedEvent();
    }
}
