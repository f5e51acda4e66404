using System.IO;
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
            return persistent;
        }
    }
}
