/*
 * Enemy truck that drives toward the player carrying soldiers, lets them out when the player is
 * close, calls them back when the player is far, and becomes a parked drivable truck once every
 * soldier is gone. Soldiers are created hidden in Start and leave the list through their destroyed
 * event, and that event drives the final swap. FixedUpdate switches by distance between
 * NavMeshAgent driving with a kinematic body and plain physics. Death burns, explodes and removes
 * the truck after a random delay.
 */
using System.Collections.Generic;
using Managers;
using UnityEngine;
using UnityEngine.AI;

namespace Controllers
{
    public class MilitaryTruckController : Bot, global::IHitable
    {
        private Transform playerTransform;
        private NavMeshAgent nav;
        private Rigidbody rigid;
        /// <summary>
        /// Soldiers that belong to this truck; entries are removed only by their destroyed events.
        /// </summary>
        private List<SoldierController> soldiers = new List<SoldierController>();

        /// <summary>Массив префабов солдат из которых спавнятся его солдаты</summary>
        [SerializeField]
        private GameObject[] soldierPrefabs;

        /// <summary>Дистанция на которой грузовик исчезает, если солдаты внутри</summary>
        [SerializeField]
        private float destroyDistance = 120f;
        /// <summary>Дистанция, на которой спавнятся солдаты</summary>
        [SerializeField]
        private float spawnSoldiersDistance = 60f;


        /// <summary>Минимальное кол-во солдат в грузовике</summary>
        [SerializeField]
        private int soldiersCountMin = 1;
        /// <summary>Максимальное кол-во солдат в грузовике</summary>
        [SerializeField]
        private int soldiersCountMax = 1;
        /// <summary>Время, через которое удаляется после взрыва</summary>
        [SerializeField]
        private float removeAfterDestroyDelay = 20;
        /// <summary>Мин. время после которого взорвется</summary>
        [SerializeField]
        private float explodeAfterBurnDelayMin = 2f;
        /// <summary>Макс. время после которого взорвется</summary>
        [SerializeField]
        private float explodeAfterBurnDelayMax = 5f;
        [SerializeField]
        private GameObject explodePrefab;
        [SerializeField]
        private GameObject firePrefab;
        [SerializeField]
        private float damageOnDestroy = 40f;
        [SerializeField]
        private float damageRadiusOnDestroy = 10f;
        [SerializeField]
        private float impulseOnDestroy = 15f;

        /// <summary>Префаб риального грузовика, который он станет, когда солдаты выйдут</summary>
        [SerializeField]
        private GameObject controlableTruckPrefab;
        [SerializeField]
        private Material destroyedMaterial;

        [SerializeField]
        private int reward = 200;

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
            nav = GetComponent<NavMeshAgent>();
            // The agent stops at the distance where the soldiers get out.
            nav.stoppingDistance = spawnSoldiersDistance;
            rigid = GetComponent<Rigidbody>();

            // The integer Random.Range excludes its max, hence the +1: min 1 and max 3 gives 1, 2
            // or 3 soldiers.
            var sCount = UnityEngine.Random.Range(soldiersCountMin, soldiersCountMax + 1);
            for (int i = 0; i < sCount; i++)
            {
                var soldier = Instantiate(soldierPrefabs[Random.Range(0, soldierPrefabs.Length)]).GetComponent<SoldierController>();
                soldier.AddListenerDestroyed(OnSoldierDestroyed);
                // Soldiers wait hidden until SpawnSoldiers runs, and OnDestroy uses the inactive
                // state to find them.
                soldier.gameObject.SetActive(false);
                soldiers.Add(soldier);
            }

            nav.SetDestination(playerTransform.position);

            health = healthMax;
        }

        private void FixedUpdate()
        {
            if (IsDead) return;

            // With every soldier gone, the truck swaps itself for the drivable prefab at the same
            // pose. SetActive hides it at once while Destroy waits for the end of the frame.
            if (soldiers.Count < 1)
            {
                InvokeDestroyedEvent();

                Destroy(gameObject);
                gameObject.SetActive(false);

                var truck = Instantiate(controlableTruckPrefab, transform.position, transform.rotation);
                TrafficManager.Instance.MakeCarParked(truck.GetComponent<Controllers.CarController>());
                return;
            }

            var distSqr = Vector3.SqrMagnitude(transform.position - playerTransform.position);
            //если игрок слишком далеко
            if (distSqr > destroyDistance*destroyDistance)
            {
                // When the player is far, the agent drives and the body is kinematic. The truck
                // chases only once all living soldiers are back; otherwise it recalls the ones
                // outside.
                nav.enabled = true;
                rigid.isKinematic = true;
                if (IsAllInside())
                {
                    nav.SetDestination(playerTransform.position); //то ищем его
                }
                else
                {
                    foreach (var soldier in soldiers)
                    {
                        if (!soldier.IsDead && soldier.IsOutside)
                        {
                            soldier.Return(transform.position);
                        }
                    }
                }
            }
            else if (distSqr <= spawnSoldiersDistance*spawnSoldiersDistance && IsAllInside()) //если игрок близко и все мужики в машине
            {
                // This runs on every physics step in which the player is close and no living
                // soldier is outside.
                SpawnSoldiers();
            }
            else if (!IsAllInside())
            {
                // Between the two ranges, or close with soldiers out, the truck becomes a physics
                // body. Between the ranges with everyone inside, nothing changes.
                nav.enabled = false;
                rigid.isKinematic = false;
            }
        }

        private bool IsAllInside()
        {
            // Dead soldiers are ignored, and an empty list counts as all inside.
            var allInside = true;
            
            foreach (var soldier in soldiers)
            {
                if (!soldier.IsDead && soldier.IsOutside) 
                {
                    allInside = false;
                    break;
                }
            }

            return allInside;
        }

        private void OnSoldierDestroyed(ITargetable soldier)
        {
            // Once this empties the list, the next FixedUpdate replaces the truck.
            soldiers.Remove(soldier as SoldierController);
        }

        private void SpawnSoldiers()
        {
            for (int i = 0; i < soldiers.Count; i++)
            {
                NavMeshHit hit;
                // Every soldier is placed at the same navmesh point within 10 units of the truck;
                // a soldier with no point found is left where it is.
                if (!NavMesh.SamplePosition(transform.position, out hit, 10f, -1))
                {
                    Debug.LogError("Не удалось заспавнить солдата. Не найдена точка на навмеше");
                }
                else
                {
                    soldiers[i].transform.position = hit.position;
                    soldiers[i].Follow();
                }
            }
        }

        /// <summary>
        /// Unsubscribes so surviving soldiers do not call back into a destroyed truck; soldiers
        /// never let out go with the truck.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var soldier in soldiers)
            {
                soldier.RemoveListenerDestroyed(OnSoldierDestroyed);
                if (soldier != null && !soldier.gameObject.activeSelf)
                {
                    Destroy(soldier.gameObject);
                }
            }
        }

        public void Hit(int damage, Vector3 velocity, bool isPlayerDamager)
        {
            Managers.AudioManager.PlaySound("KickCar", transform.position, 1f);

            // Velocity is added only while the body is under physics, not while the agent drives
            // it.
            if (!rigid.isKinematic)
            {
                rigid.velocity += velocity;
            }
            
            if (IsDead) return;

            health -= damage;

            if (IsDead)
            {
                StartCoroutine(DestroyCoroutine());

                // Only player kills are counted and paid.
                if (isPlayerDamager)
                {
                    GameManager.Instance.OnTruckKill();
                    GameManager.Instance.AddMoney(reward);
                }
            }
        }

        private System.Collections.IEnumerator DestroyCoroutine()
        {
            // The destroyed event fires as soon as the burn starts, before the explosion.
            InvokeDestroyedEvent();

            var explodeDelay = Random.Range(explodeAfterBurnDelayMin, explodeAfterBurnDelayMax);

            // The fire effect lasts until the truck itself is removed.
            Destroy(Instantiate(firePrefab, transform.position, Quaternion.identity, transform), removeAfterDestroyDelay + explodeDelay);
            AudioManager.PlaySound("Fire", gameObject, removeAfterDestroyDelay + explodeDelay, 1f, 5f, 50f);
            
            yield return new WaitForSeconds(explodeDelay);

            // After the delay, the parent of the front-right wheel is hidden and the first child
            // mesh takes the destroyed material.
            GetComponent<RCCCarControllerV2>().FrontRightWheelTransform.parent.gameObject.SetActive(false);
            GetComponentInChildren<MeshRenderer>().sharedMaterial = destroyedMaterial;
           

            // The wreck stays for removeAfterDestroyDelay seconds after exploding.
            Destroy(gameObject, removeAfterDestroyDelay);

            Explosion.Explode(explodePrefab, transform.position, damageRadiusOnDestroy, damageOnDestroy, impulseOnDestroy, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"), false);

            // Only now does the body go to physics and the agent stop. Until then FixedUpdate
            // returns early on a dead truck, so the last mode stays in place.
            GetComponent<Rigidbody>().isKinematic = false;
            nav.enabled = false;
        }
    }
}
