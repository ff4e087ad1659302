using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh player for each test: saved data in a new temporary folder, the example's scenes,
    /// and frames run through the stand-in engine.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected SceneTest()
        {
            Engine.Reset();
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Reload();
            UnityEngine.Random.InitState(1);
            Program.Setup();
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataPath))
            {
                Directory.Delete(dataPath, true);
            }
        }

        protected static void Load(string scene)
        {
            Engine.LoadScene(scene);
            Engine.Step(Program.FrameTime);
        }

        /// <summary>Loads the Game scene with the tutorial already done.</summary>
        protected static void LoadGame()
        {
            PlayerPrefs.SetInt("Tutor", 1);
            Load("Game");
        }

        protected static void Run(float seconds)
        {
            Engine.Run(seconds, Program.FrameTime);
        }

        protected static void Press(string handler, params string[] args)
        {
            Program.Press(handler, args);
            Engine.Step(Program.FrameTime);
        }

        protected static T Find<T>() where T : class
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }
    }
}
