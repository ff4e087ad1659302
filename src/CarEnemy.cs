/*
 * Drives an AI car toward the player along a navmesh path that is rebuilt every two seconds,
 * steering at the next path corner and holding a target speed set by turns and by brake, danger
 * and stop zones. A coroutine writes path and curPoint, and FixedUpdate only reads them, so
 * FixedUpdate issues no steering or throttle until the first rebuild fills the corners. On a fast
 * trigger contact the car hits the other object and then takes fatal damage itself.
 */
using UnityEngine;

public class CarEnemy : Controllers.CarController
{
    private Transform playerTransform;
    private UnityEngine.AI.NavMeshPath path;
    private int curPoint;
    /// <summary>
    /// Seconds between path rebuilds, and also the delay before the first path exists.
    /// </summary>
    private float pathRebuildTick = 2f;

    protected override void Start()
    {
        path = new UnityEngine.AI.NavMeshPath();
        playerTransform = Controllers.PlayerController.instance.transform;
        
        base.Start();
        StartCoroutine(CalcPathRoutine());
        Scare();
    }

    private System.Collections.IEnumerator CalcPathRoutine()
    {
        yield return new WaitForSeconds(pathRebuildTick);
        UnityEngine.AI.NavMesh.CalculatePath(transform.position, playerTransform.position, -1, path);
        curPoint = 0;
        // Each pass starts a fresh coroutine instead of looping, so the chain ends once the car is
        // dead.
        if (!IsDead) StartCoroutine(CalcPathRoutine());
    }

    protected override void FixedUpdate()
    {
        if (IsDead) return;

        if (path == null) return;
        if (curPoint >= path.corners.Length) return;

        //передвигаем блок вдоль пути
        if ((transform.position - path.corners[curPoint]).magnitude < 1f 
            && curPoint + 1 < path.corners.Length)
        {
            // A corner is passed once the car is within 1 unit of it, but the last corner is kept
            // as the final target.
            ++curPoint;
        }

        Vector3 toNext = path.corners[curPoint] - transform.position;
        float angle = Mathf.Min(Vector3.Angle(transform.forward, toNext), maxSteerAngle);
        // Vector3.Angle is unsigned, so a negative dot with the right axis means the corner is on
        // the left and the angle is flipped.
        if (Vector3.Dot(transform.right, toNext) < 0)
            angle *= -1f;

        //поворачиваем блок
        Steer(angle);

        // The target is squared so it can be compared with sqrMagnitude without a square root. A
        // turn over 15 degrees replaces it with the turn limit, and the zones can only lower it.
        float scarySpeed = maxSpeed * maxSpeed;

        float curSpeed = rigid.velocity.sqrMagnitude;
        if (Mathf.Abs(angle) > 15f) scarySpeed = inMaxTurnSpeed * inMaxTurnSpeed;
        if (!ignoreBrakeZone)
        {
            if (brakeZoneCount > 0) scarySpeed = Mathf.Min(scarySpeed, maxBrakeZoneSpeed * maxBrakeZoneSpeed);
            if (isDangerZone) scarySpeed = Mathf.Min(scarySpeed, maxInDangerSpeed * maxInDangerSpeed);
            if (isStopZone) scarySpeed = 0f;
        }

        // Band on squared speed: with maxSpeed 20 the target is 400, so the car accelerates below
        // 320 (about 17.9), brakes above 480 (about 21.9) and coasts in between. A stop zone sets
        // the target to 0, so any motion brakes.
        if (curSpeed < scarySpeed * 0.8f)
        {
            Accelerate(rcc.engineTorque);
            Brake(0f, true);
        }
        else if (curSpeed > scarySpeed * 1.2f)
        {
            Accelerate(0f);
            Brake(rcc.brake, isStopZone);
        }
        else
        {
            Accelerate(0f);
            Brake(0f, true);
        }

    }

    protected override void OnTriggerEnter(Collider other)
    {
        if (isAiControling)
        {
            var wp = other.GetComponent<Waypoint>();
            if (wp != null && currentWaypoint == wp)
            {
                currentWaypoint = wp.GetRandomNeighbor();
            }

            if (other.CompareTag("BrakeZone"))
            {
                ++brakeZoneCount;
            }
        }

        if (rigid.velocity.magnitude < 2f) return;

        var target = other.attachedRigidbody == null ? other.GetComponent<IHitable>() : other.attachedRigidbody.GetComponent<IHitable>();
        if (target != null && rigid.velocity.sqrMagnitude > 2f*2f)
        {
            // Vehicles take 0 damage and only humans are pushed by the car's velocity. The car
            // then takes its full health as damage and is pushed away at five times the offset
            // between the two objects.
            target.Hit(((target as MonoBehaviour).CompareTag("Vehicle") ? 0 : damageOnCollision), (target as MonoBehaviour).CompareTag("Human") ? rigid.velocity: Vector3.zero, isPlayerControlling);
            Hit(healthMax, (transform.position - other.transform.position) * 5f, false);
        }
    }
}
