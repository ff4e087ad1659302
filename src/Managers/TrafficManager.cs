/*
 * Keeps ambient traffic around the player: moving cars on a waypoint graph, parked cars at park
 * places and pedestrians at human waypoints. Start gathers the spawn points and starts five loops.
 * They re-sort the points nearest first, spawn at most one of each kind per tick up to its cap,
 * forget recently used waypoints, destroy anything past destroyDistance and scare whatever is
 * close. The three lists of live instances shrink through that despawn or through the destroyed
 * callback OnObjectDeath, and MakeCarParked moves a car from the moving list to the parked one.
 */
using System.Collections;
using System.Collections.Generic;
using Controllers;
using UnityEngine;

namespace Managers
{
	public class TrafficManager : MonoBehaviour
	{
		private static TrafficManager instance;
		
		public static TrafficManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<TrafficManager>();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Caps are checked once per spawn tick, and each tick adds at most one of each kind, so
		/// with spawnDelay 1, filling 20 moving cars takes at least 20 seconds.
		/// </summary>
		[SerializeField] private int maxMovingCars = 20;
		[SerializeField] private int maxParkedCars = 20;
		[SerializeField] private int maxHumans = 20;
		
		/// <summary>
		/// Cars spawn at points between these distances from the player.
		/// </summary>
		[SerializeField] private float spawnDistanceMin = 100f;
		[SerializeField] private float spawnDistanceMax = 200f;
		
		[SerializeField] private float spawnHumanDistanceMin = 100f;
		[SerializeField] private float spawnHumanDistanceMax = 200f;
		
		/// <summary>
		/// Despawn range, compared squared; GetNextHumanWaypoint also uses it to limit its search.
		/// </summary>
		[SerializeField] private float destroyDistance = 500f;
		/// <summary>
		/// Compared as is with the squared distance, so 10 reaches humans within about 3.2 units
		/// and carNearDistance 20 reaches cars within about 4.5.
		/// </summary>
		[SerializeField] private float nearDistance = 10f;
		[SerializeField] private float carNearDistance = 20f;

		[SerializeField] private Transform parkPlacesContainer;
		[SerializeField] private Transform waypointsContainer;
		[SerializeField] private Transform humanWaypointsContainer;
		
		/// <summary>
		/// Filled once from the container children in Start and re-sorted in place by
		/// SortCoroutine.
		/// </summary>
		private readonly List<Transform> parkPlaces = new List<Transform>();
		private readonly List<Waypoint> waypoints = new List<Waypoint>();
		private readonly List<Transform> humanWaypoints = new List<Transform>();
		
		[SerializeField] private GameObject[] carPrefabs;
		[SerializeField] private GameObject[] humanPrefabs;

		private Transform playerTransform;
		
		private Transform carsParentTransform;
		private Transform humansParentTransform;
		
		private readonly List<CarController> cars = new List<CarController>();
		private readonly List<CarController> carsParked = new List<CarController>();
		private List<HumanController> humans = new List<HumanController>();

		[Header("Debug")] 
		[SerializeField] private float sortDelay = 3f;
		[SerializeField] private float spawnDelay = 1f;
		[SerializeField] private float clearRecentlyListDelay = 5f;
		[SerializeField] private float checkDistanceDelay = 3f;
		[SerializeField] private float checkNearDelay = 1.5f;
		
		/// <summary>
		/// Waypoints used within the last clearRecentlyListDelay seconds are skipped when spawning;
		/// park places have no such list and rely on the overlap check alone.
		/// </summary>
		private readonly List<Waypoint> recentlySpawnedWaypoints = new List<Waypoint>();
		private readonly List<Transform> recentlyHumanWaypoints = new List<Transform>();
		
		private void Start()
		{
			playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
			carsParentTransform = new GameObject("CarsTraffic").transform;
			carsParentTransform.SetParent(transform);
			
			humansParentTransform = new GameObject("HumansTraffic").transform;
			humansParentTransform.SetParent(transform);
			
			for (int i = 0; i < parkPlacesContainer.childCount; i++)
			{
				parkPlaces.Add(parkPlacesContainer.GetChild(i));
			}
			
			for (int i = 0; i < waypointsContainer.childCount; i++)
			{
				waypoints.Add(waypointsContainer.GetChild(i).GetComponent<Waypoint>());
			}
			
			for (int i = 0; i < humanWaypointsContainer.childCount; i++)
			{
				humanWaypoints.Add(humanWaypointsContainer.GetChild(i));
			}

			// SortCoroutine runs up to its first yield here, so the lists are already sorted when
			// SpawnCoroutine makes its first attempt.
			StartCoroutine(SortCoroutine());
			StartCoroutine(SpawnCoroutine());
			StartCoroutine(ClearRecentlySpawnWaypointsListCoroutine());
			StartCoroutine(RemoveFarObjectsCoroutine());
			StartCoroutine(ScareNearCoroutine());
		}

		private IEnumerator SortCoroutine()
		{
			while (true)
			{
				// Nearest first; the spawn methods rely on this order to stop at the first point
				// past the maximum range. The order is only as current as the last sort.
				waypoints.Sort(new WaypointsDistanceComparer(playerTransform.position));
				parkPlaces.Sort(new DistanceComparer(playerTransform.position));
				humanWaypoints.Sort(new DistanceComparer(playerTransform.position));
				yield return new WaitForSeconds(sortDelay);
			}
		}
		
		private IEnumerator SpawnCoroutine()
		{
			while (true)
			{
				if (cars.Count < maxMovingCars)
				{
					SpawnMovingCar();
				}
				
				if (carsParked.Count < maxParkedCars)
				{
					SpawnParkedCar();
				}
				
				if (humans.Count < maxHumans)
				{
					SpawnHuman();
				}
				
				yield return new WaitForSeconds(spawnDelay);
			}
		}

		private IEnumerator ClearRecentlySpawnWaypointsListCoroutine()
		{
			while (true)
			{
				yield return new WaitForSeconds(clearRecentlyListDelay);
				recentlySpawnedWaypoints.Clear();
				recentlyHumanWaypoints.Clear();
			}
		}

		private IEnumerator RemoveFarObjectsCoroutine()
		{
			while (true)
			{
				// Walks backwards so RemoveAt does not shift entries that have not been visited
				// yet.
				for (int i = cars.Count - 1; i >= 0; i--)
				{
					var playerDist = cars[i].transform.position - playerTransform.position;
					if (playerDist.sqrMagnitude > destroyDistance * destroyDistance)
					{
						Destroy(cars[i].gameObject);
						cars.RemoveAt(i);
					}
				}
				
				for (int i = carsParked.Count - 1; i >= 0; i--)
				{
					var playerDist = carsParked[i].transform.position - playerTransform.position;
					if (playerDist.sqrMagnitude > destroyDistance * destroyDistance)
					{
						Destroy(carsParked[i].gameObject);
						carsParked.RemoveAt(i);
					}
				}

				for (int i = humans.Count - 1; i >= 0; i--)
				{
					var playerDist = humans[i].transform.position - playerTransform.position;
					if (playerDist.sqrMagnitude > destroyDistance * destroyDistance)
					{
						Destroy(humans[i].gameObject);
						humans.RemoveAt(i);
					}
				}
				
				yield return new WaitForSeconds(checkDistanceDelay);
			}
		}
		
		private IEnumerator ScareNearCoroutine()
		{
			while (true)
			{
				for (int i = cars.Count - 1; i >= 0; i--)
				{
					var playerDist = cars[i].transform.position - playerTransform.position;
					if (playerDist.sqrMagnitude < carNearDistance)
					{
						cars[i].Scare();
					}
				}
				
				for (int i = humans.Count - 1; i >= 0; i--)
				{
					var playerDist = humans[i].transform.position - playerTransform.position;
					if (playerDist.sqrMagnitude < nearDistance)
					{
						humans[i].Scare();
					}
				}
				yield return new WaitForSeconds(checkNearDelay);
			}
		}

		/// <summary>
		/// Picks a random human waypoint ahead of the walker: its squared distance must be above 10
		/// (about 3.2 units) and below twice destroyDistance squared (about 707 units at 500), and
		/// its dot with dir must be positive. Returns null when none qualify.
		/// </summary>
		public Transform GetNextHumanWaypoint(Vector3 pos, Vector3 dir)
		{
			var list = new List<Transform>();
			for (int i = 0; i < humanWaypoints.Count; i++)
			{
				var dist = Vector3.SqrMagnitude(pos - humanWaypoints[i].transform.position);
				if (dist > 10 && dist < 2 * destroyDistance * destroyDistance && Vector3.Dot(dir, humanWaypoints[i].transform.position - pos) > 0f)
				{
					list.Add(humanWaypoints[i]);
				}
			}

			if (list.Count < 1)
			{
				return null;
			}

			return list[Random.Range(0, list.Count)];
		}

		/// <summary>
		/// Tries one car per call. It skips recent waypoints and those inside the minimum range,
		/// stops at the first beyond the maximum, and spawns at the first one in between with no
		/// Car or Human collider within 30 units. With min 100 and max 200, a waypoint 150 away
		/// gives 22500, which lies between 10000 and 40000.
		/// </summary>
		private void SpawnMovingCar()
		{
			for (int i = 0; i < waypoints.Count; i++)
			{
				if (recentlySpawnedWaypoints.Contains(waypoints[i])) continue;
				
				var playerDist = waypoints[i].transform.position - playerTransform.position;
				var distance = playerDist.sqrMagnitude;
				if (distance > spawnDistanceMax * spawnDistanceMax)
				{
					// Later waypoints are farther in the sorted order, so none of them can
					// qualify.
					return;
				}
				
				if (distance > spawnDistanceMin * spawnDistanceMin)
				{
					var overlaps = Physics.OverlapSphere(waypoints[i].transform.position, 30f, LayerMask.GetMask("Car", "Human"));
					if (overlaps.Length > 0)
					{
						continue;
					}
					
					var go = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)], waypoints[i].transform.position + Vector3.up, Quaternion.identity);
					go.transform.SetParent(carsParentTransform);
					var nextWaypoint = waypoints[i].GetRandomNeighbor();
					// Faces the neighbour the car will drive toward, so the AI starts out heading
					// along the road.
					go.transform.LookAt(nextWaypoint.transform);

					var car = go.GetComponent<CarController>();
					car.EnableAi(true, nextWaypoint);
					
					// Recording the waypoint stops later ticks from spawning another car at the
					// same point until the list is cleared.
					recentlySpawnedWaypoints.Add(waypoints[i]);
					cars.Add(car);
					
					car.AddListenerDestroyed(OnObjectDeath);
					return;
				}
			}
		}
		
		/// <summary>
		/// Same search as SpawnMovingCar, with a 15 unit overlap radius and no recent list; the car
		/// is placed with its AI off.
		/// </summary>
		private void SpawnParkedCar()
		{
			for (int i = 0; i < parkPlaces.Count; i++)
			{
				var playerDist = parkPlaces[i].transform.position - playerTransform.position;
				var distance = playerDist.sqrMagnitude;
				if (distance > spawnDistanceMax * spawnDistanceMax)
				{
					return;
				}
				
				if (distance > spawnDistanceMin * spawnDistanceMin)
				{
					var overlaps = Physics.OverlapSphere(parkPlaces[i].transform.position, 15f, LayerMask.GetMask("Car", "Human"));
					if (overlaps.Length > 0)
					{
						continue;
					}
					
					var go = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)], parkPlaces[i].transform.position + Vector3.up, Quaternion.identity);
					go.transform.SetParent(carsParentTransform);

					var car = go.GetComponent<CarController>();
					car.EnableAi(false, null);
					
					carsParked.Add(car);
					car.AddListenerDestroyed(OnObjectDeath);
					return;
				}
			}
		}
		
		/// <summary>
		/// Same search using the human range settings and a 10 unit overlap radius; the pedestrian
		/// gets a random yaw.
		/// </summary>
		private void SpawnHuman()
		{
			for (int i = 0; i < humanWaypoints.Count; i++)
			{
				if (recentlyHumanWaypoints.Contains(humanWaypoints[i])) continue;
				
				var playerDist = humanWaypoints[i].transform.position - playerTransform.position;
				var distance = playerDist.sqrMagnitude;
				if (distance > spawnHumanDistanceMax * spawnHumanDistanceMax)
				{
					return;
				}
				
				if (distance > spawnHumanDistanceMin * spawnHumanDistanceMin)
				{
					var overlaps = Physics.OverlapSphere(humanWaypoints[i].transform.position, 10f, LayerMask.GetMask("Car", "Human"));
					if (overlaps.Length > 0)
					{
						continue;
					}
					
					var go = Instantiate(humanPrefabs[Random.Range(0, humanPrefabs.Length)],
						humanWaypoints[i].transform.position + Vector3.up, Quaternion.Euler(0, Random.Range(0f, 360), 0f));
					go.transform.SetParent(humansParentTransform);

					var human = go.GetComponent<HumanController>();
					humans.Add(human);
					
					recentlyHumanWaypoints.Add(humanWaypoints[i]);
					human.AddListenerDestroyed(OnObjectDeath);
					return;
				}
			}
		}

		/// <summary>
		/// Spawns a pedestrian and hits it at once with 10, along the reverse of its facing. It is
		/// not added to humans, so the caps and distance despawn ignore it.
		/// </summary>
		public void SpawnDeadHuman(Vector3 position, Quaternion rotation)
		{
			var go = Instantiate(humanPrefabs[Random.Range(0, humanPrefabs.Length)], position, rotation);
			var hitable = go.GetComponent<IHitable>();
			hitable.Hit(10, -2f * go.transform.forward, true);
		}

		/// <summary>
		/// True only while the car is in the moving list; parked cars and cars this manager did not
		/// spawn give false.
		/// </summary>
		public bool IsHumanInCar(CarController car)
		{
			return cars.Contains(car);
		}

		/// <summary>
		/// Takes the car off the moving list; the Contains check keeps it from being added to the
		/// parked list twice.
		/// </summary>
		public void MakeCarParked(CarController car)
		{
			cars.Remove(car);
			if (!carsParked.Contains(car))
			{
				carsParked.Add(car);
				car.AddListenerDestroyed(OnObjectDeath);
			}
		}

		/// <summary>
		/// Cars are removed from both lists, because either may hold them and removing an absent
		/// item does nothing; any other target is treated as a human.
		/// </summary>
		private void OnObjectDeath(ITargetable targetable)
		{
			var car = targetable as CarController;
			if (car != null)
			{
				cars.Remove(car);
				carsParked.Remove(car);
			}
			else
			{
				humans.Remove(targetable as HumanController);
			}
		}
	}
}
