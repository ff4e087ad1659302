/*
 * Plays the Game scene through Engine.Step and Run and checks the city. It covers how
 * TrafficManager spawns and clears cars and pedestrians around the player, and how AI cars follow
 * waypoints, brake and stop. It also covers how wrecks, props, crates and bodies break, burn and
 * go, and what money and wanted percent each brings. The helpers read private fields of
 * TrafficManager and the other managers by name through SceneBuilder.Get, and StartCity writes
 * settings the same way. PlayerPrefs and input axes are set before or around each run, and any
 * axes a test sets are put back to zero by that test.
 */
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class CityTests : SceneTest
    {
        /// <summary>
        /// Fields are found by their name at run time, so renaming one in the game breaks these
        /// helpers only when a test runs, not at compile time.
        /// </summary>
        private static T Get<T>(object target, string field) => (T)SceneBuilder.Get(target, field);
        private static List<CarController> Moving(TrafficManager t) => Get<List<CarController>>(t, "cars");
        private static List<CarController> Parked(TrafficManager t) => Get<List<CarController>>(t, "carsParked");
        private static List<HumanController> Humans(TrafficManager t) => Get<List<HumanController>>(t, "humans");
        /// <summary>
        /// This is the wanted percent counting toward the next level. The tests expect 10 for a
        /// prop, 20 for a wreck or a kicked pedestrian, and 0 for mission targets.
        /// </summary>
        private static int Wanted() => Get<int>(WantedLevelManager.instance, "percentsForRaiseLevel");
        private static GameObject Named(string name) => Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// Road(0, 3) is the object named Waypoint_0_3. A missing name makes Named return null, and
        /// GetComponent then throws.
        /// </summary>
        private static Waypoint Road(int x, int z) => Named("Waypoint_" + x + "_" + z).GetComponent<Waypoint>();
        private static float Speed(Component c) => c.GetComponent<Rigidbody>().velocity.magnitude;
        /// <summary>
        /// The tests expect a spawned car or human to stand one unit above its spawn point, so this
        /// measures within 0.1 of that raised point.
        /// </summary>
        private static bool At(Component c, Transform spawn) => Vector3.Distance(c.transform.position, spawn.position + Vector3.up) < 0.1f;

        /// <summary>The Game scene with only the new-mission button to come, so nothing pauses, and
        /// the traffic's settings changed as given.</summary>
        private static TrafficManager StartCity(params object[] settings)
        {
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
            var traffic = Find<TrafficManager>();
            // Settings come as name, value pairs, as in ("maxMovingCars", 1, "maxHumans", 0),
            // which sets those two fields on the TrafficManager.
            SceneBuilder.Set(traffic, settings);
            return traffic;
        }

        private static void PlacePlayer(Vector3 position, float yaw)
        {
            var player = Find<PlayerController>().transform;
            player.position = position;
            player.rotation = Quaternion.Euler(0, yaw, 0);
        }

        private static void Drive(CarController car, Waypoint from, Waypoint to)
        {
            // The car is raised one unit, matching the height At expects of spawned cars, and
            // turned to face the target before EnableAi hands it that waypoint.
            car.transform.position = from.transform.position + Vector3.up;
            car.transform.LookAt(to.transform);
            car.EnableAi(true, to);
        }

        [Fact]
        public void TrafficFillsTheRingOneAtATimeAndClearsWhatIsLeftFar()
        {
            var traffic = StartCity();
            var roads = Object.FindObjectsOfType<Waypoint>();
            var parkPlaces = Named("ParkPlaces").transform.Cast<Transform>().ToArray();
            var sidewalks = Object.FindObjectsOfType<HumanWaypoint>().Select(w => w.transform).ToArray();
            var seen = new HashSet<Object>();
            // Each frame checks only objects first seen on it, because seen.Add returns true just
            // once per object, so Where(seen.Add) both filters and records. before holds what
            // existed earlier, so a new car is compared with older cars and humans, not with
            // others spawned on the same frame.
            for (int frame = 0; frame < 150; frame++)
            {
                var before = new HashSet<Object>(seen);
                foreach (var car in Moving(traffic).Where(seen.Add))
                {
                    // Single fails unless the new car stands at exactly one waypoint. That
                    // waypoint must lie 40 to 200 units from the origin, and the car's first
                    // target must be one of its neighbours.
                    var from = roads.Single(w => At(car, w.transform));
                    Assert.InRange(from.transform.position.magnitude, 40f, 200f);
                    Assert.Contains(Get<Waypoint>(car, "currentWaypoint"), from.neighbours);
                    // No earlier car or human may be within 29 units of the spawn point, and each
                    // collider is mapped to its Bot through attachedRigidbody.
                    Assert.DoesNotContain(Physics.OverlapSphere(from.transform.position, 29f, LayerMask.GetMask("Car", "Human")),
                        c => before.Contains(c.attachedRigidbody.GetComponent<Bot>()));
                }
                Assert.All(Parked(traffic).Where(seen.Add), car => Assert.Contains(parkPlaces, p => At(car, p)));
                Assert.All(Humans(traffic).Where(seen.Add), h => Assert.Contains(sidewalks, p => At(h, p)));
                Engine.Step(Program.FrameTime);
            }
            Assert.InRange(Moving(traffic).Count, 4, 6);

            // Far from everything, within 3.5 s every car and human seen must be destroyed (a
            // destroyed UnityEngine.Object compares equal to null) and both car lists must be
            // empty. Back near the origin, cars must spawn again within 1.1 s.
            PlacePlayer(new Vector3(450, 1, -450), 0);
            Run(3.5f);
            Assert.All(seen, o => Assert.True(o == null));
            Assert.Empty(Moving(traffic).Concat(Parked(traffic)));
            PlacePlayer(Vector3.up, 0);
            Run(1.1f);
            Assert.NotEmpty(Moving(traffic));
        }

        [Fact]
        public void ACarDrivesToItsWaypointSlowingInABrakeZoneAndAParkedOneHolds()
        {
            // One moving car and no pedestrians, so no other moving traffic changes this car's
            // speed.
            var traffic = StartCity("maxMovingCars", 1, "maxHumans", 0);
            var car = Moving(traffic).First();
            var next = Road(0, 2);
            Drive(car, Road(0, 3), next);
            float before = 0f, atWaypoint = 0f;
            // Steps frame by frame until the car takes a new waypoint or 8 s pass. before keeps
            // the top speed reached outside any brake zone, and atWaypoint keeps the last frame's
            // speed before the switch, so it is the speed at which the car reaches next.
            for (float t = 0; t < 8f && Get<Waypoint>(car, "currentWaypoint") == next; t += Program.FrameTime)
            {
                before = Get<int>(car, "brakeZoneCount") == 0 ? Mathf.Max(before, Speed(car)) : before;
                atWaypoint = Speed(car);
                Engine.Step(Program.FrameTime);
            }
            Assert.Contains(Get<Waypoint>(car, "currentWaypoint"), next.neighbours);
            Assert.True(before > 13f);
            Assert.InRange(atWaypoint, 5f, 11f);

            var parked = Parked(traffic).First();
            var start = parked.transform.position;
            // Given a forward push of 5, the parked car must stop within 2 s and within 3 units of
            // where it stood.
            parked.GetComponent<Rigidbody>().velocity = parked.transform.forward * 5f;
            Run(2f);
            Assert.True(Vector3.Distance(start, parked.transform.position) < 3f && Speed(parked) < 0.1f);
        }

        [Fact]
        public void ACarStopsForWhatIsAheadUntilThePlayerScaresIt()
        {
            var traffic = StartCity("maxMovingCars", 1, "maxHumans", 0);
            var car = Moving(traffic).First();
            // The parked car is set at z 160, turned 90 degrees across the road, in the path of
            // the car driven from Road(0, 4) toward Road(0, 3).
            var obstacle = Parked(traffic).First().transform;
            obstacle.position = new Vector3(0, 0, 160);
            obstacle.rotation = Quaternion.Euler(0, 90, 0);
            Drive(car, Road(0, 4), Road(0, 3));
            var slowed = false;
            // The loop's iterator both advances t and steps the engine. slowed records whether the
            // car was ever within 5 units of z 180 below speed 11. At the end the car must be
            // nearly still and 1 to 12 units short of the obstacle on z.
            for (float t = 0; t < 6f; t += Program.FrameTime, Engine.Step(Program.FrameTime))
            {
                slowed |= Mathf.Abs(car.transform.position.z - 180f) < 5f && Speed(car) < 11f;
            }
            Assert.True(slowed && Speed(car) < 0.2f);
            Assert.InRange(car.transform.position.z - 160f, 1f, 12f);

            // With the player standing 3 units beside it, the car must get past the obstacle,
            // below z 150, within 4 s.
            PlacePlayer(car.transform.position + new Vector3(3, 1, 0), 0);
            Run(4f);
            Assert.True(car.transform.position.z < 150f);
        }

        [Fact]
        public void AWreckBurnsExplodesHurtingWhatIsNearAndGoes()
        {
            // Upgrade slot 4 at level 10 must make two kicks, 1.1 s apart, enough to wreck the
            // parked car.
            PlayerPrefs.SetInt("Item0Upgrade4", 10);
            var traffic = StartCity("maxMovingCars", 0, "maxHumans", 0);
            var car = Parked(traffic).First();
            // The player stands 2.5 units on the car's -x side, facing +x (yaw 90), so the kicks
            // land on it.
            PlacePlayer(car.transform.position + new Vector3(-2.5f, 0, 0), 90);
            Run(0.5f);
            Press("PlayerController.ButtonAttack", "0");
            Run(1.1f);
            Press("PlayerController.ButtonAttack", "0");
            Run(0.6f);
            // A wreck first burns with a Fire(Clone) child and pays 1 to 20. About 2.1 s later it
            // explodes with a sound, takes the material named Destroyed, brings the player's
            // shield below 50 and leaves the parked list. Ten seconds on, it is destroyed.
            Assert.True(car.IsDead);
            Assert.Equal(20, Wanted());
            Assert.InRange(GameManager.Money, 1, 20);
            Assert.NotNull(car.transform.Find("Fire(Clone)"));

            Run(2.1f);
            Assert.Contains("Explosion", AudioSource.Played);
            Assert.Equal("Destroyed", car.transform.Find("Body").GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.True(Find<PlayerController>().Shield < 50f);
            Assert.DoesNotContain(car, Parked(traffic));
            Run(10f);
            Assert.True(car == null);
        }

        [Fact]
        public void APedestrianWalksPointToPointAndRunsScreamingFromThePlayer()
        {
            var agent = Humans(StartCity()).First().GetComponent<NavMeshAgent>();
            var sidewalks = Object.FindObjectsOfType<HumanWaypoint>().Select(w => w.transform.position).ToArray();
            var human = agent.transform;
            var goal = agent.destination;
            Assert.Contains(goal, sidewalks);
            // MoveTowards(goal, human.position, 1f) gives the point 1 unit from goal on the
            // human's side, so the human starts just short of its goal and must pick another
            // sidewalk point within 1 s.
            human.position = Vector3.MoveTowards(goal, human.position, 1f);
            Run(1f);
            Assert.NotEqual(goal, agent.destination);
            Assert.Contains(agent.destination, sidewalks);

            // The player is put 2 units beside the human on every frame, for up to 2 s, until the
            // agent's speed reaches 5. That speed must be exactly 5, with a ScreamMale sound
            // played.
            for (float t = 0; t < 2f && agent.speed < 5f; t += Program.FrameTime)
            {
                PlacePlayer(human.position + new Vector3(2, 1, 0), 0);
                Engine.Step(Program.FrameTime);
            }
            Assert.Equal(5f, agent.speed);
            Assert.Contains(AudioSource.Played, n => n.StartsWith("ScreamMale"));
        }

        [Fact]
        public void AKickedDownPedestrianPaysAndItsBodySinksAndGoes()
        {
            var traffic = StartCity("maxMovingCars", 0);
            var human = Humans(traffic).First();
            // way is the human's walking direction. The player stands 2.5 units ahead on it and
            // turns back with the yaw of -way, so the kick hits the human from the front.
            var way = (human.GetComponent<NavMeshAgent>().destination - human.transform.position).normalized;
            PlacePlayer(human.transform.position + way * 2.5f + Vector3.up, Quaternion.LookRotation(-way).eulerAngles.y);
            Press("PlayerController.ButtonAttack", "0");
            Run(0.6f);
            Assert.True(human.IsDead);
            Assert.Equal("DeathBackwardHard", human.GetComponent<Animator>().Triggered.Last());
            Assert.Equal(10, GameManager.Money);
            Assert.Equal(20, Wanted());
            Assert.DoesNotContain(human, Humans(traffic));

            // SpawnDeadHuman makes a second body, found as the one dead HumanController other than
            // human. It must play DeathBackward rather than the Hard trigger of a kill.
            traffic.SpawnDeadHuman(new Vector3(-20, 0, -20), Quaternion.identity);
            var body = Object.FindObjectsOfType<HumanController>().Single(h => h.IsDead && h != human);
            Assert.Equal("DeathBackward", body.GetComponent<Animator>().Triggered.Last());
            // 11.5 s after death the first body must have sunk to a height between -1 and -0.1,
            // and 2.5 s later both bodies must be gone.
            Run(11.5f);
            Assert.InRange(human.transform.position.y, -1f, -0.1f);
            Run(2.5f);
            Assert.True(human == null && body == null);
        }

        [Fact]
        public void APropBreaksAtThePlayersTouchAndFarPropsSleep()
        {
            StartCity();
            PlacePlayer(new Vector3(0, 1.6f, 0), 0);
            var props = Named("Props").transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
            Assert.Equal(new[] { true, true, true, true, false, false }, props.Select(p => p.activeSelf));
            // Vertical 1 with Horizontal 5/6 must walk the player into props[0] within 3 s. The
            // axes stay set in the static input manager, so they are zeroed after the walk.
            CrossPlatformInputManager.SetAxis("Vertical", 1f);
            CrossPlatformInputManager.SetAxis("Horizontal", 5f / 6f);
            Run(3f);
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Assert.True(props[0] == null);
            Assert.NotNull(Named("Debris(Clone)"));
            Assert.Contains("Break", AudioSource.Played);
            Assert.InRange(GameManager.Money, 1, 5);
            Assert.Equal(10, Wanted());
            // ObjectsManager's list drops the broken prop, leaving 5 of the 6.
            Assert.Equal(5, Get<List<DestructableObject>>(Find<ObjectsManager>(), "objects").Count);

            // Far off at (170, 1, 170), within 2.1 s props[4] must wake and props[1], now far,
            // must sleep.
            PlacePlayer(new Vector3(170, 1, 170), 0);
            Run(2.1f);
            Assert.True(props[4].activeSelf);
            Assert.False(props[1].activeSelf);
        }

        [Fact]
        public void ACrateBreaksAndMissionTargetsTakeOnlyThePlayersBlows()
        {
            // At kick level 1, a single kick must break a crate.
            PlayerPrefs.SetInt("Item0Upgrade4", 1);
            var traffic = StartCity();
            var crates = Named("Crates").GetComponentsInChildren<CrateController>();
            // The player stands 2 units on the crate's -z side facing +z (yaw 0), so the kick
            // reaches it.
            PlacePlayer(crates[0].transform.position + new Vector3(0, 1, -2), 0);
            Run(0.3f);
            Press("PlayerController.ButtonAttack", "0");
            Run(0.6f);
            Assert.True(crates[0] == null);
            Assert.NotNull(Named("Debris(Clone)"));
            Assert.Contains("Break", AudioSource.Played);

            var car = Moving(traffic).First();
            var human = Humans(traffic).First();
            crates[1].isMissionTarget = car.isMissionTarget = human.isMissionTarget = true;
            // Hit with its last argument false must not kill a mission target, even at 100 damage.
            // With it true, all three die, and the human falls forward because it is hit along its
            // own forward. None of this may change wanted percent or money, and the crate broken
            // earlier must have paid nothing either.
            crates[1].Hit(100, Vector3.zero, false);
            human.Hit(100, Vector3.zero, false);
            Assert.False(crates[1].IsDead || human.IsDead);
            crates[1].Hit(100, Vector3.zero, true);
            human.Hit(100, human.transform.forward, true);
            car.Hit(1000, Vector3.zero, true);
            Assert.True(crates[1].IsDead && human.IsDead && car.IsDead);
            Assert.Equal("DeathForward", human.GetComponent<Animator>().Triggered.Last());
            Assert.Equal(0, Wanted());
            Assert.Equal(0, GameManager.Money);
            // Killing the targets must bring up the win panel within 2.2 s.
            Run(2.2f);
            Assert.True(Get<GameObject>(UiManager.Instance, "winPanel").activeSelf);
        }
    }
}
