/*
 * Walks a mission through the Game scene: offer, accept, cancel, the winning kill, the map and
 * leaving. FirstOffer loads a game and runs until the mission panel shows, and each fact then
 * presses UI actions by name. The facts check panels, the target bot, the saved CurrentMission
 * number, the mission camera and Time.timeScale. The target is the Bot under the MissionManager.
 * The saved number goes up when a mission is generated and back down when it is cancelled or the
 * scene is left. Unlike the RunUntil in the enemy tests, this one fails the test when its time
 * runs out.
 */
using System;
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Missions in the Game scene: offers, a new mission and its target, accept, cancel, the kill
    /// that wins it, the map and leaving the scene.
    /// </summary>
    public class MissionTests : SceneTest
    {
        private static GameObject Ui(string path)
        {
            // Paths are relative to the Canvas, e.g. "InfoPanel/Arrow". Transform.Find returns
            // null for a missing path, and reading gameObject then throws.
            return Find<Canvas>().transform.Find(path).gameObject;
        }

        private static bool Shown(string path)
        {
            // activeInHierarchy is false when any parent is inactive, so a button inside a hidden
            // panel counts as hidden.
            return Ui(path).activeInHierarchy;
        }

        private static Bot Target()
        {
            // Null when no mission is set up, as after starting with mission 1 stored.
            return Find<MissionManager>().GetComponentInChildren<Bot>();
        }

        private static int SavedMission()
        {
            // The stored prefs are reread first, so the check sees what the game saved.
            PlayerPrefs.Reload();
            return PlayerPrefs.GetInt("CurrentMission");
        }

        /// <summary>Runs frames until the condition holds, failing after the given game time.</summary>
        private static void RunUntil(Func<bool> done, float seconds = 90f)
        {
            // Game time is counted in FrameTime steps of Engine.Step, up to 90 s by default.
            for (float t = 0; t < seconds && !done(); t += Program.FrameTime)
            {
                Engine.Step(Program.FrameTime);
            }
            Assert.True(done());
        }

        /// <summary>A new player's game until its first mission is offered.</summary>
        private static Bot FirstOffer()
        {
            LoadGame();
            RunUntil(() => Shown("MissionPanel"));
            return Target();
        }

        /// <summary>The mission camera is on and looks at the target.</summary>
        private static void AssertCameraOn(Bot target)
        {
            // Single throws unless exactly one camera is named MissionCamera.
            var camera = UnityEngine.Object.FindObjectsOfType<Camera>().Single(c => c.name == "MissionCamera").transform;
            var toTarget = (target.transform.position - camera.position).normalized;
            // 0.999 allows about 2.6 degrees between the camera's view and the target.
            Assert.True(Vector3.Dot(camera.forward, toTarget) > 0.999f);
        }

        [Fact]
        public void TheFirstOfferStartsAMissionAtOnceWithAPedestrianAtAMissionPointAndPauses()
        {
            var target = FirstOffer();

            // The first offer comes at once. Its target is a pedestrian with its map icon on,
            // standing 1 unit above a MissionPoint under the GameManager, mission 1 is saved and
            // the game is paused.
            Assert.IsType<HumanController>(target);
            Assert.True(target.isMissionTarget);
            Assert.True(target.transform.Find("MapIcon").gameObject.activeSelf);
            Assert.Contains(Find<GameManager>().GetComponentsInChildren<Transform>(),
                p => p.name.StartsWith("MissionPoint") && Vector3.Distance(p.position + Vector3.up, target.transform.position) < 0.01f);
            Assert.Equal("Mission: 1", Ui("MissionPanel/MissionTitle").GetComponent<Text>().text);
            Assert.Equal(1, SavedMission());
            AssertCameraOn(target);
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void LaterOffersShowTheNewMissionButtonWhichOffersTheNextMission()
        {
            // With mission 1 stored there is no automatic offer. The New Mission button appears
            // with the game running, and pressing GenerateMission saves 2 and pauses.
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
            RunUntil(() => Shown("InfoPanel/NewMissionButton"));
            Assert.False(Shown("MissionPanel"));
            Assert.Null(Target());
            Assert.Equal(1f, Time.timeScale);

            Press("MissionManager.GenerateMission");

            Assert.False(Shown("InfoPanel/NewMissionButton"));
            Assert.Equal("Mission: 2", Ui("MissionPanel/MissionTitle").GetComponent<Text>().text);
            Assert.Equal(2, SavedMission());
            Assert.True(Target().isMissionTarget);
            AssertCameraOn(Target());
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void ACarTargetMayStartOnARoadWaypointDrivingToANeighbour()
        {
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
            // The seed fixes the random choices in GenerateMission, and with seed 1 the target is
            // expected to be a car.
            UnityEngine.Random.InitState(1);
            Press("MissionManager.GenerateMission");

            var car = Assert.IsType<CarController>(Target());
            // start is the one waypoint the car stands 1 unit above, among all waypoints under the
            // first one's parent. next is the neighbour the car faces within about 8 degrees.
            var start = Find<Waypoint>().transform.parent.GetComponentsInChildren<Waypoint>()
                .Single(w => Vector3.Distance(w.transform.position + Vector3.up, car.transform.position) < 0.01f);
            var next = start.neighbours.Single(n => Vector3.Dot(car.transform.forward, (n.transform.position - car.transform.position).normalized) > 0.99f);

            Press("MissionManager.ButtonAcceptMission");
            Run(3);
            // After 3 s the car must be closer to that neighbour than GameScene.Block less 5 m.
            Assert.True(Vector3.Distance(car.transform.position, next.transform.position) < GameScene.Block - 5f);
        }

        [Fact]
        public void AcceptHidesThePanelPointsTheArrowAtTheTargetAndStopsOffers()
        {
            var target = FirstOffer();

            Press("MissionManager.ButtonAcceptMission");

            Assert.False(Shown("MissionPanel"));
            Assert.True(Shown("InfoPanel/Arrow"));
            Assert.Same(target.transform, Find<Arrow2D>().targetTransform);
            Assert.Equal(1f, Time.timeScale);
            // 20 s after accepting, neither the button nor the panel has come back.
            Run(20);
            Assert.False(Shown("InfoPanel/NewMissionButton"));
            Assert.False(Shown("MissionPanel"));
        }

        [Fact]
        public void CancelTakesTheNumberBackRemovesTheTargetAndOffersAgain()
        {
            var target = FirstOffer();

            // Cancelling takes the saved number from 1 back to 0 and destroys the target, so the
            // next offer is mission 1 again.
            Press("MissionManager.ButtonCancelMission");

            Assert.False(Shown("MissionPanel"));
            Assert.True(target == null);
            Assert.Equal(0, SavedMission());
            Assert.Equal(1f, Time.timeScale);
            RunUntil(() => Shown("MissionPanel"));
            Assert.Equal("Mission: 1", Ui("MissionPanel/MissionTitle").GetComponent<Text>().text);
        }

        [Fact]
        public void KillingTheTargetShowsTheWinPanelPaysTheRewardAndOffersAgain()
        {
            var target = FirstOffer();
            Press("MissionManager.ButtonAcceptMission");
            var player = Find<PlayerController>().transform;

            Press("PlayerController.ButtonAttack", "0");
            // For up to 1 s the player is put 1 m behind the target along his own facing each
            // frame, so the kick pressed above lands.
            for (float t = 0; t < 1f && !target.IsDead; t += Program.FrameTime)
            {
                player.position = new Vector3(target.transform.position.x, player.position.y, target.transform.position.z) - player.forward;
                Engine.Step(Program.FrameTime);
            }

            Assert.True(target.IsDead);
            Assert.False(Shown("InfoPanel/Arrow"));
            // The win panel appears between 1.5 and 2.1 s after the kill.
            Run(1.5f);
            Assert.False(Shown("WinPanel"));
            Run(0.6f);
            Assert.True(Shown("WinPanel"));
            // Mission 1 rewards 150, which fits the 100 + 50 per mission number seen in the enemy
            // tests.
            Assert.Equal("150", Ui("WinPanel/RewardText").GetComponent<Text>().text);
            Assert.Equal(0f, Time.timeScale);
            // The reward, and twice it from GameManager.OnMissionDone.
            Assert.Equal(150 + 300, GameManager.Money);
            Assert.Equal("450", Ui("InfoPanel/MoneyText").GetComponent<Text>().text);
            Assert.Contains("Win", AudioSource.Played);
            Assert.Contains("win", GBNHZshow.Instance.Requested);

            Press("GameManager.SetPause", "False");
            Assert.False(Shown("WinPanel"));
            RunUntil(() => Shown("InfoPanel/NewMissionButton"));
        }

        [Fact]
        public void ATargetKilledByAnythingButThePlayerDoesNotCount()
        {
            var target = FirstOffer();
            Press("MissionManager.ButtonAcceptMission");

            ((global::IHitable)target).Hit(1000, Vector3.zero, false);
            Run(3);

            Assert.False(target.IsDead);
            Assert.True(Shown("InfoPanel/Arrow"));
            Assert.False(Shown("WinPanel"));
            Assert.Equal(0, GameManager.Money);
        }

        [Fact]
        public void TheMapShowsTheMissionCameraAtTheTargetAndPausesUntilClosed()
        {
            var target = FirstOffer();
            Press("MissionManager.ButtonAcceptMission");
            Run(1);

            Press("UiManager.ShowMapPanel", "True");

            // The map pauses the game and points the mission camera at the target, and closing it
            // resumes.
            Assert.True(Shown("MapPanel"));
            AssertCameraOn(target);
            Assert.Equal(0f, Time.timeScale);

            Press("UiManager.ShowMapPanel", "False");

            Assert.False(Shown("MapPanel"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LeavingTheSceneDuringAMissionTakesTheNumberBackNeverBelowZero()
        {
            FirstOffer();
            // Leaving for the Menu by LoadSceneAsync while the first offer is open takes the saved
            // 1 back to 0.
            Press("GameManager.SetPause", "True");
            Press("LoadingManager.LoadSceneAsync", "Menu");
            Run(0.5f);
            Assert.Equal(0, SavedMission());

            FirstOffer();
            Press("MissionManager.ButtonAcceptMission");
            // With 0 stored after an accept, leaving keeps 0 instead of going to -1.
            PlayerPrefs.SetInt("CurrentMission", 0);
            Load("Menu");
            Assert.Equal(0, SavedMission());
        }
    }
}
