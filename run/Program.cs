// The host's part of the engine: builds the boot scene's objects, runs the frames, builds each scene the code loads.
using System;
using System.IO;
using UnityEngine;

namespace GameHost
{
    public static class Program
    {
        const string Usage = "Usage: Run [--data DIR] [--frames N] [--assets DIR] [--fast] [--input FILE]\n" +
            "  --data DIR    persistent-data folder (PlayerPrefs, downloaded bundles); default: <temp>/game_persistent\n" +
            "  --frames N    stop after N frames (default 3000, 100 s of engine time at the game's 30 fps)\n" +
            "  --assets DIR  the repository's Assets folder; default: found beside Game.sln above this program or the current folder\n" +
            "  --fast        don't wait for the wall clock between frames\n" +
            "  --input FILE  touches and screen prints, one command a line, carried out between frames: wait N,\n" +
            "                wait-for PATH [FRAMES], tap PATH, touch PATH, press PATH, drag PATH PATH, type PATH TEXT, back, screen";

        public static int Main(string[] args)
        {
            // Default persistent folder under the system temp path; --data replaces it, and the
            // path is made absolute before use.
            string data = Path.Combine(Path.GetTempPath(), "game_persistent");
            string assets = null;
            string input = null;
            int frames = 3000;
            bool realTime = true;
            for (int i = 0; i < args.Length; i++)
            {
                // A flag that needs a value is taken only when another argument follows it, so a
                // trailing "--data" falls to the usage branch and exits with 2.
                bool hasValue = i + 1 < args.Length;
                if (args[i] == "--data" && hasValue) data = args[++i];
                else if (args[i] == "--assets" && hasValue) assets = args[++i];
                else if (args[i] == "--input" && hasValue) input = args[++i];
                else if (args[i] == "--frames" && hasValue && int.TryParse(args[i + 1], out frames)) i++;
                else if (args[i] == "--fast") realTime = false;
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            // The program's own folder is searched upward first, then the current folder; the
            // first Game.sln found decides.
            if (assets == null) assets = FindAssets(AppContext.BaseDirectory) ?? FindAssets(Directory.GetCurrentDirectory());
            if (assets == null)
            {
                Console.Error.WriteLine("The Assets folder was not found; give it with --assets DIR.\n" + Usage);
                return 2;
            }
            Console.WriteLine("[run] assets: {0}, persistent data: {1}, frames: {2}", Path.GetFullPath(assets), Path.GetFullPath(data), frames);

            // Both paths are made absolute here, so a later change of the current folder doesn't
            // move them.
            EngineLoop.Init(Path.GetFullPath(assets), Path.GetFullPath(data));
            // Attached before the boot scene is built, so scenes the game loads while the frames
            // run are built by the same method.
            EngineLoop.SceneLoading += Scenes.Build;
            Scenes.Build("boot");
            int ran = input == null ? EngineLoop.Run(frames, realTime) : InputFile.Run(input, frames, realTime);
            // ran below frames means the loop ended early, which is reported as the game quitting;
            // ran equal to frames means the limit was reached.
            Console.WriteLine("[run] stopped after {0} frames ({1})", ran, ran < frames ? "the game quit" : "frame limit");
            // The game's network threads are not background threads: end the process here.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>The Assets folder beside Game.sln, in the given folder or one of its parents.</summary>
        static string FindAssets(string start)
        {
            // Walks up to the root, where Parent is null and the loop ends.
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Game.sln"))) return Path.Combine(dir.FullName, "Assets");
            }
            return null;
        }
    }
}
