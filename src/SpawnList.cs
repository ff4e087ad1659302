using UnityEngine;

/// <summary>
/// Each entry is one variant group; groups are taken in turn and one prefab is picked at random
/// from each.
/// </summary>
public class SpawnList : MonoBehaviour {

    [System.Serializable]
    struct enemyList { //несколько вариаций префабов для одного уровня
        public GameObject[] prefabs;
    }
    [SerializeField]
    enemyList[] enemies;

    [SerializeField]
    int maxEnemiesInTime = 3; //количество живящих врагов одновременно
    [SerializeField]
    float spawnSpeed = 5f; //время между спавном врагов

    int counter = -1; //счетчик для отслеживания заспавненых врагов

    public GameObject GetNextEnemie() //метод возвращает префаб очередного врага
    {
        // Starts at -1, so the first call uses group 0 and the order wraps back to 0 after the
        // last group.
        counter++; //при первом вызове станет равнным нулю
        if (counter > enemies.Length - 1)   counter = 0; //если превысил кол-во префабов, то начинаем опрос с первого префаба

        // The int overload of Random.Range excludes the upper bound, so every prefab index is
        // valid; an empty group throws.
        return enemies[counter].prefabs[Random.Range(0,enemies[counter].prefabs.Length)]; //возвращает случайный префаб из очередной вариации префабов
    }

    public int GetMaxEnemiesInTime()
    {
        return maxEnemiesInTime;
    }
    public void AddMaxEnemies(int amount)
    {
        maxEnemiesInTime += amount;
    }
    public float GetSpawnSpeed()
    {
        return spawnSpeed;
    }
}
