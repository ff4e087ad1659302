/*
 * In Awake, places one randomly chosen cube prefab at each spawn point, parented to this object;
 * the integer range lets every prefab index be picked.
 */
using UnityEngine;

namespace Managers
{
    public class CubesManagers : MonoBehaviour
    {
        [SerializeField] private Transform[] spawnPoints;
        [SerializeField] private GameObject[] cubes;

        private void Awake()
        {
            foreach (var t in spawnPoints)
            {
                Instantiate(cubes[Random.Range(0,cubes.Length)],t.position,Quaternion.identity,transform);
            }
        }
    }
}
