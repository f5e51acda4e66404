/*
 * Starts a ServerHost from the repository's server settings, optionally adjusted by the caller,
 * and points the client's current server configuration at its loopback ports; disposing stops the
 * host.
 */
using System;
using System.IO;
using GameServerStandIn;
using Telnenex.SailCraft.Utils;

namespace Game.Tests
{
    /// <summary>
    /// The server stand-in on free loopback ports, with the client's current server settings pointed at them.
    /// Call after TestEngine.Init.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public ServerHost Host { get; private set; }

        public TestServer(Action<ServerSettings> configure = null)
        {
            ServerSettings settings = ServerSettings.Load(Path.Combine(TestEngine.RepositoryRoot, "stubs", "Server", "server_settings.json"));
            if (configure != null)
            {
                configure(settings);
            }
            Host = new ServerHost(settings);
            // Passing 0 for each port lets the host pick free ports, which are then read back from
            // CgiPort, UpdatePort and GatewayPort.
            Host.Start(0, 0, 0);
            LocalConfiguration.ServerConfig config = LocalConfiguration.Instance.CurrentServerConfig;
            config.cgiHost = config.gateWayIP = config.assetBundleCheckUpdateHost = "127.0.0.1";
            config.cgiPort = Host.CgiPort;
            config.assetBundleCheckUpdatePort = Host.UpdatePort;
            config.gateWayPort = Host.GatewayPort;
        }

        public void Dispose()
        {
            Host.Stop();
        }
    }
}
