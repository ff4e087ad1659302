/*
 * Builds the Game scene in one pass of Build: the ground with its map-bounds and lake triggers,
 * then the road and sidewalk waypoint grids, the player with his cameras, the canvas, and the
 * managers, each handed objects made earlier. The order matters because later steps take what
 * earlier ones return. MissionManager picks its car points from the roads transform, and
 * TrafficManager reuses the containers that BuildRoads hands out. WireManagers looks up buttons by
 * path under the canvas that BuildUi made. SpawnList fills a nested non-public type through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Managers;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// The Game scene: the city's roads and sidewalks, the player with his robot, transforming
    /// model and car, the cameras, the game's screens and the managers.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// Spacing in metres between neighbouring road waypoints, also used as the step for brake
        /// zones, park places and sidewalk points. With indices -5 to 5, the road grid spans -250
        /// to 250 on both axes.
        /// </summary>
        public const float Block = 50f;

        /// <summary>
        /// Steps must keep this order. BuildUi needs the PlayerController from BuildPlayer, and
        /// LoadingManager and WireManagers find panels under the canvas that BuildUi returns.
        /// </summary>
        public static void Build()
        {
            var p = new Prefabs();
            Add<EventSystem>(Obj("EventSystem"));
            // A box 1200 by 1200 and 1 metre thick, whose centre sits 0.5 below the object, so its
            // top face is at y = 0.
            Box(Obj("Ground", (Transform)null, Vector3.zero, layer: "Ground"), new Vector3(0, -0.5f, 0), new Vector3(1200, 1, 1200));
            var bounds = Obj("MapBounds", (Transform)null, Vector3.zero, layer: "Triggers");
            // The trigger stops 50 metres short of the ground's edge on each side and spans y from
            // -50 to 150.
            Box(bounds, new Vector3(0, 50, 0), new Vector3(1100, 200, 1100), true);
            Add<OutOfMapDeath>(bounds);
            var lake = Obj("Lake", (Transform)null, new Vector3(350, 0, 350), layer: "Water");
            // A 60 by 60 trigger centred at (350, 0, 350), beyond the road grid's ±250 reach,
            // spanning y from -1 to 3.
            Box(lake, new Vector3(0, 1, 0), new Vector3(60, 4, 60), true);
            Add<WaterDeath>(lake);

            // The park-place and sidewalk containers come back through out parameters and are
            // passed to TrafficManager further down.
            var roads = BuildRoads(out var parkPlaces, out var humanWaypoints);
            var player = BuildPlayer(p, out var playerController);
            var ui = BuildUi(p, playerController);
            var managers = Obj("Managers");
            // Gets an empty money-text array here, while the Menu scene's GameManager gets its two
            // money texts.
            var game = Add<GameManager>(managers, "moneyShopTexts", new Text[0]);
            // Find works only because BuildUi already made LoadingPanel as a direct child of the
            // canvas. If that panel is renamed or moved, Find returns null and this line throws.
            var loading = Add<LoadingManager>(managers, "loadingPanel", ui.transform.Find("LoadingPanel").gameObject);

            // Created inactive and handed to MissionManager below as missionCamera.
            var missionCamera = Obj("MissionCamera", (Transform)null, Vector3.zero, active: false);
            Add<Camera>(missionCamera);
            // Select's index names the three fixed points MissionPoint0 to MissionPoint2, each a
            // child of Managers.
            var missionPoints = new[] { new Vector3(30, 0, 40), new Vector3(-60, 0, 80), new Vector3(90, 0, -30) }
                .Select((v, i) => Obj("MissionPoint" + i, managers, v).transform).ToArray();
            // The car points are every 13th child of the waypoint container: indices 0, 13, 26 and
            // 39. Children are made x-major, 11 per column, so index 13 is grid (-4,-3), or (-200,
            // 0, -150). The four points are (-250,-250), (-200,-150), (-150,-50) and (-100,50) in
            // x and z.
            var missions = Add<MissionManager>(Obj("Missions", managers), "missionPoints", missionPoints,
                "missionCarPoints", Enumerable.Range(0, 4).Select(i => roads.GetChild(i * 13).transform).ToArray(),
                "targetPrefabs", new[] { p.Car, p.Crate, p.Human }, "missionCamera", missionCamera);

            // Called after MissionManager and LoadingManager exist, since it wires buttons to both
            // of them.
            WireManagers(ui.transform, game, missions, loading);

            // Humans get a nearer spawn band, 15 to 120, than cars, 40 to 200. The waypoints
            // container is the same roads transform whose children carry the neighbour links.
            Add<TrafficManager>(Obj("Traffic", managers), "maxMovingCars", 8, "maxParkedCars", 4, "maxHumans", 8,
                "spawnDistanceMin", 40f, "spawnDistanceMax", 200f, "spawnHumanDistanceMin", 15f, "spawnHumanDistanceMax", 120f,
                "destroyDistance", 300f, "parkPlacesContainer", parkPlaces, "waypointsContainer", roads,
                "humanWaypointsContainer", humanWaypoints, "carPrefabs", new[] { p.Car }, "humanPrefabs", new[] { p.Human });
            Add<EnemyManager>(Obj("Enemies", managers), "helicopterPrefab", p.Helicopter, "truckPrefab", p.MilitaryTruck);

            var wanted = Obj("WantedLevel", managers);
            // Each tuple is passed to SpawnList as maxEnemiesInTime, spawnSpeed and the enemy
            // groups, in that order. There are ten entries, building SpawnList0 to SpawnList9. The
            // first two differ only in the maximum (0, then 2), and later entries add groups;
            // entry 8, for example, has three single-prefab groups.
            var levels = new[]
            {
                (0, 5f, new[] { new[] { p.Soldier } }),
                (2, 5f, new[] { new[] { p.Soldier } }),
                (3, 5f, new[] { new[] { p.Soldier, p.UziSoldier } }),
                (3, 5f, new[] { new[] { p.Soldier }, new[] { p.Transformer } }),
                (4, 4f, new[] { new[] { p.UziSoldier }, new[] { p.EnemyCar } }),
                (4, 4f, new[] { new[] { p.BazookaSoldier }, new[] { p.Transformer } }),
                (5, 4f, new[] { new[] { p.Soldier, p.UziSoldier }, new[] { p.Tank } }),
                (5, 3f, new[] { new[] { p.Transformer }, new[] { p.EnemyCar } }),
                (6, 3f, new[] { new[] { p.BazookaSoldier }, new[] { p.Tank }, new[] { p.Transformer } }),
                (6, 3f, new[] { new[] { p.UziSoldier }, new[] { p.Tank }, new[] { p.EnemyCar } }),
            };
            // Select's index names each object, so the lists array keeps the order of levels.
            var lists = levels.Select((l, i) => SpawnList(Obj("SpawnList" + i, wanted), l.Item1, l.Item2, l.Item3)).ToArray();
            Add<WantedLevelManager>(wanted, "spawnLists", lists, "spawnRangeMin", 40f, "spawnRadius", 50f);

            var props = Obj("Props");
            // Six hydrant positions. The first four lie within about 22 metres of the origin, near
            // the player's start at (0, 1.6, 8).
            var propPositions = new[] { new Vector3(5, 0, 12), new Vector3(-6, 0, 18), new Vector3(12, 0, -15), new Vector3(-20, 0, -8), new Vector3(180, 0, 180), new Vector3(-150, 0, 120) };
            for (int i = 0; i < propPositions.Length; i++)
            {
                var prop = Obj("Hydrant" + i, props, propPositions[i]);
                // Kinematic, so physics forces do not push the hydrant around.
                Add<Rigidbody>(prop).isKinematic = true;
                // A 0.6 by 1 by 0.6 box raised 0.5, so its base rests on the ground at y = 0.
                Box(prop, new Vector3(0, 0.5f, 0), new Vector3(0.6f, 1, 0.6f));
                Add<DestructableObject>(prop, "destructionPrefab", p.Debris, "destructSound", "Break");
            }
            Add<ObjectsManager>(Obj("Objects", managers), "activateDistance", 100f, "checkDistanceDelay", 2f);

            var crates = Obj("Crates");
            foreach (var position in new[] { new Vector3(-3, 0, 30), new Vector3(3, 0, 30) })
            {
                // Copies of the crate prefab from Prefabs. SetParent keeps world positions by
                // default, so the copies stay at (±3, 0, 30).
                Object.Instantiate(p.Crate, position, Quaternion.identity).transform.SetParent(crates.transform);
            }

            var pickups = Obj("Pickups");
            // Four pickup points at (±6, 0, ±6) named PickupPoint0 to 3, with the three cube
            // prefabs whose myType values are 0, 1 and 2 in Prefabs.
            Add<CubesManagers>(pickups, "spawnPoints", new[] { new Vector3(6, 0, 6), new Vector3(-6, 0, 6), new Vector3(6, 0, -6), new Vector3(-6, 0, -6) }
                .Select((v, i) => Obj("PickupPoint" + i, pickups, v).transform).ToArray(),
                "cubes", new[] { p.HpCube, p.ShieldCube, p.EnergyCube });

            // A child of the player 100 metres up, so it moves along with him.
            var radar = Obj("RadarCamera", player, new Vector3(0, 100, 0));
            Add<Camera>(radar);
            Add<RadarCamera>(radar, "playerController", playerController);
        }

        /// <summary>
        /// Adds a SpawnList with its two numbers, then fills its enemies field by reflection,
        /// because the element type is the nested non-public enemyList type. It makes an array of
        /// that type, creates one instance per group, sets each instance's prefabs and stores the
        /// array. GetNestedType is asked for non-public types only, so a rename or a change to
        /// public returns null and the next line throws.
        /// </summary>
        private static SpawnList SpawnList(GameObject go, int max, float speed, GameObject[][] groups)
        {
            var list = Add<SpawnList>(go, "maxEnemiesInTime", max, "spawnSpeed", speed);
            var groupType = typeof(SpawnList).GetNestedType("enemyList", System.Reflection.BindingFlags.NonPublic);
            // CreateInstance gives an array whose element type is the nested type itself rather
            // than object.
            var array = Array.CreateInstance(groupType, groups.Length);
            for (int i = 0; i < groups.Length; i++)
            {
                var group = Activator.CreateInstance(groupType);
                Set(group, "prefabs", groups[i]);
                array.SetValue(group, i);
            }
            Set(list, "enemies", array);
            return list;
        }

        /// <summary>A grid of road waypoints every Block metres, with brake zones along the main
        /// avenue, park places and sidewalk waypoints. Waypoints and zones are on the layer a car's
        /// look ahead skips, and the centre, where the player starts, has no waypoint: that look
        /// ahead finds the car's own body at the world origin, and stops the car near it.</summary>
        private static Transform BuildRoads(out Transform parkPlaces, out Transform humanWaypoints)
        {
            var roads = Obj("Waypoints").transform;
            // Keyed by grid index, so the neighbour links below are found by index lookup rather
            // than by distance.
            var grid = new Dictionary<(int, int), Waypoint>();
            for (int x = -5; x <= 5; x++)
            {
                for (int z = -5; z <= 5; z++)
                {
                    // With (0,0) skipped the grid has 120 waypoints, and the four points beside
                    // the centre get three neighbours each.
                    if (x == 0 && z == 0)
                    {
                        continue;
                    }
                    var go = Obj("Waypoint_" + x + "_" + z, roads, new Vector3(x * Block, 0, z * Block), layer: "Ignore Raycast");
                    var sphere = go.AddComponent<SphereCollider>();
                    sphere.isTrigger = true;
                    // A 2-metre trigger sphere centred 1 metre above the waypoint.
                    sphere.radius = 2f;
                    sphere.center = new Vector3(0, 1, 0);
                    grid[(x, z)] = Add<Waypoint>(go);
                }
            }
            foreach (var pair in grid)
            {
                var (x, z) = pair.Key;
                // Links go in the order +x, -x, +z, -z and keep only keys that exist: four inside
                // the grid, three on an edge or beside the centre, two at a corner. For example,
                // (5,5) links to (4,5) and then (5,4).
                pair.Value.neighbours = new[] { (x + 1, z), (x - 1, z), (x, z + 1), (x, z - 1) }
                    .Where(grid.ContainsKey).Select(k => grid[k]).ToArray();
            }
            var zones = Obj("BrakeZones");
            for (int z = -5; z <= 5; z++)
            {
                // Fourteen-metre square triggers along x = 0 from z = -250 to 250. Unlike the
                // waypoints, z = 0 is not skipped, so one zone sits at the origin.
                Box(Obj("BrakeZone" + z, zones, new Vector3(0, 0, z * Block), "BrakeZone", "Ignore Raycast"), new Vector3(0, 1, 0), new Vector3(14, 4, 14), true);
            }
            parkPlaces = Obj("ParkPlaces").transform;
            for (int i = 0; i < 12; i++)
            {
                // Two rows of six. i % 6 - 3 runs from -3 to 2, giving x = -142, -92, -42, 8, 58
                // and 108. i / 6 * 2 - 1 is -1 for i below 6 and 1 otherwise, giving z = -25 and
                // 75. For i = 7: x = (1-3)*50+8 = -92 and z = 50+25 = 75.
                Obj("ParkPlace" + i, parkPlaces, new Vector3((i % 6 - 3) * Block + 8, 0, (i / 6 * 2 - 1) * Block + 25));
            }
            humanWaypoints = Obj("HumanWaypoints").transform;
            for (int x = -3; x <= 3; x++)
            {
                for (int z = -3; z <= 3; z++)
                {
                    // A 7 by 7 grid of 49 sidewalk points, offset 8 metres on both axes from the
                    // road points and covering -142 to 158. Unlike road waypoints, these get no
                    // neighbour links here.
                    Add<HumanWaypoint>(Obj("Sidewalk_" + x + "_" + z, humanWaypoints, new Vector3(x * Block + 8, 0, z * Block + 8)));
                }
            }
            return roads;
        }

        /// <summary>
        /// Builds the walking player, his car, the cameras and the PlayerController that holds them
        /// all. It returns the player object and hands out the controller for BuildUi and the
        /// radar.
        /// </summary>
        private static GameObject BuildPlayer(Prefabs p, out PlayerController controller)
        {
            // One material per shop item, Skin1 to Skin6, with the count taken from
            // MenuScene.Items.
            var skins = Enumerable.Range(1, MenuScene.Items).Select(i => Material("Skin" + i)).ToArray();

            // The car starts at the origin, the grid centre that BuildRoads leaves without a
            // waypoint.
            var carObject = Obj("PlayerCar", (Transform)null, Vector3.zero, "Player", "Player");
            // Engine torque 3000, double the 1500 that Vehicle gives the other cars.
            Prefabs.CarBody(carObject, 3000f);
            // The ram trigger is a little larger than the 2 by 4.5 body box (2.4 by 5.2) and
            // shifted 0.3 forward.
            Box(Obj("RamTrigger", carObject, layer: "PlayerCarTrigger"), new Vector3(0, 0.75f, 0.3f), new Vector3(2.4f, 1.6f, 5.2f), true);
            var carRenderer = Add<MeshRenderer>(Obj("Body", carObject));
            Add<PlayerCar>(carObject, "rigid", carObject.GetComponent<Rigidbody>());

            // Starts 8 metres ahead of the car. y = 1.6 is half the 3.2 capsule height, so the
            // capsule's base touches the ground.
            var player = Obj("Player", (Transform)null, new Vector3(0, 1.6f, 8), "Player", "Player");
            var body = Add<Rigidbody>(player);
            body.mass = 100;
            // Frozen rotation keeps physics from tipping the capsule over.
            body.constraints = RigidbodyConstraints.FreezeRotation;
            var capsule = Add<CapsuleCollider>(player);
            capsule.height = 3.2f;
            var steps = Add<AudioSource>(player);
            steps.clip = Clip("Steps");
            steps.loop = true;
            // Loops but does not start by itself. It is handed to PlayerController below as
            // stepSource.
            steps.playOnAwake = false;

            var robot = Obj("Robot", player);
            var robotAnimator = Add<Animator>(robot);
            robotAnimator.AddClip("Kick", 0.5f, "OnAnimationKick", "OnAnimationEnd");
            robotAnimator.AddClip("Punch", 0.6f, "OnAnimationPunch", "OnAnimationEnd");
            robotAnimator.AddClip("Shoot", 0.3f, "OnAnimationShoot", "OnAnimationEnd");
            Add<AnimatorEventHandler>(robot);
            var robotRenderer = Add<SkinnedMeshRenderer>(robot);

            // Starts inactive, so the robot model is the one shown at first.
            var transforming = Obj("TransformingBot", player, active: false);
            var transformingAnimator = Add<Animator>(transforming);
            transformingAnimator.AddClip("CarMode", 1f, "BecameCar");
            transformingAnimator.AddClip("RobotMode", 1f, "BecameRobot");
            Add<AnimatorEventHandler>(transforming);

            var crosshairObject = Obj("CrosshairTrigger", player, layer: "Triggers");
            Add<Rigidbody>(crosshairObject).isKinematic = true;
            // An 8 by 4 by 30 trigger reaching from 1 to 31 metres in front of the player.
            Box(crosshairObject, new Vector3(0, 0, 16), new Vector3(8, 4, 30), true);
            var crosshair = Add<CrosshairTrigger>(crosshairObject);

            var gun = Obj("Gun", player, new Vector3(0.4f, 0.5f, 0.4f));
            var muzzle = Obj("Muzzle", gun, new Vector3(0, 0, 0.5f));
            // Damage 5 equals level 0 of gunPowerLevels below (5 + 2 * 0).
            var pistol = Add<Pistol>(gun, "isPlayersWeapon", true, "muzzlePrefab", p.Muzzle, "bulletHitPrefab", p.BulletHit, "tracePrefab", p.Trace,
                "muzzleTransform", muzzle.transform, "damage", 5, "rateOfFire", 2f, "fireRange", 100f, "capacity", 10, "storedAmmo", 100,
                "fireClipName", "Shot", "missfireClipName", "Missfire");

            var rig = Obj("CameraRig", (Transform)null, new Vector3(0, 1, 0));
            var walkCamera = Obj("WalkCamera", rig, new Vector3(0, 2, -5), "MainCamera");
            Add<Camera>(walkCamera);
            Add<CameraController>(rig, "player", player.transform);
            // The wall, death and car cameras start inactive. Apart from the walk camera tagged
            // MainCamera, only the radar camera added in Build starts active.
            var wallCamera = Obj("WallCamera", (Transform)null, Vector3.zero, active: false);
            Add<Camera>(wallCamera);
            var deathCameraObject = Obj("DeathCamera", (Transform)null, Vector3.zero, active: false);
            Add<Camera>(deathCameraObject);
            var deathCamera = Add<DeathCameraController>(deathCameraObject, "player", player.transform);
            var carCameraObject = Obj("CarCamera", (Transform)null, Vector3.zero, active: false);
            Add<Camera>(carCameraObject);
            var carCamera = Add<RCCCarCamera>(carCameraObject);

            // Level indices 0 to 10, so every stat below has eleven values from a linear formula.
            // Health 100 + 20 * l runs 100, 120, … 300, and speed 5 + 0.5 * l runs 5 to 10.
            var levels = Enumerable.Range(0, 11).ToArray();
            // The shoot mask inverts the six named layers, leaving every other layer for shots.
            controller = Add<PlayerController>(player,
                "cameraTransform", walkCamera.transform, "wallCameraTransform", wallCamera.transform, "deathCamera", deathCamera,
                "rccCamera", carCamera, "minX", 320f, "maxX", 60f, "ropeHeroObject", Obj("RopeHero", player),
                "jumpForce", 6f, "kickImpulse", 5f, "kickRadius", 1.5f, "crosshairTrigger", crosshair, "weapon", pistol,
                "shootLayerMask", (LayerMask)~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger", "TrafficTriggers", "Player", "Water"),
                "kickIcon", Sprite("Kick"), "capsuleCollider", capsule,
                "jumpWaveParticle", p.JumpWave, "punchWaveParticle", p.PunchWave,
                "robotBot", robot, "transformingBot", transforming, "transformingBotAnimator", transformingAnimator, "car", carObject,
                "robotMeshRenderer", robotRenderer, "carMeshRenderer", carRenderer, "skinMaterials", skins,
                "BurnedMaterial", Material("Burned"), "burnParticle", p.Burn,
                "healthLevels", levels.Select(l => 100 + 20 * l).ToArray(), "shieldLevels", levels.Select(l => 50 + 10 * l).ToArray(),
                "energyLevels", levels.Select(l => 100 + 20 * l).ToArray(), "gunPowerLevels", levels.Select(l => 5 + 2 * l).ToArray(),
                "kickPowerLevels", levels.Select(l => 25 + 5 * l).ToArray(), "punchPowerLevels", levels.Select(l => 25 + 5 * l).ToArray(),
                "jumpPowerLevels", levels.Select(l => 10 + 5 * l).ToArray(), "speedPowerLevels", levels.Select(l => 5f + 0.5f * l).ToArray(),
                "stepSource", steps);
            return player;
        }

        /// <summary>
        /// Builds the game canvas with the info panel, controls and every screen, then hands all
        /// widgets to UiManager in one Set at the end. The returned canvas is where Build and
        /// WireManagers later find panels by name.
        /// </summary>
        private static GameObject BuildUi(Prefabs p, PlayerController player)
        {
            var canvasObject = Obj("GameCanvas");
            var canvas = Add<Canvas>(canvasObject);
            var root = canvasObject.transform;
            // UiManager sits on its own root object, not under the canvas.
            var ui = Add<UiManager>(Obj("UiManager"));

            var info = Obj("InfoPanel", root).transform;
            var moneyText = Text("MoneyText", info, "0");
            var moneyAnimator = Add<Animator>(Obj("MoneyAnimation", info));
            var health = Image("HealthFill", info);
            var energy = Image("EnergyFill", info);
            var shield = Image("ShieldFill", info);
            var starOff = Sprite("StarOff");
            var starOn = Sprite("StarOn");
            // Nine images named Star1 to Star9, all starting with the off sprite. Both sprites
            // also go to UiManager.
            var stars = Enumerable.Range(1, 9).Select(i => Image("Star" + i, info, starOff)).ToArray();
            var hpLose = Obj("HpLoseSpawn", info).transform;
            var hpGain = Obj("HpGainSpawn", info).transform;
            var arrow = Obj("Arrow", info, active: false);
            Add<Arrow2D>(Obj("Arrow2D", arrow));
            // Created with no target or method. WireManagers later finds it by the path
            // InfoPanel/NewMissionButton and hooks it to GenerateMission.
            var newMission = Button("NewMissionButton", info, null, null);
            newMission.gameObject.SetActive(false);
            var glow = Image("Glow", newMission.transform);
            Add<BlinkImage>(newMission.gameObject, "go", glow.gameObject, "delay", 0.5f);
            // Map and pause get this UiManager handler and a second one from WireManagers. Shop
            // and weapon have only this one.
            var mapButton = Button("MapButton", info, ui, "ShowMapPanel", true);
            var pauseButton = Button("PauseButton", info, ui, "ShowPausePanel", true);
            var shopButton = Button("ShopButton", info, ui, "ShowShopPanel", true);
            var weaponButton = Button("WeaponButton", info, ui, "ShowWeaponPanel", true);

            var joyCanvas = Obj("JoyCanvas", root);
            var joystick = Add<Joystick>(Obj("Joystick", joyCanvas));
            var walking = Obj("WalkingControls", joyCanvas).transform;
            var cooldowns = new List<ButtonCooldown>();
            var attackNames = new[] { "KickButton", "PunchButton", "ShootButton" };
            var attackCooldowns = new[] { 1f, 3f, 0.5f };
            Button shoot = null;
            // When the loop ends, shoot holds the last button, ShootButton, which UiManager gets
            // as attackButton. The cooldowns are 1, 3 and 0.5 for kick, punch and shoot.
            for (int i = 0; i < 3; i++)
            {
                // Each attack button passes its index, 0, 1 or 2, to both
                // PlayerController.ButtonAttack and UiManager.AttackButton.
                var b = Button(attackNames[i], walking, player, "ButtonAttack", i);
                Wire(b, ui, "AttackButton", i);
                cooldowns.Add(Add<ButtonCooldown>(b.gameObject, "button", b, "image", Image("Cooldown", b.transform), "cooldown", attackCooldowns[i]));
                shoot = b;
            }
            Button("JumpButton", walking, player, "ButtonJump");
            Button("TransformButton", walking, player, "Transformating");
            // The use-car, rope and jetpack entries are bare objects with no Button, and UiManager
            // receives them as objects.
            var useCar = Obj("UseCarButton", walking);
            var rope = Obj("RopeButton", walking);
            var jetpack = Obj("JetpackButton", walking);
            var ammo = Text("AmmoText", walking);
            var weaponIcon = Image("WeaponIcon", walking);
            Set(joystick, "dragTouchId", -1);
            // Set here, after creation, because the player was built before the UI existed.
            Set(player, "joystick", joystick);

            var drivingCanvas = Obj("DrivingCanvas", root, active: false);
            var driving = Obj("DrivingControls", drivingCanvas);
            // A second TransformButton for the driving canvas. It calls the same Transformating
            // method as the walking one.
            Button("TransformButton", driving.transform, player, "Transformating");

            var crosshair = Image("Crosshair", root, Sprite("Crosshair"));
            var defaultCrosshair = Image("DefaultCrosshair", root, Sprite("Crosshair"));

            var missionPanel = Obj("MissionPanel", root, active: false);
            var missionTitle = Text("MissionTitle", missionPanel.transform);
            var mapPanel = Obj("MapPanel", root, active: false);
            var mapTitle = Text("MapMissionTitle", mapPanel.transform);
            var mapInfo = Obj("MapMissionInfo", mapPanel);
            // The close buttons call the same show methods as the open buttons, passing false
            // instead of true.
            var closeMap = Button("CloseMapButton", mapPanel.transform, ui, "ShowMapPanel", false);
            var shopPanel = Obj("ShopPanel", root, active: false);
            Button("CloseShopButton", shopPanel.transform, ui, "ShowShopPanel", false);
            var losePanel = Obj("LosePanel", root, active: false);
            var winPanel = Obj("WinPanel", root, active: false);
            var reward = Text("RewardText", winPanel.transform);
            var winContinue = Button("ContinueButton", winPanel.transform, ui, "ShowWinPanel", false);
            var pausePanel = Obj("PausePanel", root, active: false);
            var resume = Button("ResumeButton", pausePanel.transform, ui, "ShowPausePanel", false);
            var weaponPanel = Obj("WeaponPanel", root, active: false);
            Button("CloseWeaponButton", weaponPanel.transform, ui, "ShowWeaponPanel", false);
            // Its name and place must match the Find("LoadingPanel") in Build.
            var loadingPanel = Obj("LoadingPanel", root, active: false);
            Text("LoadingText", loadingPanel.transform, "Loading...");

            var tutorial = Add<Tutorial>(Obj("Tutorial", root));
            // Three inactive steps named TutorialStep1 to 3. Each gets a hint and an OK button
            // that passes its index, 0 to 2, to CompleteTutorial.
            var steps = Enumerable.Range(0, 3).Select(i => Obj("TutorialStep" + (i + 1), root, active: false)).ToArray();
            for (int i = 0; i < steps.Length; i++)
            {
                Text("Hint", steps[i].transform, new[] { "Move with the joystick", "Kick, punch and shoot", "Transform into a car" }[i]);
                Button("OkButton", steps[i].transform, tutorial, "CompleteTutorial", i);
            }
            Set(tutorial, "tutorials", steps);

            // This Set must come last, once every referenced widget exists. shoot is non-null here
            // only because the loop above ran.
            Set(ui, "walkingControlPanel", walking.gameObject, "drivingControlPanel", driving, "drivingCanvas", drivingCanvas,
                "joyCanvas", joyCanvas, "attackButton", shoot.gameObject, "useCarButton", useCar, "ropeButton", rope,
                "jetpackButton", jetpack, "crosshair", crosshair.gameObject, "defaultCrosshair", defaultCrosshair.gameObject,
                "canvas", canvas, "ammoText", ammo, "weaponIconImage", weaponIcon, "newMissionButton", newMission.gameObject,
                "arrow", arrow, "moneyText", moneyText, "moneyAnimator", moneyAnimator, "fillHealth", health,
                "fillEnergy", energy, "fillShield", shield, "floatingHpLoseTextSpawn", hpLose, "floatingHpGainTextSpawn", hpGain,
                "floatingHpLoseTextPrefab", p.HpLoseText, "floatingHpGainTextPrefab", p.HpGainText,
                "missionPanel", missionPanel, "missionTitle", missionTitle, "mapPanel", mapPanel, "mapMissionTitle", mapTitle,
                "mapMissionInfoPanel", mapInfo, "shopPanel", shopPanel, "shopButton", shopButton.gameObject, "losePanel", losePanel,
                "winPanel", winPanel, "rewardText", reward, "pausePanel", pausePanel, "weaponPanel", weaponPanel,
                "btnCooldowns", cooldowns.ToArray(), "starOffSprite", starOff, "starOnSprite", starOn, "starsImages", stars);
            return canvasObject;
        }

        /// <summary>Wires the screens' buttons whose handlers sit on the managers.</summary>
        private static void WireManagers(Transform ui, GameManager game, MissionManager missions, LoadingManager loading)
        {
            // The paths are relative to the canvas and must match the names BuildUi used. A wrong
            // path gives null, and GetComponent then throws.
            var newMission = ui.Find("InfoPanel/NewMissionButton").GetComponent<Button>();
            Wire(newMission, missions, "GenerateMission");
            Wire(ui.Find("InfoPanel/MapButton").GetComponent<Button>(), missions, "ButtonShowMap");
            Wire(ui.Find("MapPanel/CloseMapButton").GetComponent<Button>(), missions, "ButtonCloseMap");
            Wire(ui.Find("InfoPanel/PauseButton").GetComponent<Button>(), game, "SetPause", true);
            Wire(ui.Find("PausePanel/ResumeButton").GetComponent<Button>(), game, "SetPause", false);
            // Continue on the win screen closes the panel through its BuildUi handler and unpauses
            // through this one.
            Wire(ui.Find("WinPanel/ContinueButton").GetComponent<Button>(), game, "SetPause", false);
            var missionPanel = ui.Find("MissionPanel");
            // Accept and Cancel are created here because their handler, MissionManager, exists
            // only after BuildUi has run.
            Button("AcceptButton", missionPanel, missions, "ButtonAcceptMission");
            Button("CancelButton", missionPanel, missions, "ButtonCancelMission");
            var losePanel = ui.Find("LosePanel");
            // Restart loads the Game scene again by name. Both Menu buttons load Menu.
            Button("RestartButton", losePanel, loading, "LoadSceneAsync", "Game");
            Button("MenuButton", losePanel, loading, "LoadSceneAsync", "Menu");
            Button("MenuButton", ui.Find("PausePanel"), loading, "LoadSceneAsync", "Menu");
        }
    }
}
