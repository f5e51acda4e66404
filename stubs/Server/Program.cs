// Stand-in for the game's servers: the console entry point (settings, command line, start and wait).
using System;
using System.IO;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Options: --settings FILE (default: server_settings.json in this project's folder), --check-login N
        /// (0..3, overrides check_login_return_code), --assets DIR (folder of the update host), --state FILE
        /// (player state).
        /// </summary>
        public static int Main(string[] args)
        {
            string settingsFile = null;
            string checkLogin = null;
            string assets = null;
            string state = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--settings": settingsFile = args[i + 1]; break;
                    case "--check-login": checkLogin = args[i + 1]; break;
                    case "--assets": assets = args[i + 1]; break;
                    case "--state": state = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("Unknown option {0}. Options: --settings FILE --check-login 0|1|2|3 --assets DIR --state FILE", args[i]);
                        return 2;
                }
            }
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("Options: --settings FILE --check-login 0|1|2|3 --assets DIR --state FILE");
                return 2;
            }
            if (settingsFile == null)
            {
                settingsFile = FindSettingsFile();
            }
            if (settingsFile == null || !File.Exists(settingsFile))
            {
                Console.Error.WriteLine("server_settings.json not found; give it with --settings FILE");
                return 2;
            }

            // Packing a message reads the client's local_conf (protocol type version), so the engine stand-in
            // is pointed at the repository's Assets folder (beside stubs/).
            string settingsDir = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            string unityAssets = Path.GetFullPath(Path.Combine(settingsDir, "../../Assets"));
            UnityEngine.EngineLoop.Init(unityAssets, Path.Combine(Path.GetTempPath(), "server_standin_persistent"));

            ServerSettings settings = ServerSettings.Load(settingsFile);
            if (checkLogin != null)
            {
                settings.CheckLoginReturnCode = int.Parse(checkLogin);
            }
            if (assets != null)
            {
                settings.AssetsFolder = Path.GetFullPath(assets);
            }
            if (state != null)
            {
                settings.PlayerStateFile = Path.GetFullPath(state);
            }

            var host = new ServerHost(settings);
            host.Start();
            Console.WriteLine("[server] running; Ctrl-C stops it");
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stopped.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += delegate { stopped.Set(); };
            stopped.WaitOne();
            host.Stop();
            return 0;
        }

        /// <summary>
        /// server_settings.json in the first of the program's folder and its parents that holds one (the
        /// project folder when run from bin/), else in ./stubs/Server.
        /// </summary>
        private static string FindSettingsFile()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null)
            {
                string candidate = Path.Combine(dir.FullName, "server_settings.json");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
                dir = dir.Parent;
            }
            string local = Path.Combine(Directory.GetCurrentDirectory(), "stubs", "Server", "server_settings.json");
            return File.Exists(local) ? local : null;
        }
    }
}
