/*
 * On first play, shows a chain of tutorial steps with the game paused. CompleteTutorial(t) moves
 * from step t to step t+1. Finishing the last step resumes time and saves the Tutor flag, so the
 * steps never show again.
 */
using UnityEngine;
public class Tutorial : MonoBehaviour {

    [SerializeField]
    GameObject[] tutorials;
    void Start () {
	    if(PlayerPrefs.GetInt("Tutor",0) != 1)
        {
            tutorials[0].SetActive(true);
            Time.timeScale = 0;
        }
	}

    public void CompleteTutorial(int t)
    {
        if(t != tutorials.Length-1)
        {
            tutorials[t].SetActive(false);
            tutorials[t + 1].SetActive(true);
        }
        else
        {
            tutorials[t].SetActive(false);
            Time.timeScale = 1;
            PlayerPrefs.SetInt("Tutor",1);
        }
    }
}
