// Stand-in for the game's servers: starts and stops the three of them together (used by Program and by tests).
using System;
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// The check-login host, the update host and the game server over one player's state. Ports given as 0
    /// are picked free; the chosen ones are in CgiPort, UpdatePort, GatewayPort.
    /// </summary>
    public class ServerHost
    {
        public ServerSettings Settings { get; private set; }
        public PlayerState State { get; private set; }
        public GameServer Game { get; private set; }
        private readonly CheckLoginHost mCheckLogin;
        private readonly UpdateHost mUpdate;

        public ServerHost(ServerSettings settings)
        {
            Settings = settings;
            State = PlayerState.Load(settings.PlayerStateFile);
            Game = new GameServer(State, new StaticData(settings.AssetsFolder));
            mCheckLogin = new CheckLoginHost(settings);
            mUpdate = new UpdateHost(settings.AssetsFolder);
        }

        public int CgiPort { get { return mCheckLogin.Port; } }
        public int UpdatePort { get { return mUpdate.Port; } }
        public int GatewayPort { get { return Game.Port; } }

        public void Start()
        {
            Start(Settings.CgiPort, Settings.UpdatePort, Settings.GatewayPort);
        }

        public void Start(int cgiPort, int updatePort, int gatewayPort)
        {
            mCheckLogin.Start(cgiPort);
            mUpdate.Start(updatePort);
            Game.Start(gatewayPort);
            Console.WriteLine("[server] check-login http://127.0.0.1:{0}/checklogin, update host http://127.0.0.1:{1}/ ({2}), game server 127.0.0.1:{3}",
                CgiPort, UpdatePort, Settings.AssetsFolder, GatewayPort);
        }

        public void Stop()
        {
            Game.Stop();
            mUpdate.Stop();
            mCheckLogin.Stop();
        }

        /// <summary>
        /// For tests only: marks an order (from uhco) paid, so that the next pcqy for it answers paid.
        /// </summary>
        public void MarkOrderPaid(string orderId)
        {
            Game.MarkOrderPaid(orderId);
        }

        /// <summary>
        /// For tests only: pushes {ret 0, status 0, timestamp, data} under the push's message type to the
        /// connected client(s), as the game server does after an answer.
        /// </summary>
        public void Push(NetonMsg push, Hashtable data)
        {
            Game.Push(push, data);
        }
    }
}
