using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Telnenex.SailCraft.Game;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the engine stand-in on the repository's Assets/ and a fresh persistent-data folder.
    /// </summary>
    public static class TestEngine
    {
        public static string RepositoryRoot
        {
            get
            {
                string dir = Directory.GetCurrentDirectory();
                while (!File.Exists(Path.Combine(dir, "Game.sln")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        public static string Init()
        {
            string persistent = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
            EngineLoop.Init(Path.Combine(RepositoryRoot, "Assets"), persistent);
            // The settings are read again from the new folder, as Boot.Awake does at each start.
            SettingsData.Instance.LoadCommonSetting();
            return persistent;
        }

        /// <summary>
        /// Runs engine frames, paced to the wall clock, until the condition holds; false after the timeout.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds || !EngineLoop.Frame())
                {
                    return false;
                }
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
