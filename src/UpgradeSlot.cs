/*
 * Draws one upgrade row: its name, its cost and two rows of segments. Back segments mark how many
 * levels the item allows, and front segments mark how many have been bought.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeSlot : MonoBehaviour {

    public Text upgradeName;
    public GameObject upgradeButton;

    public Text costText;
    public GameObject moneySymbol;

    public GameObject[] backSegments;
    public GameObject[] frontSegments;

    public void SetSlot(int lvl, int newCost, int maxLevel, string newUpgradeName)
    {
        upgradeName.text = newUpgradeName;
        costText.text = newCost.ToString();
        // The cost text and money symbol appear only for a positive cost. A cost of 0, returned
        // past the last price, hides them.
        costText.gameObject.SetActive(newCost > 0);
        moneySymbol.gameObject.SetActive(newCost > 0);
        SetSegmentsActive(lvl);
        SetMaxLevel(maxLevel);
    }

    public void ShowHideUpgradeButtons(bool show)
    {
        moneySymbol.SetActive(show);
        costText.gameObject.SetActive(show);
        upgradeButton.SetActive(show);
    }

    private void SetMaxLevel(int maxLevel)
    {
        for(int i=0; i< backSegments.Length; i++)
        {
            // Index i < maxLevel shows the first maxLevel segments, so maxLevel 4 shows four.
            // Levels beyond the array length are not drawn.
            backSegments[i].SetActive(i < maxLevel);
        }
    }

	private void SetSegmentsActive(int counts)
    {
        for (int i=0; i< frontSegments.Length ; i++)
        {
            frontSegments[i].SetActive(i < counts);
        }
    }
}
