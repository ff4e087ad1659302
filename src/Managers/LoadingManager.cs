/*
 * Starts a single-mode async scene load, which replaces the current scene, and shows the loading
 * panel if one is assigned.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Managers
{
	public class LoadingManager : MonoBehaviour
	{
		private static LoadingManager instance;
		
		public static LoadingManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<LoadingManager>();
				}
				return instance;
			}
		}

		[SerializeField] private GameObject loadingPanel;
		
		/// <summary>
		/// Drops the cached reference so a later lookup searches again.
		/// </summary>
		private void OnDestroy()
		{
			instance = null;
		}

		public void LoadSceneAsync(string name)
		{
			SceneManager.LoadSceneAsync(name, LoadSceneMode.Single);
			if (loadingPanel != null)
			{
				loadingPanel.SetActive(true);
			}
		}
	}
}
