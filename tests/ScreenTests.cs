/*
 * Checks the Game scene's interface against the running player: panels that pause time and hide
 * the control canvases, the info panel's fills and floating numbers, the attack button's cooldown,
 * the tutorial, the new-mission glow, and the audio manager's music and sound pool. Each test
 * starts from the fresh saved data and engine that the base class sets up. It sets any preferences
 * before loading so the scene reads them at start, then drives input with Press and time with Run.
 * Ui and Shown resolve paths under the scene's canvas, and Log captures console output around an
 * action.
 */
using System;
using System.IO;
using System.Linq;
using Controllers;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ScreenTests : SceneTest
    {
        /// <summary>The Game scene with the tutorial done and the first mission behind, so no
        /// mission offer pauses the game on its own.</summary>
        private static void LoadCalmGame()
        {
            // Set before LoadGame so the scene reads it as it starts.
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
        }

        private static GameObject Ui(string path)
        {
            // Paths are relative to whichever Canvas FindObjectOfType returns. If a path is not
            // there, transform.Find returns null and the .gameObject access throws.
            return Find<Canvas>().transform.Find(path).gameObject;
        }

        private static bool Shown(string path)
        {
            // activeInHierarchy is false when any ancestor is inactive, so an element inside a
            // hidden panel counts as not shown.
            return Ui(path).activeInHierarchy;
        }

        private static string Log(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            // Console output is swapped only while the action runs. The restore sits in finally so
            // that a failing assertion inside the action still puts the old writer back for later
            // tests.
            Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return text.ToString();
        }

        [Fact]
        public void PanelsHideBothControlCanvasesAndCloseToThePlayersControls()
        {
            LoadCalmGame();
            // Handler arguments travel as strings, so the flag is "True" rather than a bool.
            Press("UiManager.ShowPausePanel", "True");
            Assert.True(Shown("PausePanel"));
            Assert.False(Shown("JoyCanvas") || Shown("DrivingCanvas"));
            var time = Time.time;
            // With the pause panel open, a full second of frames leaves Time.time unchanged, so
            // the panel stops time.
            Run(1);
            Assert.Equal(time, Time.time);
            Press("UiManager.ShowPausePanel", "False");
            Assert.False(Shown("PausePanel"));
            Assert.True(Shown("JoyCanvas"));
            Assert.Equal("Tap Resume PW", LANRIDORFlurry.Instance.Events.Last());
            Run(1);
            // After closing, a second of frames moves time on by close to the full second again.
            Assert.True(Time.time > time + 0.9f);

            // Switching to driving first means each panel below must close back to DrivingCanvas,
            // not JoyCanvas, so closing restores the controls of the current state.
            Press("PlayerController.Transformating");
            Run(2);
            Assert.Equal(PlayerController.State.Driving, Find<PlayerController>().CurrentState);
            var panels = new[] { ("ShopPanel", "ShowShopPanel"), ("WeaponPanel", "ShowWeaponPanel"), ("MapPanel", "ShowMapPanel"),
                ("WinPanel", "ShowWinPanel"), ("LosePanel", "ShowLosePanel"), ("MissionPanel", "ShowMissionPanel") };
            foreach (var (panel, handler) in panels)
            {
                Press("UiManager." + handler, "True");
                // The panel name is the assertion message, so a failure names the panel.
                Assert.True(Shown(panel), panel);
                Assert.False(Shown("JoyCanvas") || Shown("DrivingCanvas"), panel);
                Press("UiManager." + handler, "False");
                Assert.False(Shown(panel), panel);
                Assert.True(Shown("DrivingCanvas") && !Shown("JoyCanvas"), panel);
            }
        }

        [Fact]
        public void InfoPanelFollowsMoneyAndDamageWithFloatingNumbers()
        {
            LoadCalmGame();
            Run(1f);
            GameManager.Instance.AddMoney(150);
            // Fresh saved data starts the balance at 0, so the text reads exactly the amount
            // added. The attack spends energy, which the energy fill below shows.
            Press("PlayerController.ButtonAttack", "1");
            Assert.Equal("150", Ui("InfoPanel/MoneyText").GetComponent<Text>().text);
            Assert.Contains("Animate", Ui("InfoPanel/MoneyAnimation").GetComponent<Animator>().Triggered);
            Assert.True(Ui("InfoPanel/EnergyFill").GetComponent<Image>().fillAmount < 1f);

            // Two hits of 30 empty the shield and still bring health to 0.9 of its fill, so damage
            // beyond the shield carries on to health.
            Find<PlayerController>().Hit(30, Vector3.zero, false);
            Find<PlayerController>().Hit(30, Vector3.zero, false);
            Run(0.1f);
            Assert.Equal(0f, Ui("InfoPanel/ShieldFill").GetComponent<Image>().fillAmount);
            Assert.Equal(0.9f, Ui("InfoPanel/HealthFill").GetComponent<Image>().fillAmount, 3);
            var lose = Ui("InfoPanel/HpLoseSpawn").transform;
            // One floating number is spawned per hit, red and with a minus sign.
            Assert.Equal(2, lose.childCount);
            var text = lose.GetChild(0).GetComponentInChildren<Text>();
            Assert.Equal(("-30", Color.red), (text.text, text.color));
            var y = text.transform.position.y;
            Run(0.5f);
            // Half a second later the number has risen.
            Assert.True(text.transform.position.y > y);

            // Healing spawns under a separate parent, in green and with no sign.
            UiManager.Instance.HealthChangeAnim(25);
            Run(0.1f);
            var gain = Ui("InfoPanel/HpGainSpawn").transform.GetChild(0).GetComponentInChildren<Text>();
            Assert.Equal(("25", Color.green), (gain.text, gain.color));
            Run(0.6f);
            // The lose numbers are 1.3 s old here (0.1 + 0.5 + 0.1 + 0.6) and gone. The gain
            // number is gone by 1.2 s (0.1 + 0.6 + 0.5).
            Assert.Equal(0, lose.childCount);
            Run(0.5f);
            Assert.Equal(0, Ui("InfoPanel/HpGainSpawn").transform.childCount);
        }

        [Fact]
        public void AttackButtonCoolsDownAndANewCooldownCancelsIt()
        {
            LoadCalmGame();
            Run(1f);
            var punch = Ui("JoyCanvas/WalkingControls/PunchButton");
            var fill = punch.transform.Find("Cooldown").GetComponent<Image>();
            // One press blocks the button and fills its Cooldown image almost fully. At 1.5 s the
            // fill is about 0.5, so this cooldown lasts about 3 s, and by 3.1 s the button is
            // usable with an empty fill.
            Press("PlayerController.ButtonAttack", "1");
            Assert.False(punch.GetComponent<Button>().interactable);
            Assert.True(fill.fillAmount > 0.95f);
            Run(1.5f);
            Assert.Equal(0.5f, fill.fillAmount, 1);
            Run(1.6f);
            Assert.True(punch.GetComponent<Button>().interactable);
            Assert.Equal(0f, fill.fillAmount);

            Press("PlayerController.ButtonAttack", "1");
            // Setting Cooldown while a cooldown runs cancels it at once, leaving the button usable
            // and the fill at 0. The next press uses the new 10 s length, so 5 s leaves the fill
            // near 0.5.
            punch.GetComponent<ButtonCooldown>().Cooldown = 10f;
            Assert.True(punch.GetComponent<Button>().interactable);
            Run(0.5f);
            Assert.Equal(0f, fill.fillAmount);
            Press("PlayerController.ButtonAttack", "1");
            Run(5f);
            Assert.Equal(0.5f, fill.fillAmount, 1);
        }

        [Fact]
        public void TutorialStopsTimeOnTheFirstGameStepsThroughAndIsSkippedLater()
        {
            // No "Tutor" preference is set here, so the first Game load shows step 1 with
            // timeScale 0.
            Load("Game");
            Assert.True(Shown("TutorialStep1"));
            Assert.Equal(0f, Time.timeScale);
            Press("Tutorial.CompleteTutorial", "0");
            Assert.True(Shown("TutorialStep2") && !Shown("TutorialStep1"));
            // Completing the last step puts timeScale back to 1 and saves "Tutor", which still
            // reads 1 after the preferences are reloaded.
            Press("Tutorial.CompleteTutorial", "1");
            Press("Tutorial.CompleteTutorial", "2");
            Assert.False(Shown("TutorialStep2") || Shown("TutorialStep3"));
            Assert.Equal(1f, Time.timeScale);
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("Tutor"));

            // With the flag saved, the next load skips the tutorial and keeps time running.
            Load("Game");
            Assert.False(Shown("TutorialStep1"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void NewMissionButtonGlowBlinksWhileTheButtonShows()
        {
            LoadCalmGame();
            // Polls in 0.1 s steps, for up to 60 s of game time, until the button appears.
            for (int i = 0; i < 600 && !Shown("InfoPanel/NewMissionButton"); i++)
            {
                Run(0.1f);
            }
            var glow = Ui("InfoPanel/NewMissionButton/Glow");
            // The glow blinks in half-second phases: on at 0.25 s, off at 0.75 s and on again at
            // 1.25 s after the button shows.
            Run(0.25f);
            Assert.True(glow.activeSelf);
            Run(0.5f);
            Assert.False(glow.activeSelf);
            Run(0.5f);
            Assert.True(glow.activeSelf);

            // Accepting a mission hides the button, and the glow is left active afterwards.
            Press("MissionManager.GenerateMission");
            Press("MissionManager.ButtonAcceptMission");
            Assert.False(Shown("InfoPanel/NewMissionButton"));
            Run(0.75f);
            Assert.True(glow.activeSelf);
        }

        [Fact]
        public void MusicLoopsOnceAndShotSoundsPlayOnTheGunForTheirLength()
        {
            // The manager is made by hand before any scene exists. Assert.Single with a value
            // checks that exactly one "Coin" was played.
            new GameObject("AudioManager").AddComponent<AudioManager>();
            AudioManager.PlaySound("Coin");
            Assert.Single(AudioSource.Played, "Coin");
            Load("Menu");
            LoadCalmGame();
            // Menu and Game music each start once, in that order, across both loads.
            Assert.Equal(new[] { "Menu", "Game" }, AudioSource.Played.Where(c => c == "Menu" || c == "Game"));
            Run(1f);
            Assert.True(Find<AudioManager>().GetComponent<AudioSource>().isPlaying);
            // Asking for the track that is already playing does not start it again.
            AudioManager.PlayMusic("Game");
            Assert.Single(AudioSource.Played, "Game");

            var gun = Find<PlayerController>().transform.Find("Gun").gameObject;
            // The shot sound plays on an AudioSource added to the gun. That source is removed once
            // the clip has played and is gone by 0.65 s.
            Press("PlayerController.ButtonAttack", "2");
            Run(0.35f);
            Assert.Single(AudioSource.Played, "Shot");
            Assert.True(gun.GetComponent<AudioSource>().isPlaying);
            Run(0.3f);
            Assert.Null(gun.GetComponent<AudioSource>());
        }

        [Fact]
        public void SoundsShareEightSourcesLoopForAGivenDurationAndUnknownNamesLogAnError()
        {
            LoadCalmGame();
            // Nine plays at once record only eight, because the sounds share eight sources and the
            // ninth is dropped while all are busy. After 0.3 s a source is free again.
            for (int i = 0; i < 9; i++)
            {
                AudioManager.PlaySound("Coin");
            }
            Assert.Equal(8, AudioSource.Played.Count(c => c == "Coin"));
            Run(0.3f);
            AudioManager.PlaySound("Coin");
            Assert.Equal(9, AudioSource.Played.Count(c => c == "Coin"));

            var car = Find<PlayerController>().gameObject;
            // This form plays on the given object for the given seconds: still playing at 1.5 s
            // and destroyed by 2.1 s. The == check uses Unity's equality, under which a destroyed
            // object equals null.
            var fire = AudioManager.PlaySound("Fire", car, 2f);
            Run(1.5f);
            Assert.True(fire.isPlaying);
            Run(0.6f);
            Assert.True(fire == null);

            var played = AudioSource.Played.Count;
            var log = Log(() =>
            {
                AudioManager.PlayMusic("Nope");
                AudioManager.PlaySound("Nope");
                Assert.Null(AudioManager.PlaySound("Nope", car, 0f));
            });
            // Each of the three unknown-name calls writes one "Error:" line naming the sound and
            // plays nothing. The call with an object returns null.
            Assert.Equal(3, log.Split('\n').Count(l => l.StartsWith("Error:") && l.Contains("Nope")));
            Assert.Equal(played, AudioSource.Played.Count);
        }
    }
}
