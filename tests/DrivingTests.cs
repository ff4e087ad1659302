/*
 * Plays the Game scene through the Press and Run helpers and joystick axes, and checks the
 * player's robot and car. It covers the one-second transformation each way, where the car or robot
 * appears, which camera and controls show, the car's top speed and steering, ramming crates and
 * cars, and a car hitting the player's car. StartGame writes mission and upgrade PlayerPrefs
 * before loading the scene, then keeps PlayerController.instance in player. The axes live in the
 * static CrossPlatformInputManager, so the constructor and Dispose zero them, and no test starts
 * with another's input held.
 */
using System;
using System.Linq;
using Controllers;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player turning into his car and back, driving it with the joystick and ramming with it.
    /// </summary>
    public class DrivingTests : SceneTest, IDisposable
    {
        private PlayerController player;

        public DrivingTests()
        {
            Hold(0, 0);
        }

        /// <summary>
        /// The unqualified Dispose() below cannot reach this explicit implementation, so it calls
        /// the Dispose inherited from SceneTest rather than recursing.
        /// </summary>
        void IDisposable.Dispose()
        {
            Hold(0, 0);
            Dispose();
        }

        [Fact]
        public void TransformingWhileWalkingShowsTheCarWhereTheRobotStoodWithItsCameraAndControls()
        {
            // Walking with Horizontal 1 for 1.2 s and then resting 0.2 s moves the robot off its
            // spawn and lets it settle, so stood is a fresh place that the car must match.
            StartGame();
            Hold(0, 1);
            Run(1.2f);
            Hold(0, 0);
            Run(0.2f);
            var stood = Part("Robot").position;

            // The swap starts on the press itself: the robot is hidden and the TransformingBot
            // plays CarMode at once, while the car shows only after the 1.2 s run, at the robot's
            // x and z to two decimals.
            Press("PlayerController.Transformating");
            Assert.False(Part("Robot").gameObject.activeSelf);
            Assert.Equal("CarMode", Part("TransformingBot").GetComponent<Animator>().PlayingClip);
            Assert.Contains("transformation", AudioSource.Played);

            Run(1.2f);
            var car = Find<PlayerCar>().transform;
            Assert.Equal(PlayerController.State.Driving, player.CurrentState);
            Assert.False(Part("TransformingBot").gameObject.activeSelf);
            Assert.Equal(stood.x, car.position.x, 2);
            Assert.Equal(stood.z, car.position.z, 2);
            Assert.Equal("CarCamera", Camera.main.name);
            Assert.True(Shown("DrivingCanvas/DrivingControls"));
            Assert.False(Shown("JoyCanvas/WalkingControls"));
        }

        [Fact]
        public void TheCarDrivesByTheJoystickUpToFortyPlusFourTimesTheSpeedInKmh()
        {
            StartGame((7, 4));
            Transform();
            var car = Find<PlayerCar>().transform;
            var start = car.position;

            Hold(1, 0);
            Run(3);
            // Speed level 4 is a walking speed of 7, so the top speed is 40 + 4 * 7 = 68 km/h.
            Assert.InRange(car.GetComponent<Rigidbody>().velocity.magnitude * 3.6f, 65f, 70f);
            // The car must also cover over 35 units along its own heading in those 3 s, so the
            // speed comes from moving forward.
            Assert.True(Vector3.Dot(car.position - start, car.forward) > 35);

            // Full throttle with full Horizontal must turn the car within 0.5 s to a yaw between
            // 20 and 180 degrees, and while driving the player's transform sits exactly on the
            // car.
            Hold(1, 1);
            Run(0.5f);
            Assert.InRange(car.eulerAngles.y, 20f, 180f);
            Assert.Equal(car.position, player.transform.position);
        }

        [Fact]
        public void TransformingWhileDrivingBringsTheRobotBackUprightWhereTheCarStopped()
        {
            StartGame();
            Transform();
            var car = Find<PlayerCar>().transform;
            // Throttle with half steering for 1.5 s, then released, so the car is moving and
            // turned when the button is pressed.
            Hold(1, 0.5f);
            Run(1.5f);
            Hold(0, 0);

            Press("PlayerController.Transformating");
            Assert.False(car.gameObject.activeSelf);
            Assert.Equal("RobotMode", Part("TransformingBot").GetComponent<Animator>().PlayingClip);
            // Position and heading are read at the press, and the robot must come back there,
            // upright, with the same yaw, even though the car had turned.
            var stopped = car.position;
            var heading = car.eulerAngles.y;

            Run(1.2f);
            Assert.Equal(PlayerController.State.Walking, player.CurrentState);
            Assert.True(Part("Robot").gameObject.activeSelf);
            Assert.Equal(stopped.x, player.transform.position.x, 2);
            Assert.Equal(stopped.z, player.transform.position.z, 2);
            Assert.Equal(0f, Vector3.Angle(player.transform.up, Vector3.up), 2);
            Assert.Equal(0f, Mathf.DeltaAngle(heading, player.transform.eulerAngles.y), 2);
            Assert.Equal("WalkCamera", Camera.main.name);
            Assert.True(Shown("JoyCanvas/WalkingControls"));
            Assert.False(Shown("DrivingCanvas/DrivingControls"));

            // The car comes back at rest where the robot stands, and does not run it over.
            Transform();
            var velocity = car.GetComponent<Rigidbody>().velocity;
            Assert.Equal(0f, new Vector3(velocity.x, 0, velocity.z).magnitude, 1);
            Assert.Equal(player.ShieldMax, player.Shield);
        }

        [Fact]
        public void RammingACrateFastHitsItWithTheKickDamage()
        {
            // Kick level 1 deals 30, a crate's whole health; level 0 would leave it standing.
            StartGame((4, 1));
            // Takes the crate with the largest x. The robot walks with Horizontal 1, one frame at
            // a time for up to 90 frames, until its x reaches the crate's, then stops and becomes
            // the car, which must break the crate within 3 s of full throttle.
            var crate = UnityEngine.Object.FindObjectsOfType<CrateController>().OrderBy(c => c.transform.position.x).Last().transform;
            var target = crate.position;
            Hold(0, 1);
            for (int i = 0; i < 90 && player.transform.position.x < target.x; i++)
            {
                Run(Example.Program.FrameTime);
            }
            Hold(0, 0);
            Run(0.2f);
            Transform();

            Hold(1, 0);
            Run(3);
            Assert.True(crate == null);
            Assert.Contains("Break", AudioSource.Played);
        }

        [Fact]
        public void RammingAVehicleGivesItOnlyAUnitPush()
        {
            StartGame();
            Transform();
            var car = Find<PlayerCar>().transform;
            // A parked car is set 20 units straight ahead, facing the same way and at rest.
            var other = ParkedCar(car.position + car.forward * 20, car.rotation, Vector3.zero);

            Hold(1, 0);
            // Runs frame by frame until the KickCar sound plays, for at most 100 frames. The ram
            // must happen above 10 units per second, yet the other car must get only 0.5 to 4
            // along the player's heading.
            for (int i = 0; i < 100 && !AudioSource.Played.Contains("KickCar"); i++)
            {
                Run(Example.Program.FrameTime);
            }
            Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude > 10);
            Assert.InRange(Vector3.Dot(other.velocity, car.forward), 0.5f, 4f);
        }

        [Fact]
        public void ACarRunningIntoTheStandingCarHurtsThePlayerAndIsNotRammedBack()
        {
            StartGame();
            Transform();
            var car = Find<PlayerCar>().transform;
            // It brakes to a stop inside the car, before it could reach the robot's body fast.
            ParkedCar(car.position - car.forward * 9, car.rotation, car.forward * 8);

            // After 2 s the shield must have taken the hit while health stays full, and no KickCar
            // sound means the player's car did not ram back.
            Run(2);
            Assert.True(player.Shield < player.ShieldMax);
            Assert.Equal(player.HealthMax, player.Health);
            Assert.DoesNotContain("KickCar", AudioSource.Played);
        }

        /// <summary>The Game scene with the first mission done, so no offer pauses it, and upgrades.</summary>
        private void StartGame(params (int slot, int level)[] upgrades)
        {
            // Each pair becomes a key made of Item0Upgrade and the slot, so (7, 4) writes
            // Item0Upgrade7 = 4.
            PlayerPrefs.SetInt("CurrentMission", 1);
            foreach (var (slot, level) in upgrades)
            {
                PlayerPrefs.SetInt("Item0Upgrade" + slot, level);
            }
            LoadGame();
            player = PlayerController.instance;
        }

        private static void Hold(float vertical, float horizontal)
        {
            CrossPlatformInputManager.SetAxis("Vertical", vertical);
            CrossPlatformInputManager.SetAxis("Horizontal", horizontal);
        }

        /// <summary>Presses the transform button and lets its one-second clip end.</summary>
        private static void Transform()
        {
            Press("PlayerController.Transformating");
            Run(1.2f);
        }

        private Transform Part(string name)
        {
            // Goes through Transform.Find, so a nested path with '/' works too, and a missing
            // child gives null.
            return player.transform.Find(name);
        }

        private static bool Shown(string path)
        {
            // Reads activeInHierarchy, so a panel counts as hidden when it or any parent is
            // inactive. A wrong path makes Find return null, and .gameObject then throws.
            return Find<Canvas>().transform.Find(path).gameObject.activeInHierarchy;
        }

        /// <summary>One of the traffic's parked cars (standing, no torque on its wheels), moved.</summary>
        private static Rigidbody ParkedCar(Vector3 position, Quaternion rotation, Vector3 velocity)
        {
            // Picks the first RCC car that also has a CarController, is slower than 0.1 (squared
            // speed under 0.01) and has no motor torque on its rear-left wheel. It then moves that
            // car and gives it the velocity. First throws if no car matches.
            var other = UnityEngine.Object.FindObjectsOfType<RCCCarControllerV2>().First(c => c.GetComponent<CarController>() != null
                && c.GetComponent<Rigidbody>().velocity.sqrMagnitude < 0.01f && c.RearLeftWheelCollider.motorTorque == 0);
            other.transform.position = position;
            other.transform.rotation = rotation;
            var body = other.GetComponent<Rigidbody>();
            body.velocity = velocity;
            return body;
        }
    }
}
