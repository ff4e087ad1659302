/*
 * Spawns an effect prefab and damages each distinct hitable found in a sphere. Damage and outward
 * impulse are scaled by a falloff that drops with squared distance from the centre.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Explosion
{
    public static void Explode(GameObject explodePrefab, Vector3 position, float radius, float maxDamage, float maxImpulse, LayerMask layerMask, bool forEnemyOnly = false)
    {
        Object.Instantiate(explodePrefab, position, Quaternion.identity);

        var overlaps = Physics.OverlapSphere(position, radius, layerMask);
        var sqrRad = radius * radius;
        var hitables = new List<IHitable>();
        foreach (var collider in overlaps)
        {
            IHitable h = null;
            if (forEnemyOnly)
            {
                // This filter checks the collider's own tag, not the tag of its rigidbody.
                if (!collider.gameObject.CompareTag("Player"))
                {
                    h = collider.attachedRigidbody != null
                        ? collider.attachedRigidbody.GetComponent<IHitable>()
                        : collider.GetComponent<IHitable>();
                }
            }
            else
            {
                h = collider.attachedRigidbody != null
                    ? collider.attachedRigidbody.GetComponent<IHitable>()
                    : collider.GetComponent<IHitable>();
            }
            // A hitable with several colliders in the sphere is hit once.
            if (h != null && !hitables.Contains(h))
            {
                hitables.Add(h);
                // Uses the hitable's pivot; a pivot outside the radius gets a factor of 0.
                var dirToTarget = (h as MonoBehaviour).transform.position - position;
                // Example: radius 10 and a pivot 5 away give 1 − 25/100 = 0.75.
                var factor = Mathf.Max(0f, 1f - dirToTarget.sqrMagnitude / sqrRad);
                // Damage is truncated to int and the hit is passed as player-caused; a pivot
                // exactly at the centre gets a zero direction and so no impulse.
                h.Hit((int)(maxDamage * factor), dirToTarget.normalized * factor * maxImpulse,true);
            }
        }

    }
}
