/*
 * Builds the Menu scene: a camera, the Location prefab with its city model, a canvas with main,
 * shop and rate panels, and the managers whose fields point at them. ShopManager is the hub. The
 * shop panel's buttons call it, and it gets one upgrade bar per UpgradeNames entry and Items robot
 * entries. The item camera gets one viewing position per item. Items is public, and the Game scene
 * sizes its skin materials from it.
 */
using System.Linq;
using Managers;
using MivoNor;
using UnityEngine;
using UnityEngine.EventSystems;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// The Menu scene: the shop with its items and upgrade bars, money, rating, loading and the
    /// location that is kept for the game.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// The array order sets each bar's index, which the bar's button passes to UpgradeLevelUp.
        /// There are eight entries.
        /// </summary>
        public static readonly string[] UpgradeNames = { "Health", "Shield", "Energy", "Gun", "Kick", "Punch", "Jump", "Speed" };

        /// <summary>
        /// Counts the shop items, the item camera positions and the Game scene's skin materials.
        /// </summary>
        public const int Items = 6;

        public static void Build()
        {
            var camera = Obj("Main Camera", (Transform)null, new Vector3(0, 1, -10), "MainCamera");
            Add<Camera>(camera);
            Add<EventSystem>(Obj("EventSystem"));

            var location = Prefab("Location", "Location");
            Add<MeshRenderer>(Obj("CityModel", location), "sharedMaterial", Material("City"));

            var managers = Obj("Managers");
            var canvas = Obj("MenuCanvas").transform;
            Add<Canvas>(canvas.gameObject);
            // The same panel goes to both MenuManager and LoadingManager.
            var loadingPanel = Obj("LoadingPanel", canvas);
            Text("LoadingText", loadingPanel.transform, "Loading...");

            Add<MenuManager>(managers, "loadingPanel", loadingPanel, "locationPrefab", location);
            var loading = Add<LoadingManager>(managers, "loadingPanel", loadingPanel);
            Add<CheatGUI>(Obj("CheatGUI", managers));
            Add<GameCenterInit>(Obj("GameCenter", managers));

            var mainPanel = Obj("MainPanel", canvas);
            var moneyText = Text("MoneyText", mainPanel.transform, "0");
            // Play loads the Game scene by name through LoadingManager.
            var play = Button("PlayButton", mainPanel.transform, loading, "LoadSceneAsync", "Game");
            Add<ClickSound>(play.gameObject);

            var itemCamera = Obj("ItemCamera", (Transform)null, new Vector3(0, 1, -4));
            Add<Camera>(itemCamera);
            // Item i is viewed at x = 5i, so at 0, 5, … 25 for six items, with an offset of 1 up
            // and 4 back.
            var itemCameraController = Add<ItemCameraController>(itemCamera,
                "itemsPositions", Enumerable.Range(0, Items).Select(i => new Vector3(i * 5f, 0, 0)).ToArray(),
                "offset", new Vector3(0, 1, -4));

            var shopPanel = Obj("ShopPanel", canvas, active: false);
            var shopMoney = Text("ShopMoneyText", shopPanel.transform, "0");
            var shop = Add<ShopManager>(Obj("Shop", managers));
            // Opens the shop by calling SetActive on its panel directly, not through a manager.
            var openShop = Button("ShopButton", mainPanel.transform, shopPanel, "SetActive", true);
            var itemName = Text("ItemName", shopPanel.transform);
            var itemPrice = Text("ItemPrice", shopPanel.transform);
            var buy = Button("BuyButton", shopPanel.transform, shop, "BuyItem");
            Add<ClickSound>(buy.gameObject);
            Add<ClickSound>(Button("NextButton", shopPanel.transform, shop, "NextItem").gameObject);
            Add<ClickSound>(Button("PreviousButton", shopPanel.transform, shop, "PreviousItem").gameObject);

            var skinsPanel = Obj("SkinsPanel", shopPanel);
            var upgradesPanel = Obj("UpgradesPanel", shopPanel);
            var bars = new ShopManager.UpgradeBars[UpgradeNames.Length];
            for (int i = 0; i < bars.Length; i++)
            {
                var slotObject = Obj("Upgrade" + UpgradeNames[i], upgradesPanel);
                // The index i passed to UpgradeLevelUp matches the bar's slot in bars.
                var button = Button("UpgradeButton", slotObject.transform, shop, "UpgradeLevelUp", i);
                var slot = Add<UpgradeSlot>(slotObject,
                    "upgradeName", Text("Name", slotObject.transform),
                    "upgradeButton", button.gameObject,
                    "costText", Text("Cost", slotObject.transform),
                    "moneySymbol", Image("MoneySymbol", slotObject.transform).gameObject,
                    "backSegments", Enumerable.Range(0, 10).Select(s => Image("Back" + s, slotObject.transform).gameObject).ToArray(),
                    "frontSegments", Enumerable.Range(0, 10).Select(s => Image("Front" + s, slotObject.transform).gameObject).ToArray());
                bars[i] = new ShopManager.UpgradeBars
                {
                    name = UpgradeNames[i],
                    slot = slot,
                    upgradePrices = Enumerable.Range(0, 11).Select(l => 100 + 50 * l).ToArray()
                };
            }
            // Prices run from 0 for Robot 1 to 5000 for Robot 6, and maxUpgrade grows from 4 to 9.
            var items = Enumerable.Range(0, Items).Select(i => new ShopManager.Item
            {
                name = "Robot " + (i + 1),
                price = i * 1000,
                minUpgrade = 0,
                maxUpgrade = 4 + i
            }).ToArray();
            Set(shop, "upgradeBars", bars, "items", items, "itemCameraController", itemCameraController,
                "itemName", itemName, "itemPrice", itemPrice, "buyButton", buy.gameObject, "maximumUpgradeLvl", 10, "maxItems", Items);

            var tabs = Obj("ShopTabs", shopPanel);
            var activeTab = Sprite("TabActive");
            var inactiveTab = Sprite("TabInactive");
            var switcher = Add<ShopTopPanelSwitcher>(tabs, "shop", shop);
            var skinsTab = Button("SkinsTab", tabs.transform, switcher, "SelectPanel", 0);
            var upgradesTab = Button("UpgradesTab", tabs.transform, switcher, "SelectPanel", 1);
            // The images and panels share index order, 0 for skins and 1 for upgrades, matching
            // the values passed to SelectPanel.
            switcher.buttonsImages = new[] { skinsTab.GetComponent<UnityEngine.UI.Image>(), upgradesTab.GetComponent<UnityEngine.UI.Image>() };
            switcher.panels = new[] { skinsPanel, upgradesPanel };
            switcher.activatedImage = activeTab;
            switcher.notActivatedImage = inactiveTab;

            // GameManager gets both money texts, the main one and the shop one.
            Add<GameManager>(managers, "moneyShopTexts", new[] { moneyText, shopMoney });

            var ratePanel = Obj("RatePanel", canvas, active: false);
            var rate = Add<RateAs>(ratePanel);
            rate.starsOn = Enumerable.Range(1, 5).Select(i => Image("StarOn" + i, ratePanel.transform, Sprite("StarOn"), false).gameObject).ToArray();
            rate.starsOff = Enumerable.Range(1, 5).Select(i => Image("StarOff" + i, ratePanel.transform, Sprite("StarOff")).gameObject).ToArray();
            // Only the off stars get buttons. Index i - 1 picks the star, and i passes its rating,
            // 1 to 5.
            for (int i = 1; i <= 5; i++)
            {
                Wire(rate.starsOff[i - 1].AddComponent<UnityEngine.UI.Button>(), rate, "RateAsButton", i);
            }

            Button("RateButton", mainPanel.transform, ratePanel, "SetActive", true);
            var privacy = Button("PrivacyButton", canvas, null, null);
            // Back gets two listeners: one hides the shop panel and the next hides the rate panel.
            var back = Button("BackButton", canvas, shopPanel, "SetActive", false);
            Wire(back, ratePanel, "SetActive", false);
            var showHide = Add<ShowHide>(Obj("ShowHide", canvas));
            showHide.menu = new[] { shopPanel, ratePanel };
            showHide.btns = new[] { back.gameObject };
            showHide.privacyButton = privacy.gameObject;

            var resizer = Add<Resizer>(Obj("Resizer", canvas));
            resizer.btn = new[] { play.gameObject, openShop.gameObject };
            play.transform.position = new Vector3(300, 100, 0);
            openShop.transform.position = new Vector3(600, 100, 0);
            resizer.w = 4;
            resizer.h = 3;
        }
    }
}
