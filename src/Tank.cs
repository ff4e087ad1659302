/*
 * AI tank built on CarController that hunts the player. A coroutine recomputes a nav mesh path to
 * the player every two seconds. FixedUpdate steers and throttles along the path corners until the
 * player is within shooting distance, then brakes hard, turns the turret and fires while the
 * player stays in range. Leaving range switches it back to driving, and OnTriggerEnter handles
 * waypoints, brake zones and ramming.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Controllers;
using Weapons;
using Managers;

public class Tank : CarController
{
    [SerializeField] private Transform tankWeaponTransform;
    [SerializeField] private Weapon tankWeapon;
    private Transform playerTransform;
    private NavMeshPath path;
    private float pathRebuildTick = 2;
    private int curPoint;
    private float shootDistance = 900;
    private bool move;
    private bool shoot;

    protected override void Start()
    {
        // A new path has no corners, so FixedUpdate returns early until the first recompute fills
        // it.
        path = new NavMeshPath();
        playerTransform = PlayerController.instance.transform;
        base.Start();
        StartCoroutine(CalcPathRoutine());
        Scare();
        move = true;
    }

    private IEnumerator CalcPathRoutine()
    {
        // Each run waits, replans, resets to the first corner and starts the next run; a dead tank
        // ends the chain.
        yield return new WaitForSeconds(pathRebuildTick);
        NavMesh.CalculatePath(transform.position, playerTransform.position, -1, path);
        curPoint = 0;
        if (!IsDead)
        {
            StartCoroutine(CalcPathRoutine());
        }
    }

    private bool isReachPlayer()
    {
        // shootDistance is compared to a squared distance, so 900 means 30 units.
        return (transform.position - playerTransform.position).sqrMagnitude < shootDistance;
    }

    protected override void FixedUpdate()
    {
        if (IsDead)
            return;
        if (move)
        {
            // On reaching range, the move block hands over to shoot, which runs in the same tick
            // below.
            if (isReachPlayer())
            {
                move = false;
                shoot = true;
                Brake(6000, true);
            }
            else
            {
                if (path == null)
                    return;
                if (curPoint >= path.corners.Length)
                    return;
                var diff = transform.position - path.corners[curPoint];
                // A corner counts as reached within 1 unit, and the last corner is never passed.
                if (diff.magnitude < 1 && curPoint + 1 < path.corners.Length)
                {
                    curPoint++;
                }
                var dir = path.corners[curPoint] - transform.position;
                var angle = Mathf.Min(Vector3.Angle(transform.forward, dir), maxSteerAngle);
                // Vector3.Angle is unsigned; a negative dot with right means the corner is to the
                // left, so the angle is negated.
                if (Vector3.Dot(transform.right, dir) < 0)
                {
                    angle *= -1;
                }
                Steer(angle);
                // Speeds are compared squared; for example, maxSpeed 20 gives 400.
                var maxSpeedModifed = maxSpeed * maxSpeed;
                var carSpeed = rigid.velocity.sqrMagnitude;
                // Turns sharper than 15 degrees cap the speed at inMaxTurnSpeed.
                if (Mathf.Abs(angle) > 15)
                {
                    maxSpeedModifed = inMaxTurnSpeed * inMaxTurnSpeed;
                }
                if (!ignoreBrakeZone)
                {
                    if (brakeZoneCount > 0)
                    {
                        maxSpeedModifed = Mathf.Min(maxSpeedModifed, maxBrakeZoneSpeed * maxBrakeZoneSpeed);
                    }

                    if (isDangerZone)
                    {
                        maxSpeedModifed = Mathf.Min(maxSpeedModifed, maxInDangerSpeed * maxInDangerSpeed);
                    }

                    if (isStopZone)
                    {
                        // In a stop zone the target is 0, so any motion falls into the braking
                        // case.
                        maxSpeedModifed = 0;
                    }
                }
                // A ±20% band: with 400 the tank accelerates below 320, brakes above 480 and
                // coasts in between, so it does not flip every tick.
                if (carSpeed < maxSpeedModifed * 0.8f)
                {
                    Accelerate(rcc.engineTorque);
                    Brake(0, true);
                }
                else if (carSpeed > maxSpeedModifed * 1.2f)
                {
                    Accelerate(0);
                    Brake(rcc.brake, isStopZone);
                }
                else
                {
                    Accelerate(0);
                    Brake(0, true);
                }
            }
        }
        if (shoot)
        {
            if (!isReachPlayer())
            {
                shoot = false;
                move = true;
            }
            else
            {
                // The lerp factor is only fixedDeltaTime, so the turret closes a small part of the
                // gap each tick.
                tankWeaponTransform.rotation = Quaternion.Lerp(tankWeaponTransform.rotation, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - tankWeaponTransform.position, Vector3.up)), Time.fixedDeltaTime * 1.0f);
                if (tankWeapon.CanShoot)
                {
                    var r = new Ray(tankWeaponTransform.position + Vector3.up * 1, tankWeaponTransform.forward);
                    Debug.DrawLine(r.origin, r.GetPoint(tankWeapon.Range), Color.green, 0.5f);
                    if (Physics.Raycast(r, out var hitInfo, tankWeapon.Range, ~LayerMask.GetMask("Triggers",
                            "TrafficTriggers",
                            "PlayerCarTrigger",
                            "Ignore Raycast")) && hitInfo.collider.attachedRigidbody != null && hitInfo.collider.attachedRigidbody.CompareTag("Player"))
                    {
                        // Only Fire is called here; no Hit is issued directly.
                        tankWeapon.Fire(hitInfo.point, true, hitInfo.normal);
                    }
                }
            }
        }
    }

    protected override void OnTriggerEnter(Collider other)
    {
        if (isAiControling)
        {
            var w = other.GetComponent<Waypoint>();
            // The waypoint advances only when the tank enters the one it is currently heading for.
            if (w != null && currentWaypoint == w)
            {
                currentWaypoint = w.GetRandomNeighbor();
            }

            if (other.CompareTag("BrakeZone"))
            {
                brakeZoneCount += 1;
            }
        }

        // Contacts below 2 units per second cause no damage.
        if (rigid.velocity.magnitude < 2)
            return;
        var hitable = other.attachedRigidbody != null
            ? other.attachedRigidbody.GetComponent<IHitable>()
            : other.GetComponent<IHitable>();
        if (hitable != null)
        {
            if (rigid.velocity.sqrMagnitude > 2 * 2)
            {
                // Vehicles take 0 damage, and only Human-tagged targets receive the tank's
                // velocity as impulse.
                hitable.Hit(!((MonoBehaviour) hitable).CompareTag("Vehicle") ? damageOnCollision : 0, !((MonoBehaviour) hitable).CompareTag("Human") ? Vector3.zero : rigid.velocity, isPlayerControlling);
                // The tank then applies healthMax damage to itself, with an impulse five times the
                // offset from the other object to the tank.
                Hit(healthMax, (transform.position - other.transform.position) * 5, false);
            }
        }
    }
}
