/*
 * Debug actions that add money or wipe saved prefs and reload the menu; the object destroys itself
 * as soon as it wakes.
 */
using UnityEngine;
using Managers;

public class CheatGUI : MonoBehaviour {

    void Awake()
    {
        Destroy(gameObject);
    }

    public void AddMoney()
    {
        GameManager.Instance.AddMoney(10000);
    }

    public void ClearPrefs()
    {
        PlayerPrefs.DeleteAll();
        LoadingManager.Instance.LoadSceneAsync("Menu");
    }
}
