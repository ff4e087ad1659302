/*
 * Runs the shop: browsing items, buying them and buying upgrade levels for the selected item, with
 * the state saved in PlayerPrefs. currentViewedItem is the item the gallery shows, and
 * currentSelectedItem is the item in use; moving onto an owned item selects it. Upgrade levels are
 * stored per selected item and re-read from PlayerPrefs on every RefreshGallery, so the saved
 * values, not upgradeBars, decide what is shown. RefreshGallery redraws the name, price, camera
 * view, buy button and every upgrade slot.
 */
using UnityEngine;
using UnityEngine.UI;
using Managers;

public class ShopManager : MonoBehaviour
{

    [SerializeField]
    public UpgradeBars[] upgradeBars;

    [System.Serializable]
    public struct UpgradeBars
    {
        public string name;
        public int curLvl;
        public int minLvl;
        public UpgradeSlot slot;
        public int[] upgradePrices;

        /// <summary>
        /// Price is the entry at curLvl, the one UpgradeLevelUp charges; 0 past the last entry.
        /// </summary>
        public int GetPrice()
        {
            if (curLvl < upgradePrices.Length)
            {
                return upgradePrices[curLvl];
            }
            else
            {
                return 0;
            }

        }
    }



    [System.Serializable]
    public struct Item
    {
        public Texture Texture;
        public string name;
        public int price;
        public bool isBought;
        public int minUpgrade;
        public int maxUpgrade;
    }
    [SerializeField]
    public Item[] items;

    [SerializeField]
    private int currentViewedItem = 0;
    [SerializeField]
    private int currentSelectedItem = 0;

    // move item camera to the item.

    [SerializeField]
    private ItemCameraController itemCameraController;

    [SerializeField]
    private Text itemName;
    [SerializeField]
    private Text itemPrice;
    [SerializeField]
    private GameObject buyButton;

    [SerializeField]
    private int maximumUpgradeLvl = 10;

    [SerializeField]
    private int maxItems = 6;

    void Start()
    {
        LoadPrefs();
        RefreshGallery();
        SelectItem();
    }
    private void LoadPrefs()
    {

        int upgradesLenght = upgradeBars.Length;
        for (int i = 0; i < items.Length; i++)
        {
            if (i != 0)
            { // first car is unlocked by default.
                items[i].isBought = PlayerPrefs.GetInt("ItemBuyed" + i, 0) > 0;
            }
            else
            {
                // Item 0 counts as owned when no key has been saved yet.
                items[0].isBought = PlayerPrefs.GetInt("ItemBuyed" + 0, 1) > 0;
            }


            for (int j = 0; j < upgradesLenght; j++)
            {
                upgradeBars[j].curLvl = PlayerPrefs.GetInt("Item" + currentSelectedItem + "Upgrade" + j, items[currentSelectedItem].minUpgrade);
            }
        }

        for (int i = 0; i < upgradesLenght; i++)
        {
            upgradeBars[i].curLvl = PlayerPrefs.GetInt("Item" + currentSelectedItem + "Upgrade" + i, items[currentSelectedItem].minUpgrade);
        }

        // The saved selection is read after the upgrade levels, and the RefreshGallery call below
        // reloads the levels for that saved item.
        currentSelectedItem = PlayerPrefs.GetInt("selectedItem", 0);
        currentViewedItem = currentSelectedItem;

        RefreshGallery();
    }
    public void UpgradeLevelUp(int id)
    {
        // check if we can upgrade
        int upgradelvl = upgradeBars[id].curLvl;

        // An upgrade needs the current level to be below both the global cap and the item's own
        // maxUpgrade. The price is the entry at the current level, so a bar at level 2 costs
        // upgradePrices[2].
        if (upgradelvl < maximumUpgradeLvl && upgradelvl < items[currentSelectedItem].maxUpgrade)
        {
            //get sum
            int sum = upgradeBars[id].upgradePrices[upgradelvl];
            if (GameManager.Instance.CheckMoney(sum))
            {
                GameManager.Instance.SpentMoney(sum);
                upgradeBars[id].curLvl++;
                // The key has the form Item{selected}Upgrade{bar}, for example Item1Upgrade0.
                // RefreshGallery reads the same key back.
                PlayerPrefs.SetInt("Item" + currentSelectedItem + "Upgrade" + id, upgradeBars[id].curLvl);
                RefreshGallery();
                LANRIDORFlurry.Instance.pSetEventStr("Upgrade" + upgradeBars[id].name);
                GBNHZshow.Instance.Show("upgrade");
            }
        }
    }

    public void BuyItem()
    {
        // A purchase also selects the bought item, because SelectItem copies the viewed index.
        if (GameManager.Instance.CheckMoney(items[currentViewedItem].price))
        {
            GameManager.Instance.SpentMoney(items[currentViewedItem].price);
            PlayerPrefs.SetInt("ItemBuyed" + currentViewedItem, 1);
            items[currentViewedItem].isBought = true;
            SelectItem();
            RefreshGallery();
            LANRIDORFlurry.Instance.pSetEventStr("Buy Item" + items[currentViewedItem].name);
            GBNHZshow.Instance.Show("buyitem");
        }
    }
    public void SelectItem()
    {
        currentSelectedItem = currentViewedItem;
        PlayerPrefs.SetInt("selectedItem", currentSelectedItem);
        RefreshGallery();
    }
    public void NextItem()
    {
        currentViewedItem++;
        // Wraps around using maxItems, not items.Length, so items needs at least maxItems entries.
        if (currentViewedItem > maxItems - 1) currentViewedItem = 0;
        // Viewing an owned item selects it at once. Unowned items are only previewed.
        if (items[currentViewedItem].isBought) SelectItem();
        RefreshGallery();

    }
    public void PreviousItem()
    {
        currentViewedItem--;
        if (currentViewedItem < 0) currentViewedItem = maxItems - 1;
        if (items[currentViewedItem].isBought) SelectItem();
        RefreshGallery();
    }
    public void RefreshGallery()
    {
        itemName.text = items[currentViewedItem].name;
        itemPrice.text = items[currentViewedItem].price.ToString();
        itemCameraController.LookAtItem(currentViewedItem);
        ActivateCorrectButton();

        for (int i = 0; i < upgradeBars.Length; i++)
        {
            //get player pref upgrade levels
            upgradeBars[i].curLvl = PlayerPrefs.GetInt("Item" + currentSelectedItem + "Upgrade" + i, items[currentSelectedItem].minUpgrade);
            // refresh upgrade button
            upgradeBars[i].slot.SetSlot(upgradeBars[i].curLvl, upgradeBars[i].GetPrice(),items[currentSelectedItem].maxUpgrade, upgradeBars[i].name);

            // At the cap this hides the upgrade button, the cost text and the money symbol,
            // overriding what SetSlot just showed. The segments stay drawn.
            if (upgradeBars[i].curLvl >= maximumUpgradeLvl || upgradeBars[i].curLvl >= items[currentSelectedItem].maxUpgrade)
            {
                upgradeBars[i].slot.ShowHideUpgradeButtons(false);
            }
            else
            {
                upgradeBars[i].slot.ShowHideUpgradeButtons(true);
            }

        }
    }

    private void ActivateCorrectButton()
    {
        // The buy button shows only while the viewed item is not owned.
        if (items[currentViewedItem].isBought)
        {
            buyButton.SetActive(false);
        }
        else
        {
            buyButton.SetActive(true);
        }


    }

}
