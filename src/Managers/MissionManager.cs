/*
 * Runs the mission cycle, with the mission count kept in PlayerPrefs under "CurrentMission". A
 * waiting coroutine rolls once a second for an offer; the first mission is generated at once, and
 * later ones wait for the new-mission button. GenerateMission spawns a target, raises the count
 * and pauses on a camera view of it. Accept resumes play with an arrow to the target, and cancel
 * removes the target and lowers the count. OnMissionTargetKill pays out after two seconds and
 * restarts the wait.
 */
using System.Collections;
using System.Collections.Generic;
using Controllers;
using UnityEngine;
using UnityEngine.AI;

public class Mission
{
	public ITargetable target;
}

namespace Managers
{
	public class MissionManager : MonoBehaviour
	{
		private static MissionManager instance;
		
		public static MissionManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<MissionManager>();
				}
				return instance;
			}
		}
		
		public int MissionNumber
		{
			get { return PlayerPrefs.GetInt("CurrentMission", 0); }
			protected set
			{
				PlayerPrefs.SetInt("CurrentMission", value);
			}
		}
		
		public int Reward
		{
			get
			{
				// E.g. MissionNumber 3 gives 100 + 150 = 250.
				return 100 + 50 * MissionNumber;
			}
		}
		
		[SerializeField] private Transform[] missionPoints;
		[SerializeField] private Transform[] missionCarPoints;
		[SerializeField] private GameObject[] targetPrefabs;
		[SerializeField] private GameObject missionCamera;

		private Mission currentMission;

		private void Start()
		{
			StartCoroutine(WaitingCoroutune());
		}

		private IEnumerator WaitingCoroutune()
		{
			while (true)
			{
				yield return new WaitForSeconds(1f);
				// A 10% chance per second means about ten seconds of waiting on average.
				// WaitForSeconds uses scaled time, so no rolls happen while paused. The loop ends
				// after one offer.
				if (Random.Range(0f, 1f) < 0.1f)
				{
					if (MissionNumber < 1)
					{
						GenerateMission();
					}
					else
					{
						UiManager.Instance.ShowNewMissionButton(true);
					}
					break;
				}
			}
		}

		public void GenerateMission()
		{
			// The first mission always uses the last prefab; later ones pick any prefab.
			var index = MissionNumber >= 1 ? Random.Range(0, targetPrefabs.Length) : targetPrefabs.Length - 1;
			GameObject target = Instantiate(targetPrefabs[index]);
			CarController car = target.GetComponent<CarController>();
			// Half of the car targets start on the road network, driving toward a random neighbour
			// waypoint. Every other target goes to a mission point, moved with NavMeshAgent.Warp
			// when it has an agent and by its transform otherwise.
			if (car != null && Random.Range(0f, 1f) < 0.5f)
			{
				var waypoint = missionCarPoints[Random.Range(0, missionCarPoints.Length)].GetComponent<Waypoint>();
				var nextWaypoint = waypoint.GetRandomNeighbor();
				car.transform.position = waypoint.transform.position + Vector3.up;
				car.transform.LookAt(nextWaypoint.transform);
				car.EnableAi(true, nextWaypoint);
			}
			else
			{
				NavMeshAgent agent = target.GetComponent<NavMeshAgent>();
				var point = missionPoints[Random.Range(0, missionPoints.Length)];
				if (agent != null)
				{
					agent.Warp(point.position + Vector3.up);
				}
				else
				{
					target.transform.position = point.position + Vector3.up;
				}

				target.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0f);
			}

			target.transform.SetParent(transform);
			target.GetComponent<Bot>().isMissionTarget = true;

			currentMission = new Mission();
			currentMission.target = target.GetComponent<ITargetable>();

			MissionNumber += 1;
			UiManager.Instance.ShowNewMissionButton(false);
			UiManager.Instance.ShowMissionPanel(true);

			missionCamera.SetActive(true);
			// The camera sits 4 units ahead of the target, 2 up and 2 to world right, facing it.
			missionCamera.transform.position = target.transform.position + target.transform.forward * 4 + Vector3.up * 2 + Vector3.right * 2;
			missionCamera.transform.LookAt(target.transform);
			GameManager.Instance.SetPause(true);
		}

		public void ButtonCancelMission()
		{
			// Undoes the increment made in GenerateMission.
			MissionNumber -= 1;
			Destroy((currentMission.target as MonoBehaviour).gameObject);
			currentMission = null;

			UiManager.Instance.ShowMissionPanel(false);
			missionCamera.SetActive(false);
			
			StopAllCoroutines();
			StartCoroutine(WaitingCoroutune());
			
			GameManager.Instance.SetPause(false);
		}

		public void ButtonAcceptMission()
		{
			UiManager.Instance.ShowMissionPanel(false);
			missionCamera.SetActive(false);

			UiManager.Instance.ShowArrow(true, (currentMission.target as MonoBehaviour).transform);
			GameManager.Instance.SetPause(false);
			
			GameManager.Instance.OnMissionStart();
			
			StopAllCoroutines();
		}

		public void OnMissionTargetKill()
		{
			UiManager.Instance.ShowArrow(false, null);
			StartCoroutine(RewardCoroutine());
		}

		private IEnumerator RewardCoroutine()
		{
			yield return new WaitForSeconds(2f);
			UiManager.Instance.ShowWinPanel(true);
			GameManager.Instance.SetPause(true);
			
			// Reward is added straight to the stored money, with no clamp or coin sound;
			// OnMissionDone then adds double the reward through AddMoney.
			GameManager.Money += Reward;
			UiManager.Instance.UpdateInfoPanel();
			UiManager.Instance.MoneyChangeAnim();
			AudioManager.PlaySound("Win");
			GBNHZshow.Instance.Show("win");
			
			currentMission = null;
			// Restarted while paused, so its first roll waits until play resumes.
			StartCoroutine(WaitingCoroutune());
			
			GameManager.Instance.OnMissionDone();
		}

		public void ButtonShowMap()
		{
			if (currentMission != null)
			{
				missionCamera.SetActive(true);
				var target = (currentMission.target as MonoBehaviour).transform;
				missionCamera.transform.position = target.position + target.forward * 4 + Vector3.up * 2 + Vector3.right * 2;
				missionCamera.transform.LookAt(target);
			}
			GameManager.Instance.SetPause(true);
		}
		
		public void ButtonCloseMap()
		{
			GameManager.Instance.SetPause(false);
		}

		private void OnDestroy()
		{
			if (currentMission != null)
			{
				// A generated mission that was never finished is taken back, never below zero, so
				// it is offered again next time.
				MissionNumber = Mathf.Max(0, MissionNumber - 1);
			}
		}
	}
}
