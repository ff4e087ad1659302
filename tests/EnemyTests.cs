/*
 * Checks enemy behaviour in the Game scene through the SceneTest harness. Each fact loads the
 * scene and then raises the wanted level or spawns enemies. It advances game time and asserts on
 * positions, health, money, star sprites and enemy counts. Start stores a mission number and
 * clears the traffic, so the only bots about are the ones a test brings in. Send takes prefabs
 * from a wanted-level SpawnList and drops them 40 m behind the player. Distances are measured flat
 * on the ground, and Life adds health and shield so damage shows wherever it lands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using static UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager;
using Object = UnityEngine.Object;

namespace Tests
{
    public class EnemyTests : SceneTest
    {
        public EnemyTests()
        {
            // xUnit builds a new instance for each fact, so this resets the shared cross-platform
            // Vertical axis before every test. The transformer and truck tests set it to drive the
            // player, and it would otherwise still be set.
            SetAxis("Vertical", 0);
        }

        private static PlayerController Player => PlayerController.instance;

        private static float Life => Player.Health + Player.Shield;

        /// <summary>The Game scene with the first mission behind and no traffic about.</summary>
        private static void Start(int mission = 1)
        {
            // The number is stored before LoadGame so the scene starts from it. Storing 200 makes
            // the next generated mission 201.
            PlayerPrefs.SetInt("CurrentMission", mission);
            LoadGame();
            var traffic = Find<TrafficManager>();
            // The traffic manager's coroutines are stopped and every child under it is destroyed,
            // so tests that count bots or measure damage see only what they sent.
            traffic.StopAllCoroutines();
            foreach (Transform t in traffic.transform)
            {
                Object.Destroy(t.gameObject);
            }
        }

        /// <summary>
        /// The list is the child named "SpawnList" plus the level under the WantedLevelManager,
        /// e.g. SpawnList9 for level 9.
        /// </summary>
        private static SpawnList List(int level) => Find<WantedLevelManager>().transform.Find("SpawnList" + level).GetComponent<SpawnList>();

        /// <summary>Sends the level's next enemy of type T 40 m behind the player, as the wanted level does.</summary>
        private static T Send<T>(int level) where T : Component
        {
            var list = List(level);
            GameObject prefab;
            // Each GetNextEnemie call advances the list, so prefabs of other types ahead of the
            // first T are used up. The loop ends only once the list yields a prefab that has a T
            // component.
            do
            {
                prefab = list.GetNextEnemie();
            }
            while (prefab.GetComponent<T>() == null);
            var p = Player.transform;
            // The spawn point keeps the player's x and z at height 0 and steps 40 m against his
            // facing. A player at (10, 1.6, 0) facing +z gives (10, 0, -40).
            return Object.Instantiate(prefab, new Vector3(p.position.x, 0, p.position.z) - p.forward * 40, Quaternion.identity).GetComponent<T>();
        }

        private static void RunUntil(Func<bool> done, float step = Program.FrameTime)
        {
            // Stops once done holds or after 600 steps, which is 60 s of game time at a 0.1 s
            // step. Nothing is asserted here, so callers check the condition afterwards.
            for (int i = 0; i < 600 && !done(); i++)
            {
                Run(step);
            }
        }

        /// <summary>
        /// Only living bots are returned, so killed soldiers still lying in the scene are not
        /// counted.
        /// </summary>
        private static T[] All<T>() where T : Bot => Object.FindObjectsOfType<T>().Where(b => !b.IsDead).ToArray();

        /// <summary>
        /// The height difference is dropped, so distance and facing checks compare ground positions
        /// only.
        /// </summary>
        private static Vector3 ToPlayer(Component c) => Vector3.ProjectOnPlane(Player.transform.position - c.transform.position, Vector3.up);

        private static float Dist(Component c) => ToPlayer(c).magnitude;

        private static (int, int) Counts() => (EnemyManager.Instance.TrucksCount, EnemyManager.Instance.HelicoptersCount);

        /// <summary>
        /// First throws if no Image is named Star plus the index. These tests expect the sprite
        /// name to be StarOn or StarOff.
        /// </summary>
        private static string Star(int i) => Object.FindObjectsOfType<Image>().First(x => x.name == "Star" + i).sprite.name;

        [Fact]
        public void WantedStarPaysAndSendsEnemiesUpToTheLimit()
        {
            Start();
            // 60 percent is not enough for a star. Another 50 takes it past 100, which lights the
            // first star and pays 10.
            Press("WantedLevelManager.AddWantedPercents", "60");
            Assert.Equal("StarOff", Star(1));
            Press("WantedLevelManager.AddWantedPercents", "50");
            Assert.Equal(new[] { "StarOn", "StarOff" }, new[] { Star(1), Star(2) });
            Assert.Equal(10, GameManager.Money);

            // After 11 s the wanted level has sent its soldiers, each at ground height and within
            // 41 m, just beyond the 40 m that Send uses.
            Run(11);
            var sent = All<SoldierController>();
            Assert.Equal(2, sent.Length);
            Assert.All(sent, s => Assert.True(Mathf.Abs(s.transform.position.y) < 0.1f && Dist(s) < 41));

            // One is killed and the count is back at two within 5 s, and a bot that was not in the
            // first pair is among them. So the dead soldier is replaced rather than revived.
            sent[0].Hit(100, Vector3.zero, false);
            Run(5);
            Assert.Equal(2, All<SoldierController>().Length);
            Assert.Contains(All<SoldierController>(), s => !sent.Contains(s));

            // A further 100 percent raises the level, and after 16 s the limit allows three
            // soldiers.
            Press("WantedLevelManager.AddWantedPercents", "100");
            Run(16);
            Assert.Equal(3, All<SoldierController>().Length);
        }

        [Fact]
        public void ListsSendInOrderAndTopLevelKillsRaiseTheLimit()
        {
            Start();
            var wanted = Find<WantedLevelManager>();
            // The list sends in its own order: soldier, transformer, soldier. The transformer is
            // found as a SoldierController too.
            for (int i = 0; i < 3; i++)
            {
                wanted.AddWantedPercents(100);
            }
            Run(11);
            Assert.Equal(new[] { "Soldier(Clone)", "Transformer(Clone)", "Soldier(Clone)" },
                Object.FindObjectsOfType<SoldierController>().Select(s => s.name));

            // Eight more calls, eleven in all, light the ninth star, and the money at that point
            // is 450.
            for (int i = 0; i < 8; i++)
            {
                wanted.AddWantedPercents(100);
            }
            Assert.Equal("StarOn", Star(9));
            Assert.Equal(450, GameManager.Money);
            // A kill at level 9 lifts the level-9 list's limit by two, to 8.
            All<SoldierController>()[0].Hit(100, Vector3.zero, false);
            Assert.Equal(6 + 2, List(9).GetMaxEnemiesInTime());
        }

        [Fact]
        public void SoldierShootsThePlayerEvenInHisCarIsStunnedByHitsAndPaysWhenKilled()
        {
            Start();
            // 80 percent leaves the first star off, so the kill further down is what lights it.
            Press("WantedLevelManager.AddWantedPercents", "80");
            var soldier = Send<SoldierController>(1);
            var life = Life;
            Run(8);
            // After 8 s the soldier holds about 20 m from the player and faces him within about 18
            // degrees, since cos 18° is about 0.95.
            Assert.InRange(Dist(soldier), 19f, 21f);
            Assert.True(Vector3.Dot(soldier.transform.forward, ToPlayer(soldier).normalized) > 0.95f);
            Assert.True(Life < life);

            // Transformating turns the robot into its car. After 1.5 s the shots must still reach
            // the player while he drives.
            Press("PlayerController.Transformating");
            Run(1.5f);
            life = Life;
            Run(3);
            Assert.True(Life < life);

            var nav = soldier.GetComponent<NavMeshAgent>();
            // A light hit plays Hit and turns the NavMeshAgent off for less than 0.6 s.
            soldier.Hit(5, Vector3.zero, false);
            Assert.Equal("Hit", soldier.GetComponentInChildren<Animator>().PlayingClip);
            Assert.False(nav.enabled);
            Run(0.6f);
            Assert.True(nav.enabled);
            // A hit pushing 3 m along back plays DeathBack, yet the agent is on again 1.6 s later,
            // so the soldier gets back up.
            soldier.Hit(5, Vector3.back * 3, false);
            Assert.Equal("DeathBack", soldier.GetComponentInChildren<Animator>().PlayingClip);
            Run(1.6f);
            Assert.True(nav.enabled);

            var money = GameManager.Money;
            // 5 plus 30 with the player flag kills it. The pay is 1 to 100 for the kill plus the
            // 10 that lighting the first star paid in the first test.
            soldier.Hit(5, Vector3.zero, false);
            soldier.Hit(30, Vector3.zero, true);
            Assert.InRange(GameManager.Money - money, 1 + 10, 100 + 10);
            Assert.Equal("StarOn", Star(1));
            // A dead soldier keeps its agent off.
            Run(0.6f);
            Assert.False(nav.enabled);
        }

        [Fact]
        public void TransformerShootsFromRangeAndKicksCloseUp()
        {
            Start();
            var robot = Send<TransformerController>(3);
            var life = Life;
            Run(6);
            // After 6 s the transformer stands off between 25 and 30 m and has already hurt the
            // player from there.
            Assert.InRange(Dist(robot), 25f, 30f);
            Assert.True(Life < life);

            // Reversing brings the player back to the robot, which was sent behind him, until they
            // are within 1 m. The axis is then zeroed so he stands still for the melee check.
            SetAxis("Vertical", -1);
            RunUntil(() => Dist(robot) < 1f);
            SetAxis("Vertical", 0);
            life = Life;
            Run(1.5f);
            Assert.True(robot.GetComponentInChildren<Animator>().GetBool("AttackingMelee"));
            // At close range the melee attack is on within 1.5 s and costs the player 25 to 30
            // points.
            Assert.InRange(life - Life, 25f, 30f);
        }

        [Fact]
        public void DrivingAwayLosesFootSoldiersAndTheTruckFollows()
        {
            Start();
            Press("EnemyManager.SpawnMilitaryTruck");
            var truck = Find<MilitaryTruckController>();
            var robot = Send<TransformerController>(3);
            var soldier = Send<SoldierController>(1);
            Run(3);
            // The crew are the soldiers that came out of the truck in the first 3 s, found as all
            // those besides the ones sent.
            var crew = All<SoldierController>().Where(s => s != soldier && s != robot).ToArray();
            Assert.NotEmpty(crew);

            Press("PlayerController.Transformating");
            Run(1.5f);
            SetAxis("Vertical", 1);
            // Dist is never negative, so the second clause only records the latest distance. The
            // loop runs in 0.1 s steps until the bot is destroyed (Unity's null check) or 600
            // steps pass, and the last distance seen is returned.
            float LastDistance(Bot bot)
            {
                var last = 0f;
                RunUntil(() => bot == null || (last = Dist(bot)) < 0, 0.1f);
                return last;
            }
            // The transformer is removed with the player 148 to 151 m away and the soldier at 198
            // to 201 m. Three seconds later the truck's crew are inactive.
            Assert.InRange(LastDistance(robot), 148f, 151f);
            Assert.InRange(LastDistance(soldier), 198f, 201f);
            Run(3);
            Assert.All(crew, s => Assert.False(s.gameObject.activeSelf));
            // The truck keeps following, moving 7 to 8.5 m along z in one second.
            var z = truck.transform.position.z;
            Run(1);
            Assert.InRange(truck.transform.position.z - z, 7f, 8.5f);

            // Destroying the truck pays 200 and brings both the truck and the helicopter counts to
            // zero.
            truck.Hit(1000, Vector3.zero, true);
            Assert.Equal(200, GameManager.Money);
            Assert.Equal((0, 0), Counts());
        }

        [Fact]
        public void TankStopsInRangeAndFiresItsTurret()
        {
            Start();
            var tank = Send<Tank>(6);
            var life = Life;
            Run(10);
            // Within 10 s the tank stops under 30 m away, almost still, with its turret on the
            // player within about 8 degrees.
            Assert.True(Dist(tank) < 30);
            Assert.True(tank.GetComponent<Rigidbody>().velocity.magnitude < 0.5f);
            Assert.True(Vector3.Dot(tank.transform.Find("Turret").forward, ToPlayer(tank).normalized) > 0.99f);
            Assert.Contains("Explosion", AudioSource.Played);
            Assert.True(Life < life);
        }

        [Fact]
        public void TankRammingASoldierWrecksItself()
        {
            Start();
            // Both come to the same spot 40 m behind the player, the soldier first, so the tank
            // runs into it. The tank is wrecked and the soldier is left with 20 health.
            var soldier = Send<SoldierController>(6);
            var tank = Send<Tank>(6);
            Run(1);
            RunUntil(() => tank.IsDead);
            Assert.True(tank.IsDead);
            Assert.Equal("20", Program.Health(soldier.gameObject));
        }

        [Fact]
        public void EnemyCarChasesThePlayerAndWrecksItselfOnHim()
        {
            Start();
            var car = Send<CarEnemy>(4);
            var life = Life;
            Run(1);
            RunUntil(() => car.IsDead);
            Assert.True(car.IsDead);
            // The car is wrecked within 5 m of the player after taking exactly 30 points off him.
            Assert.InRange(Dist(car), 0f, 5f);
            Assert.Equal(30f, life - Life);
        }

        [Fact]
        public void DoneMissionPaysAndBringsTrucksAndHelicopters()
        {
            Start(200);
            Press("MissionManager.GenerateMission");
            Press("MissionManager.ButtonAcceptMission");
            ((IHitable)Find<MissionManager>().GetComponentInChildren<Bot>()).Hit(1000, Vector3.zero, true);
            var money = GameManager.Money;
            Run(2.5f);
            // Mission 201 rewards 100 + 50 × 201 = 10150, paid once as the reward and twice more
            // by OnMissionDone, so 30450 in all.
            Assert.Equal(3 * (100 + 50 * 201), GameManager.Money - money);
            // Unpausing closes the win panel before the counts are read.
            Press("GameManager.SetPause", "False");

            Assert.Equal((1, 1), Counts());
            Press("GameManager.OnMissionDone");
            // One mission done leaves one truck and one helicopter. The next OnMissionDone raises
            // them to three and two, and a further one leaves them there. Killing the helicopter
            // drops its count to 1.
            Assert.Equal((3, 2), Counts());
            Press("GameManager.OnMissionDone");
            Assert.Equal((3, 2), Counts());
            Find<HelicopterController>().Hit(1000, Vector3.zero, true);
            Assert.Equal((3, 1), Counts());
        }

        [Fact]
        public void HelicopterFiresAndWhenKilledPaysBurnsAndGoes()
        {
            Start();
            Press("EnemyManager.SpawnHelicopter");
            var heli = Find<HelicopterController>();
            var life = Life;
            Run(8);
            // Within 8 s the helicopter has fired, hurt the player and played BulletImpact.
            Assert.True(Life < life);
            Assert.Contains("BulletImpact", AudioSource.Played);

            // A light hit pushing 50 m along forward comes before the kill. The wreck must still
            // come down within 5 m, measured flat, of where it was at that moment.
            heli.Hit(1, Vector3.forward * 50, true);
            var at = heli.transform.position;
            heli.Hit(1000, Vector3.zero, true);
            // The kill pays 200. Within 0.5 s the wreck turns and Fire plays, 2 s later it
            // explodes with the Destroyed material, and 10 s after that the object is gone.
            Assert.Equal(200, GameManager.Money);
            var turn = heli.transform.rotation;
            Run(0.5f);
            Assert.NotEqual(turn, heli.transform.rotation);
            Assert.Contains("Fire", AudioSource.Played);
            Run(2);
            Assert.Contains("Explosion", AudioSource.Played);
            Assert.True(Vector3.ProjectOnPlane(heli.transform.position - at, Vector3.up).magnitude < 5);
            Assert.Equal("Destroyed", heli.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Run(10);
            Assert.True(heli == null);
        }

        [Fact]
        public void TruckLetsSoldiersOutAndIsLeftParkedWhenTheyDie()
        {
            Start();
            Press("EnemyManager.SpawnMilitaryTruck");
            var truck = Find<MilitaryTruckController>();
            var life = Life;
            Run(8);
            var crew = All<SoldierController>();
            // After 8 s two or three soldiers are out of the truck, all within 25 m of the player
            // and firing at him.
            Assert.InRange(crew.Length, 2, 3);
            Assert.All(crew, s => Assert.True(s.IsOutside && Dist(s) < 25));
            Assert.True(Life < life);

            var at = truck.transform.position;
            // Killing every crew member removes the truck controller within 0.5 s and zeroes both
            // counts. A CarController named ArmyTruck(Clone) is left within 0.1 m of the truck's
            // last position.
            foreach (var s in crew)
            {
                s.Hit(100, Vector3.zero, true);
            }
            Run(0.5f);
            Assert.True(truck == null);
            Assert.Equal((0, 0), Counts());
            var parked = Object.FindObjectsOfType<CarController>().Single(c => c.name == "ArmyTruck(Clone)");
            Assert.True((at - parked.transform.position).magnitude < 0.1f);
            // carsParked is read through SceneBuilder.Get as a list of CarController. The parked
            // truck is in it, and it drops out within 2.1 s of being wrecked.
            Assert.Contains(parked, (List<CarController>)SceneBuilder.Get(TrafficManager.Instance, "carsParked"));
            parked.Hit(1000, Vector3.zero, false);
            Run(2.1f);
            Assert.DoesNotContain(parked, (List<CarController>)SceneBuilder.Get(TrafficManager.Instance, "carsParked"));
        }
    }
}
