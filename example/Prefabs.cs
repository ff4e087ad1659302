/*
 * Builds the prefab objects that the Game scene hands to its managers: effects, floating texts,
 * pickups, a rocket, vehicles, a pedestrian, a crate and enemies. The constructor's order matters
 * because later prefabs take earlier ones. Vehicles take Explosion and Fire, crates take Debris,
 * and soldiers take Muzzle, BulletHit, Trace and Rocket. The military truck takes Soldier,
 * UziSoldier and ArmyTruck. CarBody is public and static, so GameScene builds the player's car on
 * the same body.
 */
using System;
using System.Linq;
using Controllers;
using UnityEngine;
using UnityEngine.AI;
using Weapons;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// Placeholder prefabs that the Game scene's scripts spawn: made of the project's own classes
    /// and the stand-ins, with a blank look.
    /// </summary>
    public class Prefabs
    {
        public GameObject Explosion, Fire, Muzzle, BulletHit, Trace, Debris, JumpWave, PunchWave, Burn;
        public GameObject HpLoseText, HpGainText;
        public GameObject HpCube, ShieldCube, EnergyCube;
        public GameObject Car, ArmyTruck, Human, Crate;
        public GameObject Soldier, UziSoldier, BazookaSoldier, Transformer, Tank, EnemyCar, Helicopter, MilitaryTruck, Rocket;
        /// <summary>
        /// One material shared by the vehicle, tank, helicopter and military truck prefabs.
        /// </summary>
        public Material Destroyed = Material("Destroyed");

        public Prefabs()
        {
            Explosion = Effect("Explosion", "Explosion", 1f);
            Fire = Effect("Fire");
            Muzzle = Effect("MuzzleFlash");
            BulletHit = Effect("BulletHit");
            Trace = Effect("Trace");
            // Trace also gets ProjectileFly, which no other effect has.
            Add<ProjectileFly>(Trace);
            Debris = Effect("Debris");
            // Both waves use the KickCar sound with a destroy delay of 1.
            JumpWave = Effect("JumpWave", "KickCar", 1f);
            PunchWave = Effect("PunchWave", "KickCar", 1f);
            Burn = Effect("Burn");
            HpLoseText = FloatingText("HpLoseText");
            HpGainText = FloatingText("HpGainText");
            HpCube = Pickup("HpCube", 0);
            ShieldCube = Pickup("ShieldCube", 1);
            EnergyCube = Pickup("EnergyCube", 2);
            // Built before the soldiers because the bazooka soldier's weapon takes it.
            Rocket = MakeRocket();

            // Car and ArmyTruck are built the same way, differing only in name and body material.
            Car = Vehicle("Car", typeof(CarController), "Vehicle", "Car");
            ArmyTruck = Vehicle("ArmyTruck", typeof(CarController), "Vehicle", "Car");
            EnemyCar = Vehicle("EnemyCar", typeof(CarEnemy), "Vehicle", "Enemy");
            // Set after Vehicle, so healthMax 50 overrides the 100 that Vehicle gave.
            Set(EnemyCar.GetComponent<CarEnemy>(), "healthMax", 50, "damageOnCollision", 30, "maxSpeed", 12f);
            // Vehicle casts the controller to CarController, so Tank must derive from it or the
            // cast throws.
            Tank = Vehicle("Tank", typeof(Tank), "Vehicle", "Enemy");
            var turret = Obj("Turret", Tank, new Vector3(0, 0.5f, 0));
            var tankWeapon = Add<TankWeapon>(turret, "explosionPrefab", Explosion, "damage", 20, "rateOfFire", 0.5f, "fireRange", 40f,
                "capacity", 100, "storedAmmo", 1000, "fireClipName", "Shot", "missfireClipName", "Missfire", "muzzleTransform", turret.transform);
            Set(Tank.GetComponent<Tank>(), "tankWeaponTransform", turret.transform, "tankWeapon", tankWeapon, "healthMax", 300);
            // Mass 5000 and torque 8000 replace CarBody's 1000 and Vehicle's 1500.
            Tank.GetComponent<Rigidbody>().mass = 5000;
            Tank.GetComponent<RCCCarControllerV2>().engineTorque = 8000;

            Human = MakeHuman();
            Crate = MakeCrate("Crate");

            Soldier = MakeSoldier("Soldier", typeof(SoldierController), typeof(Pistol));
            UziSoldier = MakeSoldier("UziSoldier", typeof(SoldierController), typeof(Uzi));
            BazookaSoldier = MakeSoldier("BazookaSoldier", typeof(SoldierController), typeof(Bazooka));
            Transformer = MakeSoldier("Transformer", typeof(TransformerController), typeof(Laser));
            Helicopter = MakeHelicopter();
            MilitaryTruck = MakeMilitaryTruck();
        }

        /// <summary>
        /// Adds Explode only when a sound is given, with life as destroyDelay. Fire, Muzzle,
        /// BulletHit, Trace, Debris and Burn get none.
        /// </summary>
        private static GameObject Effect(string name, string sound = null, float life = 0f)
        {
            var go = Prefab(name);
            if (sound != null)
            {
                Add<Explode>(go, "soundName", sound, "destroyDelay", life);
            }
            return go;
        }

        private static GameObject FloatingText(string name)
        {
            var go = Prefab(name);
            Add<FloatingText>(go, "speed", 50f, "lifetime", 1f);
            Text("Text", go.transform);
            return go;
        }

        private static GameObject Pickup(string name, int type)
        {
            var go = Prefab(name, null, "Triggers");
            Box(go, new Vector3(0, 0.5f, 0), Vector3.one, true);
            Add<Cube>(go, "myType", type);
            return go;
        }

        private GameObject MakeRocket()
        {
            // Gravity is off, and its 0.3-radius sphere is a trigger.
            var go = Prefab("Rocket", null, "Triggers");
            var body = Add<Rigidbody>(go);
            body.useGravity = false;
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.GetComponent<SphereCollider>().radius = 0.3f;
            // The afterburner child starts inactive.
            Add<Rocket>(go, "speed", 30f, "damage", 100f, "impulse", 15f, "afterburnerEffect", Obj("Afterburner", go, active: false),
                "explodePrefab", Explosion, "damageRadius", 5f);
            return go;
        }

        /// <summary>A car body with its wheels, centre of mass, trigger and map icon.</summary>
        private GameObject Vehicle(string name, Type controller, string tag, string layer)
        {
            var go = Prefab(name, tag, layer);
            CarBody(go, 1500f);
            Box(Obj("HitTrigger", go, layer: "TrafficTriggers"), new Vector3(0, 0.75f, 0.3f), new Vector3(2.2f, 1.6f, 5f), true);
            Add<MeshRenderer>(Obj("Body", go), "sharedMaterial", Material(name));
            // A null controller leaves a bare body with no map icon, health or car controller. The
            // military truck relies on this before adding its own controller.
            if (controller != null)
            {
                var icon = Obj("MapIcon", go, new Vector3(0, 10, 0), active: false);
                Add<MapPoint>(icon, "staticX", 90f);
                var car = (CarController)go.AddComponent(controller);
                Set(car, "healthMax", 100, "explodePrefab", Explosion, "firePrefab", Fire, "destroyedMaterial", Destroyed,
                    "mapIconTarget", icon, "explodeAfterBurnDelayMin", 1f, "explodeAfterBurnDelayMax", 2f, "removeAfterDestroyDelay", 10f);
            }
            return go;
        }

        /// <summary>A car's body: its solid box, centre of mass, four wheels and the car controller.</summary>
        public static RCCCarControllerV2 CarBody(GameObject go, float engineTorque)
        {
            // Mass 1000 for every car body. Callers change it afterwards where needed, as the tank
            // does.
            Add<Rigidbody>(go).mass = 1000;
            Box(go, new Vector3(0, 0.75f, 0), new Vector3(2, 1.5f, 4.5f));
            var com = Obj("COM", go, new Vector3(0, 0.5f, 0));
            var colliders = Obj("WheelColliders", go);
            var models = Obj("WheelModels", go);
            var names = new[] { "FrontLeft", "FrontRight", "RearLeft", "RearRight" };
            // The wheels sit 1.6 apart side to side and 2.8 front to back, at 0.4 height, inside
            // the 2 by 4.5 body box.
            var positions = new[] { new Vector3(-0.8f, 0.4f, 1.4f), new Vector3(0.8f, 0.4f, 1.4f), new Vector3(-0.8f, 0.4f, -1.4f), new Vector3(0.8f, 0.4f, -1.4f) };
            var wheels = names.Select((n, i) => Add<WheelCollider>(Obj(n, colliders, positions[i]))).ToArray();
            var wheelModels = names.Select((n, i) => Obj(n, models, positions[i]).transform).ToArray();
            // names, wheels and wheelModels share index order: 0 front left, 1 front right, 2 rear
            // left, 3 rear right.
            return Add<RCCCarControllerV2>(go,
                "FrontLeftWheelCollider", wheels[0], "FrontRightWheelCollider", wheels[1],
                "RearLeftWheelCollider", wheels[2], "RearRightWheelCollider", wheels[3],
                "FrontLeftWheelTransform", wheelModels[0], "FrontRightWheelTransform", wheelModels[1],
                "RearLeftWheelTransform", wheelModels[2], "RearRightWheelTransform", wheelModels[3],
                "COM", com.transform, "engineTorque", engineTorque, "brake", 3000f);
        }

        private GameObject MakeHuman()
        {
            var go = Prefab("Pedestrian", "Human", "Human");
            var icon = Obj("MapIcon", go, new Vector3(0, 10, 0), active: false);
            Add<HumanController>(go, "healthMax", 10, "reward", 10, "mapIconTarget", icon);
            // No Rigidbody is added in this method, so one must already be on the object at this
            // point or GetComponent returns null.
            go.GetComponent<Rigidbody>().mass = 70;
            go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 1, 0);
            Add<SkinnedMeshRenderer>(Obj("Model", go), "sharedMaterial", Material("Pedestrian"));
            return go;
        }

        private GameObject MakeCrate(string name)
        {
            var go = Prefab(name, null, "Default");
            Add<Rigidbody>(go).mass = 20;
            Box(go, new Vector3(0, 0.5f, 0), Vector3.one);
            var icon = Obj("MapIcon", go, new Vector3(0, 10, 0), active: false);
            Add<CrateController>(go, "healthMax", 30, "destructionPrefab", Debris, "destructSound", "Break", "mapIconTarget", icon);
            Add<MeshRenderer>(Obj("Model", go), "sharedMaterial", Material("Crate"));
            return go;
        }

        /// <summary>A soldier or transformer: agent, kinematic body, model with its clips, weapon.</summary>
        private GameObject MakeSoldier(string name, Type controller, Type weaponType)
        {
            var go = Prefab(name, "Enemy", "Enemy");
            var body = Add<Rigidbody>(go);
            // The body is kinematic while a NavMeshAgent is added below.
            body.isKinematic = true;
            body.mass = 80;
            body.constraints = RigidbodyConstraints.FreezeRotation;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 1, 0);
            Add<NavMeshAgent>(go, "speed", 3.5f);
            var model = Obj("Model", go);
            var animator = Add<Animator>(model);
            animator.AddClip("Hit", 0.5f, "OnAnimationEnd");
            animator.AddClip("DeathBack", 1.5f, "OnAnimationEnd");
            animator.BlockClip("DeathBack", "IsDead");
            animator.AddClip("IsDead", 1f);
            animator.AddClip("AttackingMelee", 1f, "OnAnimationKick");
            Add<BotAnimatorEventHandler>(model);
            Add<SkinnedMeshRenderer>(model, "sharedMaterial", Material(name));
            var weaponObject = Obj("Weapon", go, new Vector3(0.3f, 1.4f, 0.3f));
            var muzzle = Obj("Muzzle", weaponObject, new Vector3(0, 0, 0.6f));
            var weapon = (Weapon)weaponObject.AddComponent(weaponType);
            // Shared weapon defaults for all four enemy kinds. The bazooka overrides some of them
            // below.
            Set(weapon, "muzzlePrefab", Muzzle, "bulletHitPrefab", BulletHit, "tracePrefab", Trace, "muzzleTransform", muzzle.transform,
                "damage", 5, "rateOfFire", 1f, "fireRange", 30f, "capacity", 30, "storedAmmo", 1000,
                "fireClipName", "Shot", "missfireClipName", "Missfire");
            if (weapon is Bazooka)
            {
                var spawn = Obj("RocketSpawn", weaponObject, new Vector3(0, 0.2f, 1.5f));
                // A rate of fire of 0.3 and a capacity of 1 replace the shared 1 and 30.
                Set(weapon, "rocketPrefab", Rocket, "rocketSpawnpoint", spawn.transform, "rateOfFire", 0.3f, "capacity", 1);
            }
            // The cast needs controller to be SoldierController or a subclass, as
            // TransformerController is for the transformer.
            var bot = (SoldierController)go.AddComponent(controller);
            Set(bot, "weapon", weapon, "healthMax", 30, "reward", 100, "destroyRange", 200f);
            if (bot is TransformerController)
            {
                // Replaces health 30 with 80 and destroy range 200 with 150, and adds a melee
                // range of 4.
                Set(bot, "healthMax", 80, "meleeRange", 4f, "destroyRange", 150f);
            }
            return go;
        }

        private GameObject MakeHelicopter()
        {
            var go = Prefab("Helicopter", "Enemy", "Enemy");
            var body = Add<Rigidbody>(go);
            body.isKinematic = true;
            body.mass = 3000;
            Add<NavMeshAgent>(go, "speed", 10f);
            // The model hangs 12 metres above the agent, carrying the box collider and two muzzles
            // 1.5 to each side.
            var model = Obj("Model", go, new Vector3(0, 12, 0));
            Box(model, Vector3.zero, new Vector3(3, 2, 8));
            Add<Animator>(model);
            Add<MeshRenderer>(model, "sharedMaterial", Material("Helicopter"));
            var muzzles = new[] { Obj("MuzzleLeft", model, new Vector3(-1.5f, -1, 3)).transform, Obj("MuzzleRight", model, new Vector3(1.5f, -1, 3)).transform };
            Add<HelicopterController>(go, "healthMax", 100, "attackDistance", 30f, "rateOfFire", 1f, "modelTransform", model.transform,
                "muzzleTransforms", muzzles, "muzzlePrefab", Muzzle, "bulletHitPrefab", BulletHit, "tracePrefab", Trace,
                "damage", 2, "fireClipName", "Shot", "bulletImpactClipNames", new[] { "BulletImpact" },
                "explodePrefab", Explosion, "firePrefab", Fire, "destroyedMaterial", Destroyed, "reward", 200,
                "explodeAfterBurnDelayMin", 1f, "explodeAfterBurnDelayMax", 2f, "removeAfterDestroyDelay", 10f);
            return go;
        }

        private GameObject MakeMilitaryTruck()
        {
            // The null controller skips Vehicle's map icon and car controller, leaving only the
            // body.
            var go = Vehicle("MilitaryTruck", null, "Vehicle", "Enemy");
            go.GetComponent<Rigidbody>().isKinematic = true;
            var rcc = go.GetComponent<RCCCarControllerV2>();
            // With the RCC controller disabled, its engine off and the body kinematic, movement is
            // left to the NavMeshAgent added next.
            rcc.enabled = false;
            rcc.engineRunning = false;
            Add<NavMeshAgent>(go, "speed", 8f);
            Add<MilitaryTruckController>(go, "healthMax", 150, "soldierPrefabs", new[] { Soldier, UziSoldier },
                "soldiersCountMin", 2, "soldiersCountMax", 3, "explodePrefab", Explosion, "firePrefab", Fire,
                "controlableTruckPrefab", ArmyTruck, "destroyedMaterial", Destroyed, "reward", 200,
                "explodeAfterBurnDelayMin", 1f, "explodeAfterBurnDelayMax", 2f, "removeAfterDestroyDelay", 10f);
            return go;
        }
    }
}
