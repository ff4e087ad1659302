/*
 * Stores the player's money in PlayerPrefs and pays out when a mission is done, along with a
 * chance of extra enemy spawns that grows with the mission number. Money is static, so it reads
 * and writes the stored value without any instance. AddMoney also refreshes the shop labels and
 * UiManager, and SetPause sets Time.timeScale for MissionManager's pauses.
 */
using System;
using Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Weapons;

namespace Managers
{
	public class GameManager : MonoBehaviour
	{
		private static GameManager instance;
		
		public static GameManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<GameManager>();
				}
				return instance;
			}
		}
		
		public static int Money
		{
			get { return PlayerPrefs.GetInt("Money", 0); }
			set
			{
				PlayerPrefs.SetInt("Money", value);
			}
		}
		
		[SerializeField] private Text[] moneyShopTexts;
		
		private int missionNo = 1;

		private void Awake()
		{
			// Time scale survives scene loads, so this undoes a pause left over from an earlier
			// scene.
			Time.timeScale = 1f;
		}

		private void Start()
		{
			RefreshMoneyTexts();
		}

		public void OnMissionStart()
		{

		}

		public void OnMissionDone()
		{
			// MissionNumber already counts the finished mission. At mission 4 with no truck the
			// chance is 0.5 + 0.2 = 0.7; with one truck it is 0.14 to add two more.
			if (EnemyManager.Instance.TrucksCount < 1 && UnityEngine.Random.Range(0f, 1f) < 0.5f + 0.05f * MissionManager.Instance.MissionNumber)
			{
				EnemyManager.Instance.SpawnMilitaryTruck();
			}
			else if (EnemyManager.Instance.TrucksCount == 1 && UnityEngine.Random.Range(0f, 1f) < 0.1f + 0.01f * MissionManager.Instance.MissionNumber)
			{
				EnemyManager.Instance.SpawnMilitaryTruck();
				EnemyManager.Instance.SpawnMilitaryTruck();
			}
			if (EnemyManager.Instance.HelicoptersCount < 1 && UnityEngine.Random.Range(0f, 1f) < 0.25f + 0.01f * MissionManager.Instance.MissionNumber)
			{
				EnemyManager.Instance.SpawnHelicopter();
			}
			else if (EnemyManager.Instance.HelicoptersCount == 1 && UnityEngine.Random.Range(0f, 1f) < 0.05f  + 0.005f * MissionManager.Instance.MissionNumber)
			{
				EnemyManager.Instance.SpawnHelicopter();
			}
			// Twice the mission Reward, e.g. (100 + 200) * 2 = 600 at mission 4.
			AddMoney((100 + 50 * MissionManager.Instance.MissionNumber) * 2);
		}

		public void OnObjectKill()
		{
		}

		public void OnHelicopterKill()
		{

		}

		public void OnTruckKill()
		{

		}

		public void OnSoldierKill()
		{

		}

		public void AddMoney(int amount)
		{
			// Clamped at zero: 30 stored plus -50 leaves 0.
			Money = Mathf.Max(0, Money + amount);
			if (UiManager.Instance != null)
			{
				UiManager.Instance.MoneyChangeAnim();
				UiManager.Instance.UpdateInfoPanel();
			}
			RefreshMoneyTexts();

			if (amount > 0)
			{
				AudioManager.PlaySound("Coin");
			}
		}
		
		private void RefreshMoneyTexts()
		{
			for (int i = 0; i < moneyShopTexts.Length; i++)
			{
				if (moneyShopTexts[i] != null)
				{
					moneyShopTexts[i].text = Money.ToString();
				}
			}
		}

		public bool CheckMoney(int amount)
		{
			return Money >= amount;
		}

		public void SpentMoney(int amount)
		{
			Money -= amount;
			RefreshMoneyTexts();
		}

		public void SetPause(bool pause)
		{
			Time.timeScale = pause ? 0 : 1;
		}
	}
}
