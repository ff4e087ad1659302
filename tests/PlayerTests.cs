/*
 * Covers the player robot in the Game scene: movement and drags, its three attacks and jump with
 * their energy costs, damage, death, pickups, deadly places and the following cameras. StartGame
 * returns a Prefabs holder, and Pedestrian places a still human relative to the player. Most
 * checks read the text screen dump from Program.Screen through Shows and Fill. Input comes from
 * CrossPlatformInputManager axes, buttons pressed by name and "touch" drag commands given to
 * Program.Execute.
 */
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests
{
    public class PlayerTests : SceneTest
    {
        private static PlayerController Player => PlayerController.instance;

        private static Animator Robot => Player.GetComponentInChildren<Animator>();

        /// <summary>The Game scene with the first mission already played, so no offer pauses it.</summary>
        private static Prefabs StartGame()
        {
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
            Run(0.5f);
            return new Prefabs();
        }

        /// <summary>A pedestrian standing still, x right and z ahead of the player.</summary>
        private static GameObject Pedestrian(Prefabs p, float x, float z)
        {
            // The player's position is flattened to height 0 before the offset, so Pedestrian(p,
            // 0, 5) stands 5 m further along z than the player.
            var go = Object.Instantiate(p.Human, Vector3.Scale(Player.transform.position, new Vector3(1, 0, 1)) + new Vector3(x, 0, z), Quaternion.identity);
            // One frame lets the new human start. Its NavMeshAgent is then turned off so it stays
            // where it was placed.
            Engine.Step(Program.FrameTime);
            go.GetComponent<NavMeshAgent>().enabled = false;
            return go;
        }

        /// <summary>
        /// Trailing spaces are trimmed from each screen line, and the expected text must match a
        /// whole line.
        /// </summary>
        private static void Shows(string line) => Assert.Contains(line, Program.Screen().Split('\n').Select(l => l.TrimEnd()));

        /// <summary>
        /// For example, Fill("Energy", "0.90") looks for the line "GameCanvas/InfoPanel/EnergyFill:
        /// image fill 0.90".
        /// </summary>
        private static void Fill(string bar, string value) => Shows("GameCanvas/InfoPanel/" + bar + "Fill: image fill " + value);

        private static void Axis(string name, float value) => CrossPlatformInputManager.SetAxis(name, value);

        private static void Near(Vector3 expected, Vector3 actual, float within) => Assert.True((expected - actual).magnitude < within, expected + " / " + actual);

        private static void Attack(int type) => Press("PlayerController.ButtonAttack", type.ToString());

        private static string Hp(GameObject go) => Program.Health(go);

        private static void Hit(int damage) => Player.Hit(damage, Vector3.zero, false);

        private static int Played(string clip) => AudioSource.Played.Count(c => c == clip);

        [Fact]
        public void TheJoystickMovesTheRobotAndADragTurnsItAndTiltsTheCamera()
        {
            StartGame();
            var start = Player.transform.position;
            var steps = Player.GetComponent<AudioSource>();
            // One second forward and one sideways end about 5 m along z and 2.5 m along x from the
            // start. Footsteps play while moving and stop 0.1 s after release.
            Axis("Vertical", 1);
            Run(1f);
            Assert.True(steps.isPlaying);
            Axis("Vertical", 0);
            Axis("Horizontal", 1);
            Run(1f);
            Axis("Horizontal", 0);
            Run(0.1f);
            Near(start + new Vector3(2.5f, 0, 5), Player.transform.position, 0.4f);
            Assert.False(steps.isPlaying);

            // A 30-unit sideways drag turns the robot to a yaw of 70 degrees.
            Program.Execute("touch 30 0");
            Assert.Equal(70f, Player.transform.eulerAngles.y, 1);
            // Four drags one way and eight the other keep the pitch between -40 and 60 after every
            // drag, and it ends held at the 60 limit.
            for (int i = 0; i < 12; i++)
            {
                Program.Execute(i < 4 ? "touch 0 30" : "touch 0 -30");
                Assert.InRange(Mathf.DeltaAngle(0, Camera.main.transform.eulerAngles.x), -40.1f, 60.1f);
            }
            Assert.Equal(60f, Camera.main.transform.eulerAngles.x, 1);
        }

        [Fact]
        public void TheJumpLandingWaveHurtsWhatIsNearButThePlayer()
        {
            var p = StartGame();
            var human = Pedestrian(p, 0, 5);
            // The jump costs a tenth of the energy. At 0.3 s the robot is above 2.6 m with the
            // human untouched. After landing at standing height the human has lost 1 to 9 of its
            // 10 points, and the player keeps full health.
            Press("PlayerController.ButtonJump");
            Fill("Energy", "0.90");
            Run(0.3f);
            Assert.True(Player.transform.position.y > 2.6f);
            Assert.Equal("10", Hp(human));
            Run(1.5f);
            Assert.InRange(Player.transform.position.y, 1.5f, 1.7f);
            Assert.InRange(int.Parse(Hp(human)), 1, 9);
            Assert.Equal(100f, Player.Health);
        }

        [Fact]
        public void AKickKillsThePedestrianAheadForItsRewardThenFreesTheControls()
        {
            var p = StartGame();
            var human = Pedestrian(p, 0, 1.5f);
            Attack(0);
            // This jump comes while the kick plays and is ignored, so energy stays full. After 0.6
            // s the kick has killed the human and paid 10, and the next jump costs energy again.
            Press("PlayerController.ButtonJump");
            Assert.Equal("Kick", Robot.PlayingClip);
            Run(0.6f);
            Assert.Equal("0", Hp(human));
            Shows("GameCanvas/InfoPanel/MoneyText: text \"10\"");
            // percentsForRaiseLevel is read through SceneBuilder.Get and holds 20 after the kill.
            Assert.Equal(20, SceneBuilder.Get(WantedLevelManager.instance, "percentsForRaiseLevel"));
            Fill("Energy", "1.00");
            Press("PlayerController.ButtonJump");
            Fill("Energy", "0.90");
        }

        [Fact]
        public void APunchWaveHurtsPedestriansAllAround()
        {
            var p = StartGame();
            var ahead = Pedestrian(p, 0, 3);
            var behind = Pedestrian(p, 0, -3);
            var far = Pedestrian(p, 12, 0);
            Attack(1);
            // The punch costs 5 percent and kills both humans 3 m in front and behind, while the
            // one 12 m aside keeps its 10 points.
            Fill("Energy", "0.95");
            Run(0.7f);
            Assert.Equal("0", Hp(ahead));
            Assert.Equal("0", Hp(behind));
            Assert.Equal("10", Hp(far));
        }

        [Fact]
        public void ShotsHitTheCrosshairTargetUntilTheGunIsEmpty()
        {
            var p = StartGame();
            var target = Find<CrosshairTrigger>().GetTarget();
            var crosshair = Object.FindObjectsOfType<Image>().First(i => i.name == "Crosshair").transform;
            // The crosshair image must sit within 1 pixel of the target's centre on screen.
            Near(Camera.main.WorldToScreenPoint(target.GetComponent<ITargetable>().GetCenter()), crosshair.position, 1f);
            Attack(2);
            Fill("Energy", "0.95");
            Run(0.55f);
            Assert.Equal(1, Played("Shot"));
            Assert.Equal("25", Hp(target.gameObject));
            // Nine more shots make ten. The eleventh press misfires and leaves a human 25 m ahead
            // unhurt, so the gun holds ten.
            for (int i = 0; i < 9; i++)
            {
                Attack(2);
                Run(0.55f);
            }
            var human = Pedestrian(p, 0, 25);
            Attack(2);
            Run(0.4f);
            Assert.Equal(10, Played("Shot"));
            Assert.Equal(1, Played("Missfire"));
            Assert.Equal("10", Hp(human));
        }

        [Fact]
        public void WithoutEnergyOnlyTheKickWorks()
        {
            StartGame();
            // With energy at 4 the jump, punch and shot are refused. Only the kick's trigger
            // fires, and the robot stays at standing height.
            SceneBuilder.Set(Player, "energy", 4f);
            Press("PlayerController.ButtonJump");
            Attack(1);
            Attack(2);
            Attack(0);
            Run(0.3f);
            Assert.InRange(Player.transform.position.y, 1.5f, 1.7f);
            Assert.Equal(new[] { "Kick" }, Robot.Triggered);
        }

        [Fact]
        public void DamageTakesTheShieldFirstThenHealth()
        {
            StartGame();
            // A 30-point hit drops the shield bar to 0.40 with health still full. The floating
            // text shows -30 in red, and no low-shield warning plays yet.
            Hit(30);
            Engine.Step(Program.FrameTime);
            Fill("Shield", "0.40");
            Fill("Health", "1.00");
            var number = Find<FloatingText>().GetComponentInChildren<Text>();
            Assert.Equal("-30", number.text);
            Assert.Equal(Color.red, number.color);
            Assert.Equal(0, Played("lowShield"));

            // 30 + 70 + 5 more make 135 in all. Health ends at 0.15 of its 100, so 85 reached
            // health and the shield took the other 50; each warning plays once.
            Hit(30);
            Hit(70);
            Hit(5);
            Engine.Step(Program.FrameTime);
            Fill("Shield", "0.00");
            Fill("Health", "0.15");
            Assert.Equal(1, Played("lowShield"));
            Assert.Equal(1, Played("lowHp"));
        }

        [Fact]
        public void AtZeroHealthTheRobotBurnsAndTheLosePanelShows()
        {
            StartGame();
            // One frame after a 1000-point hit the robot is burned and a death camera is up. Time
            // runs on until 2.8 s, and by 3.1 s the lose panel has paused the game.
            Hit(1000);
            Engine.Step(Program.FrameTime);
            Assert.Equal("Burned", Player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
            Assert.NotNull(Player.transform.Find("Burn(Clone)"));
            Assert.NotNull(Find<DeathCameraController>());
            Fill("Health", "0.00");
            Run(2.8f);
            Assert.Equal(1f, Time.timeScale);
            Run(0.3f);
            Assert.Equal(0f, Time.timeScale);
            Shows("GameCanvas/LosePanel/RestartButton: button interactable");
            Assert.Contains("win", GBNHZshow.Instance.Requested);
        }

        [Fact]
        public void EnergyRefillsAndEachPickupAddsItsPercentOnce()
        {
            StartGame();
            var cubes = Object.FindObjectsOfType<Cube>().ToArray();
            // Value tuples sort by x and then z, so this demands the four corners (±6, ±6) in
            // whatever order FindObjectsOfType returns the cubes.
            Assert.Equal(new[] { (-6f, -6f), (-6f, 6f), (6f, -6f), (6f, 6f) }, cubes.Select(c => (c.transform.position.x, c.transform.position.z)).OrderBy(v => v));
            Hit(80);
            Attack(2);
            Run(2f);
            // After the hit and a shot, 2 s refill energy to 0.97.
            Fill("Energy", "0.97");

            foreach (var cube in cubes)
            {
                // Each cube is gone 0.1 s after the player stands on it. The sounds show two
                // health cubes, one shield and one energy, which bring health and energy back to
                // full and the shield to half.
                Player.transform.position = cube.transform.position + Vector3.up * 1.6f;
                Run(0.1f);
                Assert.True(cube == null);
            }
            Run(0.1f);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { "hpCube", "shieldCube", "energyCube" }.Select(Played));
            Fill("Health", "1.00");
            Fill("Shield", "0.50");
            Fill("Energy", "1.00");
        }

        [Fact]
        public void WaterAndLeavingTheMapKillAndThePlayersCarKillsThePlayer()
        {
            var p = StartGame();
            var swimmer = Pedestrian(p, 0, 10);
            var runaway = Pedestrian(p, 0, 10);
            swimmer.transform.position = new Vector3(350, 0, 350);
            runaway.transform.position = new Vector3(600, 0, 0);
            // The swimmer dies in the water at (350, 350) despite 1000 health, and the runaway
            // dies at x 600. The player set down at (350, 1.6, 300) keeps full health.
            SceneBuilder.Set(swimmer.GetComponent<HumanController>(), "health", 1000);
            Run(0.1f);
            Assert.Equal("0", Hp(swimmer));
            Assert.Equal("0", Hp(runaway));
            Player.transform.position = new Vector3(350, 1.6f, 300);
            Run(0.1f);
            Assert.Equal(100f, Player.Health);

            Press("PlayerController.Transformating");
            Run(1.2f);
            // After 1.2 s the player is driving, and moving his car onto (350, 0, 350) kills him.
            Assert.Equal(PlayerController.State.Driving, Player.CurrentState);
            Find<PlayerCar>().transform.position = new Vector3(350, 0, 350);
            Run(0.1f);
            Assert.True(Player.IsDead);
        }

        [Fact]
        public void TheCamerasFollowThePlayerAndTheArrowAndIconPointRight()
        {
            StartGame();
            var rig = Find<CameraController>().transform;
            var radar = Find<RadarCamera>().transform;
            Program.Execute("touch 15 0");
            Axis("Vertical", 1);
            Run(1f);
            Axis("Vertical", 0);
            Run(2f);
            // After a turn, 1 s of walking and 2 s of rest, the camera rig matches the player's
            // position and facing.
            Near(Player.transform.position, rig.position, 0.1f);
            Near(Player.transform.forward, rig.forward, 0.01f);
            // Moved 3 m to the right, the rig is at 2.5 m after one frame, so it closes 0.5 m of
            // the gap.
            rig.position = Player.transform.position + Vector3.right * 3;
            Engine.Step(Program.FrameTime);
            Near(Player.transform.position + Vector3.right * 2.5f, rig.position, 0.01f);
            // The radar camera is 100 m above the player, looking straight down, with its top edge
            // along his facing.
            Near(Vector3.down, radar.forward, 0.01f);
            Near(Player.transform.position + Vector3.up * 100, radar.position, 0.01f);
            Near(Player.transform.forward, radar.up, 0.01f);

            // Missions until one's target is a car, whose map icon is a MapPoint.
            CarController car;
            Press("MissionManager.GenerateMission");
            // Each mission that is not a car target is cancelled before the next is generated, so
            // the saved number goes back down each time.
            while ((car = MissionManager.Instance.GetComponentInChildren<CarController>()) == null)
            {
                Press("MissionManager.ButtonCancelMission");
                Press("MissionManager.GenerateMission");
            }
            Press("MissionManager.ButtonAcceptMission");
            // After 0.2 s the tilted car's map icon still faces straight down.
            car.transform.rotation = Quaternion.Euler(10, 40, 5);
            Run(0.2f);
            Near(Vector3.down, car.transform.Find("MapIcon").forward, 0.01f);
            var view = Camera.main.transform;
            // With the car 40 m to the camera's left, the arrow turns about a quarter turn, 88 to
            // 92 degrees.
            car.transform.position = view.position - view.right * 40;
            Engine.Step(Program.FrameTime);
            Assert.InRange(Find<Arrow2D>().transform.localEulerAngles.z, 88f, 92f);
        }
    }
}
