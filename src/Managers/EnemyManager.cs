/*
 * Spawns helicopters and military trucks on the nav mesh near the player and counts the ones still
 * alive. Each spawn tries four points spawnRangeMin away, behind, ahead, left and then right of
 * the player. Each point is snapped to the nav mesh within spawnRadius, and the first that
 * succeeds is used. New units face the player, register a destroyed callback and join a list whose
 * size the counts expose.
 */
using System.Collections.Generic;
using Controllers;
using UnityEngine;
using UnityEngine.AI;

namespace Managers
{
    public class EnemyManager : MonoBehaviour
    {
        private static EnemyManager instance;

        public static EnemyManager Instance
        {
            get
            {
                // Only looks up a manager already in the scene; it returns null if there is none.
                if (instance == null)
                    instance = FindObjectOfType<EnemyManager>();
                return instance;
            }
        }

        [SerializeField] private GameObject helicopterPrefab;
        [SerializeField] private GameObject truckPrefab;

        [SerializeField] private float spawnRangeMin = 50;
        [SerializeField] private float spawnRadius = 50;

        private Transform playerTransform;

        private List<Bot> trucks = new List<Bot>();
        public int TrucksCount => trucks.Count;

        private List<Bot> helicopters = new List<Bot>();
        public int HelicoptersCount => helicopters.Count;

        private void Start()
        {
            // The player is looked up once by tag, and its transform is reused for every spawn.
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
        }

        public void SpawnHelicopter()
        {
            // Example: a player at the origin facing +z with spawnRangeMin 50 tries (0,0,−50)
            // first, then (0,0,50), (−50,0,0) and (50,0,0); area mask −1 accepts every nav mesh
            // area.
            if (!NavMesh.SamplePosition(playerTransform.position + (-playerTransform.forward) * spawnRangeMin, out var hit, spawnRadius, -1))
                if (!NavMesh.SamplePosition(playerTransform.position + playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1))
                    if (!NavMesh.SamplePosition(playerTransform.position + (-playerTransform.right) * spawnRangeMin, out hit, spawnRadius, -1))
                        if (!NavMesh.SamplePosition(playerTransform.position + playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1))
                        {
                            Debug.LogError("Не удалось заспавнить вертолет. Не найдена точка на навмеше");
                            return;
                        }

            // The rotation is the horizontal direction from the spawn point to the player.
            var go = Instantiate(helicopterPrefab, hit.position,
                Quaternion.LookRotation(
                    Vector3.ProjectOnPlane(playerTransform.position - hit.position, Vector3.up)));
            var hel = go.GetComponent<HelicopterController>();
            hel.AddListenerDestroyed(OnHelicopterDestroyed);
            helicopters.Add(hel);
        }
        public void SpawnMilitaryTruck()
        {
            if (!NavMesh.SamplePosition(playerTransform.position + (-playerTransform.forward) * spawnRangeMin, out var hit, spawnRadius, -1))
                if (!NavMesh.SamplePosition(playerTransform.position + playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1))
                    if (!NavMesh.SamplePosition(playerTransform.position + (-playerTransform.right) * spawnRangeMin, out hit, spawnRadius, -1))
                        if (!NavMesh.SamplePosition(playerTransform.position + playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1))
                        {
                            Debug.LogError("Не удалось заспавнить вертолет. Не найдена точка на навмеше");
                            return;
                        }

            var go = Instantiate(truckPrefab, hit.position,
                Quaternion.LookRotation(
                    Vector3.ProjectOnPlane(playerTransform.position - hit.position, Vector3.up)));
            var truck = go.GetComponent<MilitaryTruckController>();
            truck.AddListenerDestroyed(OnTruckDestroyed);
            trucks.Add(truck);
        }

        private void OnHelicopterDestroyed(ITargetable helicopter)
        {
            // An object that is not a HelicopterController casts to null and removes nothing.
            helicopters.Remove(helicopter as HelicopterController);
        }

        private void OnTruckDestroyed(ITargetable truck)
        {
            trucks.Remove(truck as MilitaryTruckController);
        }
    }
}
