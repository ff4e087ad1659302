/*
 * Drives the Menu scene's main panel, shop and rate panel through clicks and handler presses, then
 * checks the texts, saved preferences, money and audio they leave behind, plus what the Game scene
 * takes from the shop. OpenShop loads the menu, adds money and opens the shop, so buying and
 * upgrading start from a known balance on fresh saved data. Click routes paths under MenuCanvas
 * and steps a frame, while Ui only reads paths under the found canvas. Private fields are read and
 * set by name through SceneBuilder.
 */
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The menu, money, the shop's items and upgrades, rating and the menu's buttons.</summary>
    public class ShopTests : SceneTest
    {
        /// <summary>
        /// Ends in a slash so that child names such as "Cost" or "Front0" can be appended.
        /// </summary>
        private const string HealthSlot = "ShopPanel/UpgradesPanel/UpgradeHealth/";

        private static GameObject Ui(string path)
        {
            return Find<Canvas>().transform.Find(path).gameObject;
        }

        private static string TextOf(string path)
        {
            return Ui(path).GetComponent<Text>().text;
        }

        private static void Click(string path)
        {
            Program.Click("MenuCanvas/" + path);
            // One frame lets the click's effects show before the test asserts.
            Engine.Step(Program.FrameTime);
        }

        private static void OpenShop(int money)
        {
            Load("Menu");
            // Money is added before the shop opens, so the shop opens showing that balance.
            GameManager.Instance.AddMoney(money);
            Click("MainPanel/ShopButton");
        }

        private static int Locations()
        {
            // Counts objects tagged "Location" across everything loaded, so a location built twice
            // would read 2.
            return Object.FindObjectsOfType<GameObject>().Count(g => g.tag == "Location");
        }

        [Fact]
        public void MenuPlaysItsMusicAndMakesTheLocationOnceForGameAndBack()
        {
            Load("Menu");
            Assert.Contains("Menu", AudioSource.Played);
            // The location exists once in the menu and stays at one after going to Game and back.
            // Each Run(0.2) gives an asynchronous load time to finish.
            Assert.Equal(1, Locations());

            PlayerPrefs.SetInt("Tutor", 1);
            Press("LoadingManager.LoadSceneAsync", "Game");
            Run(0.2f);
            Assert.Equal(1, Locations());
            Press("LoadingManager.LoadSceneAsync", "Menu");
            Run(0.2f);

            Assert.NotNull(Find<MenuManager>());
            Assert.Equal(1, Locations());
        }

        [Fact]
        public void LoadingShowsThePanelAndTheSceneChangesAtTheEndOfTheFrame()
        {
            LoadGame();
            // Pausing first shows that loading still goes through while the pause panel has
            // stopped time.
            Press("UiManager.ShowPausePanel", "True");
            var panel = (GameObject)SceneBuilder.Get(Find<LoadingManager>(), "loadingPanel");

            // Program.Press runs without a frame step. The loading panel is up at once, but the
            // old scene and its player remain until the next frame, when Menu replaces Game.
            Program.Press("LoadingManager.LoadSceneAsync", "Menu");
            Assert.True(panel.activeInHierarchy);
            Assert.NotNull(Find<PlayerController>());
            Engine.Step(Program.FrameTime);

            Assert.Equal("Menu", Engine.ActiveScene);
            Assert.Null(Find<PlayerController>());
            Assert.NotNull(Find<ShopManager>());
        }

        [Fact]
        public void MoneyTextsFollowTheBalanceAGainRingsTheCoinAndSpendingNeedsEnough()
        {
            Load("Menu");
            GameManager.Instance.AddMoney(300);
            // Only the gain rings the coin, so two changes give one "Coin". CheckMoney passes for
            // a cost equal to the balance and fails for one above it.
            GameManager.Instance.AddMoney(-100);

            Assert.Equal("200", TextOf("MainPanel/MoneyText"));
            Assert.Equal("200", TextOf("ShopPanel/ShopMoneyText"));
            Assert.Equal(1, AudioSource.Played.Count(c => c == "Coin"));
            Assert.True(GameManager.Instance.CheckMoney(200));
            Assert.False(GameManager.Instance.CheckMoney(201));

            // Spending updates the text and saves the new balance under "Money".
            GameManager.Instance.SpentMoney(150);
            Assert.Equal("50", TextOf("MainPanel/MoneyText"));
            Assert.Equal(50, PlayerPrefs.GetInt("Money"));
        }

        [Fact]
        public void BrowsingWrapsShowsTheItemAndSelectsOnlyBoughtItems()
        {
            // Marks the sixth item (index 5) as bought before the menu loads.
            PlayerPrefs.SetInt("ItemBuyed5", 1);
            OpenShop(0);
            var camera = Find<ItemCameraController>().transform;

            // Previous from the first item wraps to the last. Because it is bought, it is selected
            // and saved as index 5 and the buy button hides. The item camera sits at x 25 for this
            // item and at 0 for the first.
            Press("ShopManager.PreviousItem");
            Assert.Equal("Robot 6", TextOf("ShopPanel/ItemName"));
            Assert.Equal("5000", TextOf("ShopPanel/ItemPrice"));
            Assert.Equal(25f, camera.localPosition.x, 3);
            Assert.False(Ui("ShopPanel/BuyButton").activeSelf);
            Assert.Equal(5, PlayerPrefs.GetInt("selectedItem"));

            Press("ShopManager.NextItem");
            Assert.Equal("Robot 1", TextOf("ShopPanel/ItemName"));
            Assert.Equal(0f, camera.localPosition.x, 3);
            Assert.Equal(0, PlayerPrefs.GetInt("selectedItem"));

            // Moving to an unbought item shows its price and the buy button, but the saved
            // selection stays on the last bought item, 0.
            Press("ShopManager.NextItem");
            Assert.Equal("1000", TextOf("ShopPanel/ItemPrice"));
            Assert.True(Ui("ShopPanel/BuyButton").activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt("selectedItem"));
        }

        [Fact]
        public void BuyingSpendsThePriceSavesAndSelectsTheItemOnlyWithEnoughMoney()
        {
            OpenShop(1500);
            Press("ShopManager.NextItem");
            // 1500 covers the 1000 price. 500 is left, ItemBuyed1 and the selection are saved, and
            // the buy button hides.
            Press("ShopManager.BuyItem");

            Assert.Equal("500", TextOf("ShopPanel/ShopMoneyText"));
            Assert.Equal(1, PlayerPrefs.GetInt("ItemBuyed1"));
            Assert.Equal(1, PlayerPrefs.GetInt("selectedItem"));
            Assert.False(Ui("ShopPanel/BuyButton").activeSelf);

            Press("ShopManager.NextItem");
            // The next item costs more than the 500 left, so buying changes nothing. Money, the
            // saved flag and the selection stay as they were, and the buy button still shows.
            Press("ShopManager.BuyItem");
            Assert.Equal(500, GameManager.Money);
            Assert.Equal(0, PlayerPrefs.GetInt("ItemBuyed2"));
            Assert.Equal(1, PlayerPrefs.GetInt("selectedItem"));
            Assert.True(Ui("ShopPanel/BuyButton").activeSelf);
        }

        [Fact]
        public void UpgradingChargesTheLevelsPriceUpToTheItemsMaximum()
        {
            OpenShop(1000);
            Press("ShopTopPanelSwitcher.SelectPanel", "1");
            // The first health level costs 100 (1000 to 900), and the price of the next level then
            // reads 150.
            Press("ShopManager.UpgradeLevelUp", "0");

            Assert.Equal(900, GameManager.Money);
            Assert.Equal(1, PlayerPrefs.GetInt("Item0Upgrade0"));
            Assert.Equal("150", TextOf(HealthSlot + "Cost"));
            Assert.True(Ui(HealthSlot + "Front0").activeSelf);
            Assert.False(Ui(HealthSlot + "Front1").activeSelf);

            // Four more presses spend 600, which fits 150 + 200 + 250 for levels 2 to 4. The
            // fourth press is refused at this item's maximum of 4, which also lights Front3 and
            // hides the upgrade button.
            for (int i = 0; i < 4; i++)
            {
                Press("ShopManager.UpgradeLevelUp", "0");
            }
            Assert.Equal(300, GameManager.Money);
            Assert.Equal(4, PlayerPrefs.GetInt("Item0Upgrade0"));
            Assert.True(Ui(HealthSlot + "Front3").activeSelf);
            Assert.False(Ui(HealthSlot + "UpgradeButton").activeSelf);
        }

        [Fact]
        public void UpgradingStopsAtTheShopsCapAndWithoutMoney()
        {
            OpenShop(250);
            // Lowers the shop-wide cap to 1 through the private field before any upgrade.
            SceneBuilder.Set(Find<ShopManager>(), "maximumUpgradeLvl", 1);
            Press("ShopTopPanelSwitcher.SelectPanel", "1");

            // One shield level reaches the cap and hides that button. The second press charges
            // nothing, leaving 150.
            Press("ShopManager.UpgradeLevelUp", "1");
            Assert.False(Ui("ShopPanel/UpgradesPanel/UpgradeShield/UpgradeButton").activeSelf);
            Press("ShopManager.UpgradeLevelUp", "1");
            Assert.Equal(150, GameManager.Money);
            Assert.Equal(1, PlayerPrefs.GetInt("Item0Upgrade1"));

            // Bar 2 takes 100 more, leaving 50. Bar 3 costs more than that, so its level stays 0
            // and the gun upgrade's button still shows.
            Press("ShopManager.UpgradeLevelUp", "2");
            Press("ShopManager.UpgradeLevelUp", "3");
            Assert.Equal(50, GameManager.Money);
            Assert.Equal(0, PlayerPrefs.GetInt("Item0Upgrade3"));
            Assert.True(Ui("ShopPanel/UpgradesPanel/UpgradeGun/UpgradeButton").activeSelf);
        }

        [Fact]
        public void ShopTabShowsOnlyItsPanelWithTheActiveSprite()
        {
            OpenShop(0);
            // The skins tab is open by default. Selecting tab 1 swaps both the panels and the tab
            // sprites.
            Assert.True(Ui("ShopPanel/SkinsPanel").activeSelf);
            Press("ShopTopPanelSwitcher.SelectPanel", "1");

            Assert.False(Ui("ShopPanel/SkinsPanel").activeSelf);
            Assert.True(Ui("ShopPanel/UpgradesPanel").activeSelf);
            Assert.Equal("TabActive", Ui("ShopPanel/ShopTabs/UpgradesTab").GetComponent<Image>().sprite.name);
            Assert.Equal("TabInactive", Ui("ShopPanel/ShopTabs/SkinsTab").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void PlayerTakesTheSelectedItemsSkinAndUpgradeLevelsOnEveryVisit()
        {
            OpenShop(5000);
            Press("ShopManager.NextItem");
            Press("ShopManager.NextItem");
            // Buys the third item (index 2), which then stays selected.
            Press("ShopManager.BuyItem");
            Press("ShopTopPanelSwitcher.SelectPanel", "1");
            // Target levels for each of the eight upgrade bars, bought in bar order before going
            // to Game.
            int[] levels = { 1, 2, 3, 1, 2, 3, 1, 2 };
            for (int bar = 0; bar < levels.Length; bar++)
            {
                for (int i = 0; i < levels[bar]; i++)
                {
                    Press("ShopManager.UpgradeLevelUp", bar.ToString());
                }
            }
            PlayerPrefs.SetInt("Tutor", 1);
            Press("LoadingManager.LoadSceneAsync", "Game");
            Run(0.1f);

            var player = Find<PlayerController>();
            var car = (GameObject)SceneBuilder.Get(player, "car");
            // The player's model and the car body both take the selected item's material. Each
            // stat and the car's top speed reflect the bought levels.
            Assert.Equal("Skin3", player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
            Assert.Equal("Skin3", car.transform.Find("Body").GetComponent<MeshRenderer>().sharedMaterial.name);
            var stats = new[] { player.HealthMax, player.ShieldMax, player.EnergyMax, (int)SceneBuilder.Get(player, "shootDamage"),
                player.kickDamage, (int)SceneBuilder.Get(player, "punchDamage"), (int)SceneBuilder.Get(player, "jumpDamage") };
            Assert.Equal(new[] { 120, 70, 160, 7, 35, 40, 15 }, stats);
            Assert.Equal(40 + 6f * 4, car.GetComponent<RCCCarControllerV2>().maxspeed, 3);

            // Going to Menu and back keeps selection 2 and the upgraded health, so both come from
            // saved data on each load.
            Press("LoadingManager.LoadSceneAsync", "Menu");
            Run(0.1f);
            Press("LoadingManager.LoadSceneAsync", "Game");
            Run(0.1f);
            Assert.Equal(2, PlayerPrefs.GetInt("selectedItem"));
            Assert.Equal(120, Find<PlayerController>().HealthMax);
        }

        [Fact]
        public void RatingLightsStarsMailsLowScoresSendsHighOnesToTheStoreAndResetsOnHide()
        {
            Load("Menu");
            Click("MainPanel/RateButton");
            // A rating of 3 opens a mail link carrying the score in its body and lights the stars
            // up to 3 only.
            Press("RateAs.RateAsButton", "3");

            Assert.Equal("mailto:contact01@mail.example?subject=Example Product&body=I rate this game at 3", Application.LastOpenedUrl);
            Assert.True(Ui("RatePanel/StarOn3").activeSelf);
            Assert.False(Ui("RatePanel/StarOff3").activeSelf);
            Assert.False(Ui("RatePanel/StarOn4").activeSelf);

            // A rating of 4 opens the store page instead.
            Press("RateAs.RateAsButton", "4");
            Assert.Equal("market://details?id=com.example.product", Application.LastOpenedUrl);
            Assert.True(Ui("RatePanel/StarOn4").activeSelf);

            // Hiding the panel resets the stars, so none are lit after reopening.
            Click("BackButton");
            Click("MainPanel/RateButton");
            Assert.False(Ui("RatePanel/StarOn1").activeSelf);
            Assert.True(Ui("RatePanel/StarOff4").activeSelf);
        }

        [Fact]
        public void MenuButtonsClickShowPrivacyWithAPanelAndFollowTheScreensAspect()
        {
            Load("Menu");
            var privacy = Ui("PrivacyButton");
            // The privacy button shows only while a panel such as the shop is open, together with
            // the back button, and hides again on back.
            Assert.False(privacy.activeSelf);
            Assert.Equal(400f, Ui("MainPanel/PlayButton").transform.position.x, 3);

            Click("MainPanel/ShopButton");
            Assert.True(privacy.activeSelf);
            Assert.True(Ui("BackButton").activeSelf);
            Click("ShopPanel/NextButton");
            // Panel buttons play the "Click" sound.
            Assert.Contains("Click", AudioSource.Played);
            Click("BackButton");
            Assert.False(privacy.activeSelf);

            // After a resize to 1024 by 768, pressing U and stepping a frame lays the buttons out
            // again: Play moves from 400 to 300 and Shop sits at 600.
            Screen.width = 1024;
            Screen.height = 768;
            Input.PressKey(KeyCode.U);
            Engine.Step(Program.FrameTime);
            Assert.Equal(300f, Ui("MainPanel/PlayButton").transform.position.x, 3);
            Assert.Equal(600f, Ui("MainPanel/ShopButton").transform.position.x, 3);
        }
    }
}
