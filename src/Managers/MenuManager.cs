/*
 * Runs the menu: makes sure one persistent Location object exists and keeps the loading panel up
 * until GBNHZinit calls back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Managers
{
    public class MenuManager : MonoBehaviour
    {
        [SerializeField] private GameObject loadingPanel;
        [SerializeField] private GameObject locationPrefab;

        private void Start()
        {
            // The tag check stops a return to the menu from making a second copy, because the
            // first one survives scene loads.
            if (GameObject.FindGameObjectWithTag("Location") == null)
            {
                DontDestroyOnLoad(Instantiate(locationPrefab));
            }
        }

        private void OnEnable()
        {
            loadingPanel.SetActive(true);
            GBNHZinit.AddOnLoadListener(OnAdsLoaded);
            AudioManager.PlayMusic("Menu");
        }

        private void OnDisable()
        {
            GBNHZinit.RemoveOnLoadListener(OnAdsLoaded);
        }
        
        private void OnAdsLoaded(bool ok)
        {
            loadingPanel.SetActive(false);
        }
    }
}
