/*
 * Tracks the player's wanted level and spawns enemies around the player to match it. Awake
 * registers the static instance and loads the spawn settings for level 0. AddWantedPercents raises
 * the level at every 100 percent, which pays money, reloads the settings from spawnLists and
 * updates the HUD stars. Update spawns one enemy per spawnSpeed interval while fewer than the
 * level's maximum are alive, and each enemy's destroyed callback removes it from the live list.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Managers
{
public class WantedLevelManager : MonoBehaviour {

    public static WantedLevelManager instance;

    private int curWantedLevel = 0;
    private int percentsForRaiseLevel = 0;
    private Transform playerTransform;

    [SerializeField]
    private SpawnList[] spawnLists;

    //спавнер
    private int maxEnemiesInTime;
    private float spawnTimer;
    private int maxWantedLevel = 9; //максимальное количество звезд 

    List<ITargetable> spawnedEnemies = new List<ITargetable>(); //заспавненые враги
    private float spawnSpeed = 5f;
    [SerializeField]
    private float spawnRangeMin = 50f;
    [SerializeField]
    private float spawnRadius = 50f;

    private void Awake()
    {
        instance = this;
        UpdateSpawner();
    }



    private void Start()
    {
        playerTransform = Controllers.PlayerController.instance.transform;
    }

    public void AddWantedPercents(int percents)
    {
        percentsForRaiseLevel += percents;
        // Reaching 100 raises the level by one and resets the count to 0, dropping any excess: 80
        // plus 50 gives one level and 0 percent. At level 9 the percents keep adding up with no
        // effect. The reward is the new level times 10, so reaching level 3 pays 30.
        if (percentsForRaiseLevel >= 100 && curWantedLevel != maxWantedLevel)
        {
            curWantedLevel++;
            GameManager.Instance.AddMoney(curWantedLevel*10);
            percentsForRaiseLevel = 0;
            UpdateSpawner();
            UiManager.Instance.ChangeWantedLevel(curWantedLevel);
        }
    }

    public void CheatLevel()
    {
    }

    //------------СПАВНЕР------------
    private void UpdateSpawner()
    {
        // Indexes spawnLists by the current level, so it needs one entry for each level from 0 to
        // maxWantedLevel.
        maxEnemiesInTime = spawnLists[curWantedLevel].GetMaxEnemiesInTime();
        spawnSpeed = spawnLists[curWantedLevel].GetSpawnSpeed();
    }

    private void Update()
    {
        // A maximum of zero stops both the timer and all spawning.
        if (maxEnemiesInTime != 0)
        {
            // The timer counts down. Once it drops below zero it resets to spawnSpeed whether or
            // not an enemy spawns, so a full list still waits a whole interval before the next
            // try.
            if (spawnTimer < 0)
            {
                spawnTimer = spawnSpeed;

                if (spawnedEnemies.Count < maxEnemiesInTime)
                {
                    SpawnEnemie();
                }
            }
            else
            {
                spawnTimer -= Time.deltaTime;
            }
        }
    }

    private void SpawnEnemie()
    {
        UnityEngine.AI.NavMeshHit hit;

        // Tries points spawnRangeMin away behind, ahead, left and right of the player, in that
        // order. The && chain stops at the first point with a NavMesh position within spawnRadius,
        // so hit holds that sample. The -1 allows every NavMesh area.
        if ( !UnityEngine.AI.NavMesh.SamplePosition(playerTransform.position + (-playerTransform.forward * spawnRangeMin), out hit, spawnRadius, -1) &&
             !UnityEngine.AI.NavMesh.SamplePosition(playerTransform.position + (playerTransform.forward * spawnRangeMin), out hit, spawnRadius, -1) &&
             !UnityEngine.AI.NavMesh.SamplePosition(playerTransform.position + (-playerTransform.right * spawnRangeMin), out hit, spawnRadius, -1) &&
             !UnityEngine.AI.NavMesh.SamplePosition(playerTransform.position + (playerTransform.right * spawnRangeMin), out hit, spawnRadius, -1))
        {
            Debug.LogError("Не удалось заспавнить. Не найдена точка на навмеше");
            return;
        }



        GameObject go = Instantiate (spawnLists[curWantedLevel].GetNextEnemie(), hit.position, Quaternion.identity);
        ITargetable enemy = go.GetComponent<ITargetable> ();
        // The callback keeps spawnedEnemies in step with the live enemies, and that count is what
        // Update compares with the limit.
        enemy.AddListenerDestroyed(OnEnemyDestroyed);
        spawnedEnemies.Add(enemy);
    }

    private void OnEnemyDestroyed(ITargetable enemie)
    {
        spawnedEnemies.Remove(enemie);

        // At the top level each kill raises that list's limit by 2, so the number of enemies keeps
        // growing: a limit of 3 becomes 5 after one kill.
        if (curWantedLevel == maxWantedLevel)
        {
            spawnLists[maxWantedLevel].AddMaxEnemies(2);
            maxEnemiesInTime = spawnLists[curWantedLevel].GetMaxEnemiesInTime();
        }
    }
}
}
