/*
 * Exercises the weapons on live prefabs in the Game scene: ammo bookkeeping, fire rate and
 * misfire, muzzle, tracer and impact effects, the Uzi burst, rocket flight and range, the tank's
 * explosion, and Explosion.Explode's damage, push and player sparing. Each test loads the game
 * past the first mission so no offer stops time. It then spawns prefabs found through the scene's
 * spawn lists and mission targets and runs a tenth of a second so they start. Effects are counted
 * by their "(Clone)" names, and weapons are fired directly or through the player's attack handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using Weapons;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class WeaponTests : SceneTest
    {
        /// <summary>
        /// A far point up and behind the test area, used as an aim that hits nothing, so a shot
        /// shows a muzzle flash and a tracer but no impact.
        /// </summary>
        private static readonly Vector3 Sky = new Vector3(0, 40, -200);

        [Fact]
        public void AWeaponLoadsFromStorageAtStartTopsUpReplacesAndTakesAmmo()
        {
            LoadQuietGame();
            var pistol = Find<PlayerController>().GetComponentInChildren<Pistol>();
            // The pistol starts with 10 loaded and 90 stored.
            Assert.Equal((10, 90), (pistol.LoadedAmmo, pistol.StoredAmmo));

            Press("PlayerController.ButtonAttack", "2");
            Run(0.4f);
            Assert.Equal(9, pistol.LoadedAmmo);

            // Reload(true) tops the magazine up from storage, taking back the 1 spent round. Plain
            // Reload takes a full 10 from storage even with a full magazine, so 89 becomes 79.
            // AddAmmo adds to storage only.
            pistol.Reload(true);
            Assert.Equal((10, 89), (pistol.LoadedAmmo, pistol.StoredAmmo));
            pistol.Reload();
            Assert.Equal((10, 79), (pistol.LoadedAmmo, pistol.StoredAmmo));
            pistol.AddAmmo(25);
            Assert.Equal((10, 104), (pistol.LoadedAmmo, pistol.StoredAmmo));
        }

        [Fact]
        public void FireWaitsOneOverRateOfFireAndAnEmptyMagazineMisfiresAndCoolsDown()
        {
            LoadQuietGame();
            var bazooka = Spawn("BazookaSoldier", new Vector3(0, 0, -60)).GetComponentInChildren<Bazooka>();

            // The bazooka holds one round. At 3.2 s after firing, the wait of one over its rate of
            // fire has not passed, so Fire returns false silently. By 3.4 s it has passed, and the
            // empty magazine misfires, plays "Missfire" and starts a cooldown that clears
            // CanShoot.
            Assert.True(bazooka.Fire(Sky, false, Vector3.zero));
            Run(3.2f);
            Assert.False(bazooka.Fire(Sky, false, Vector3.zero));
            Assert.DoesNotContain("Missfire", AudioSource.Played);

            Run(0.2f);
            Assert.False(bazooka.Fire(Sky, false, Vector3.zero));
            Assert.Equal(0, bazooka.LoadedAmmo);
            Assert.Contains("Missfire", AudioSource.Played);
            Assert.False(bazooka.CanShoot);
        }

        [Fact]
        public void PistolAndLaserSpendARoundAndShowMuzzleTracerAndAnImpactOnAHit()
        {
            LoadQuietGame();
            var laser = Spawn("Transformer", new Vector3(0, 0, -60)).GetComponentInChildren<Laser>();
            var muzzle = laser.transform.Find("Muzzle");
            // Aimed at Sky, the laser spends one of its 30 rounds. It shows one muzzle flash
            // parented to its Muzzle and one tracer, but no impact.
            Assert.True(laser.Fire(Sky, false, Vector3.zero));
            Assert.Equal(29, laser.LoadedAmmo);
            Assert.Equal((1, 1, 0), (Count("MuzzleFlash"), Count("Trace"), Count("BulletHit")));
            Assert.Equal(muzzle, Clones("MuzzleFlash").Single().transform.parent);
            // Half a second clears these effects before the player's own shot. That shot does hit,
            // so it adds an impact and one "Shot" sound.
            Run(0.5f);

            var pistol = Find<PlayerController>().GetComponentInChildren<Pistol>();
            var shots = AudioSource.Played.Count(n => n == "Shot");
            Press("PlayerController.ButtonAttack", "2");
            Run(0.4f);
            Assert.Equal(9, pistol.LoadedAmmo);
            Assert.Equal((1, 1, 1), (Count("MuzzleFlash"), Count("Trace"), Count("BulletHit")));
            Assert.Equal(shots + 1, AudioSource.Played.Count(n => n == "Shot"));
        }

        [Fact]
        public void UziFiresABurstOfFiveRoundsATenthOfASecondApart()
        {
            LoadQuietGame();
            var uzi = Spawn("UziSoldier", new Vector3(0, 0, -60)).GetComponentInChildren<Uzi>();
            var times = new List<float>();
            var shots = AudioSource.Played.Count(n => n == "Shot");

            // Fire returns at once with the ammo already at 25. The loop then watches each frame,
            // records the time of each new "Shot", and checks that every shot has its impact by
            // that frame.
            Assert.True(uzi.Fire(Sky, true, Vector3.up));
            Assert.Equal(25, uzi.LoadedAmmo);
            for (float t = 0; t < 0.7f; t += Program.FrameTime)
            {
                var now = AudioSource.Played.Count(n => n == "Shot");
                if (now > shots)
                {
                    times.Add(Time.time);
                }
                shots = now;
                Assert.Equal(times.Count, Count("BulletHit"));
                Run(Program.FrameTime);
            }
            Assert.Equal(5, times.Count);
            // Expects five shots 0.1 s apart, allowing up to one frame late. With the 1/30 s frame
            // implied by 60 m/s tracers moving 2 m per frame, 0.1 + 0.033 gives the 0.134 bound.
            Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 0.099f, 0.134f));
        }

        [Fact]
        public void BazookaLaunchesItsRocketThatExplodesOnContactOrVanishesAfterItsRange()
        {
            LoadQuietGame();
            var crate = Spawn("Crate", new Vector3(25, 0, -75));
            SceneBuilder.Box(crate, new Vector3(0, 0.5f, 0), Vector3.one);
            var target = crate.transform.position + Vector3.up * 0.5f;
            // A yaw of -18.4 points from (30, -90) toward the crate at (25, -75): atan2(-5, 15) ≈
            // -18.4°.
            var shooter = Spawn("BazookaSoldier", new Vector3(30, 0, -90), -18.4f).GetComponentInChildren<Bazooka>();
            var spawn = shooter.transform.Find("RocketSpawn");
            // Before firing, the rocket sits as a child at RocketSpawn, and Fire detaches it.
            var rocket = spawn.GetComponentInChildren<Rocket>();
            Assert.Equal(spawn.position, rocket.transform.position);
            // The stray soldier fires upward into open space, so its rocket meets nothing.
            var stray = Spawn("BazookaSoldier", new Vector3(-125, 0, -125), 45).GetComponentInChildren<Bazooka>();
            var strayRocket = stray.GetComponentInChildren<Rocket>();

            var launch = spawn.position;
            Assert.True(shooter.Fire(target, true, Vector3.back));
            Assert.True(stray.Fire(new Vector3(-85, 50, -85), false, Vector3.zero));
            Assert.Null(rocket.transform.parent);
            Run(0.2f);
            Assert.True((rocket.transform.position - launch).magnitude > 0.3f);
            // By 1.4 s the rocket has hit the crate. Both are destroyed, and one explosion appears
            // within 1 m of the aimed point.
            Run(1.2f);
            Assert.True(rocket == null);
            Assert.True(crate == null);
            Assert.InRange((Clones("Explosion").Single().transform.position - target).magnitude, 0f, 1f);

            // The stray rocket still exists 4.8 s after launch (0.2 + 1.2 + 3.4) and is gone by
            // 5.1 s, when its range runs out.
            Run(3.4f);
            Assert.True(strayRocket != null);
            Run(0.3f);
            Assert.True(strayRocket == null);

            // Reload places a new rocket at RocketSpawn.
            shooter.Reload();
            Assert.Equal(spawn.position, spawn.GetComponentInChildren<Rocket>().transform.position);
        }

        [Fact]
        public void TankShotIsAnExplosionOfRadiusFiveAtTheHitPoint()
        {
            LoadQuietGame();
            var crates = Object.FindObjectsOfType<CrateController>().OrderBy(c => c.transform.position.x).ToArray();
            var tank = Spawn("Tank", new Vector3(-40, 0, 60)).GetComponentInChildren<TankWeapon>();

            // Aimed 3 m in front of the middle crate, the shell makes one explosion and spends one
            // round, leaving 99. The middle crate drops to 18, while the lowest-x crate keeps 30
            // outside the radius of five.
            Assert.True(tank.Fire(crates[1].transform.position + new Vector3(0, 0, -3), true, Vector3.up));
            Assert.Equal(1, Count("Explosion"));
            Assert.Equal(99, tank.LoadedAmmo);
            Assert.Equal("18", Program.Health(crates[1].gameObject));
            Assert.Equal("30", Program.Health(crates[0].gameObject));
        }

        [Fact]
        public void TracersFlyForwardAtSixtyMetresASecondUntilRemoved()
        {
            LoadQuietGame();
            var pistol = Find<PlayerController>().GetComponentInChildren<Pistol>();
            pistol.Fire(pistol.transform.position + new Vector3(10, 5, 40), false, Vector3.zero);
            var trace = Clones("Trace").Single();
            var start = trace.transform.position;

            Run(Program.FrameTime);
            var moved = trace.transform.position - start;
            Assert.Equal(2f, moved.magnitude, 3);
            Assert.True(Vector3.Angle(moved, trace.transform.forward) < 0.1f);
            Run(0.35f);
            Assert.True(trace == null);
        }

        [Fact]
        public void ExplosionHitsEveryHitableInRangeWithSquaredFalloffAndCanSpareThePlayer()
        {
            LoadQuietGame();
            var prefab = (GameObject)SceneBuilder.Get(ScenePrefab("Tank").GetComponentInChildren<TankWeapon>(), "explosionPrefab");
            var crates = Object.FindObjectsOfType<CrateController>().OrderBy(c => c.transform.position.x).ToArray();
            var center = crates[1].transform.position + new Vector3(0, 0, -4);
            var player = Find<PlayerController>();
            var mask = ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger");

            // The centre is 4 m in front of the middle crate, which falls from 30 to 15. With
            // squared falloff over 8 m, that is 20 × (1 − (4/8)²) = 15.
            Explosion.Explode(prefab, center, 8, 20, 4, mask);
            Assert.Equal("15", Program.Health(crates[1].gameObject));
            Assert.Equal("27", Program.Health(crates[0].gameObject));
            // The push points away from the centre, along +z.
            Assert.Equal(new Vector3(0, 0, 3), crates[1].GetComponent<Rigidbody>().velocity);

            // With the spare flag set, the player's shield is untouched. Without it, the player at
            // the centre loses the full 20.
            Explosion.Explode(prefab, player.transform.position, 3, 20, 4, mask, true);
            Assert.Equal(player.ShieldMax, player.Shield);
            Explosion.Explode(prefab, player.transform.position, 3, 20, 4, mask);
            Assert.Equal(player.ShieldMax - 20, player.Shield);

            var sounds = AudioSource.Played.Count(n => n == "Explosion");
            // Explosion effects and their sounds appear on the next frame, one per call so far
            // including the spared one, and are gone within a second.
            Run(Program.FrameTime);
            Assert.Equal(3, Count("Explosion"));
            Assert.Equal(sounds + 3, AudioSource.Played.Count(n => n == "Explosion"));
            Run(1f);
            Assert.Equal(0, Count("Explosion"));

            var car = Spawn("Car", center + new Vector3(20, 0, 0));
            // A car at the centre also takes the full 20 and is left at 80.
            Explosion.Explode(prefab, car.transform.position, 3, 20, 4, mask);
            Assert.Equal("80", Program.Health(car));
            // A point 1.4 m in front of the first crate lies outside a radius of 1.2, so its
            // health stays 27.
            Explosion.Explode(prefab, crates[0].transform.position + new Vector3(0, 0, -1.4f), 1.2f, 20, 4, mask);
            Assert.Equal("27", Program.Health(crates[0].gameObject));
        }

        /// <summary>The Game scene after the first mission, so no mission offer stops time.</summary>
        private static void LoadQuietGame()
        {
            PlayerPrefs.SetInt("CurrentMission", 1);
            LoadGame();
        }

        /// <summary>A prefab of the scene, placed and started.</summary>
        private static GameObject Spawn(string name, Vector3 position, float yaw = 0)
        {
            // After Instantiate, a tenth of a second runs so the prefab's start-up happens before
            // the test uses it.
            var go = Object.Instantiate(ScenePrefab(name), position, Quaternion.Euler(0, yaw, 0));
            Run(0.1f);
            return go;
        }

        /// <summary>A prefab kept by the wanted level's spawn lists or the missions' targets.</summary>
        private static GameObject ScenePrefab(string name)
        {
            // Gathers prefabs through reflection from every SpawnList's private enemy groups and
            // from the MissionManager's targets. First throws if no prefab has the name.
            var prefabs = Object.FindObjectsOfType<SpawnList>()
                .SelectMany(list => ((Array)SceneBuilder.Get(list, "enemies")).Cast<object>())
                .SelectMany(group => (GameObject[])SceneBuilder.Get(group, "prefabs"))
                .Concat((GameObject[])SceneBuilder.Get(Find<MissionManager>(), "targetPrefabs"));
            return prefabs.First(p => p.name == name);
        }

        private static GameObject[] Clones(string name)
        {
            // Instantiate names copies with a "(Clone)" suffix, so this matches only placed
            // instances, not the prefabs.
            return Object.FindObjectsOfType<GameObject>().Where(g => g.name == name + "(Clone)").ToArray();
        }

        private static int Count(string name)
        {
            return Clones(name).Length;
        }
    }
}
