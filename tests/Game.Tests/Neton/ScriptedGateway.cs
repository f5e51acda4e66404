using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Game.Tests.Neton
{
    /// <summary>
    /// A game server for the network rules: one loopback client, frames read with the game's NetonProtocol,
    /// each request answered with the payload that Answer gives (null: no answer), heartbeats answered only while
    /// AnswerBeats. The client's gateway settings point at it; Connect connects NetonClient as NetonMgr does and
    /// records the disconnect reasons.
    /// </summary>
    internal sealed class ScriptedGateway : IDisposable
    {
        private readonly TcpListener mListener;
        private Socket mSocket;
        private readonly object mLock = new object();
        private readonly List<NetonMsg> mReceived = new List<NetonMsg>();
        private readonly List<byte> mHeaderTypes = new List<byte>();

        public volatile bool AnswerBeats = true;
        public Func<NetonMsg, Hashtable> Answer = m => null;
        public readonly List<NetonConfig.DisconnectReason> Disconnects = new List<NetonConfig.DisconnectReason>();

        public ScriptedGateway()
        {
            mListener = new TcpListener(IPAddress.Loopback, 0);
            mListener.Start();
            LocalConfiguration.ServerConfig config = LocalConfiguration.Instance.CurrentServerConfig;
            config.gateWayIP = "127.0.0.1";
            config.gateWayPort = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The messages received so far, in order, with the header's type byte of each.
        /// </summary>
        public List<KeyValuePair<byte, NetonMsg>> Received
        {
            get
            {
                lock (mLock)
                {
                    var list = new List<KeyValuePair<byte, NetonMsg>>();
                    for (int i = 0; i < mReceived.Count; i++) list.Add(new KeyValuePair<byte, NetonMsg>(mHeaderTypes[i], mReceived[i]));
                    return list;
                }
            }
        }

        public int Count<T>() where T : NetonMsg
        {
            lock (mLock)
            {
                return mReceived.FindAll(m => m is T).Count;
            }
        }

        /// <summary>
        /// Connects NetonClient (a thread, as NetonMgr.Connect does) and runs frames, pumping Neton as
        /// NetonMgr.Update does, until connected.
        /// </summary>
        public void Connect()
        {
            MELVITIA.Neton.Neton.Instance.InitNeton((text, level, id) => { }, reason => { lock (Disconnects) Disconnects.Add(reason); }, (e, frames) => { });
            bool connected = false;
            NetonClient.Instance.OnConnected = ok => connected = ok;
            new Thread(NetonClient.Instance.Connect).Start();
            if (!Run(() => connected, 5)) throw new InvalidOperationException("not connected");
            // Events of an earlier test's link that were still queued are not this link's.
            Run(() => false, 0.2);
            lock (Disconnects) Disconnects.Clear();
        }

        /// <summary>
        /// Runs paced frames, pumping Neton each frame, until the condition holds.
        /// </summary>
        public static bool Run(Func<bool> condition, double seconds)
        {
            return TestEngine.RunUntil(() =>
            {
                MELVITIA.Neton.Neton.Instance.Think();
                return condition();
            }, seconds);
        }

        public void CloseClient()
        {
            Socket socket = mSocket;
            if (socket != null)
            {
                try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                socket.Close();
            }
        }

        private void Serve()
        {
            try
            {
                mSocket = mListener.AcceptSocket();
                byte[] header = new byte[NetonProtocol.HEADER_BUFFER_SIZE];
                while (ReadFully(header))
                {
                    var protocol = new NetonProtocol();
                    byte type = header[3];
                    if (!protocol.UnpackHeader(header)) continue;
                    byte[] body = new byte[protocol.size];
                    if (!ReadFully(body)) break;
                    protocol.UnpackBody(body);
                    NetonMsg message = protocol.message as NetonMsg;
                    if (message == null) continue;
                    lock (mLock)
                    {
                        mReceived.Add(message);
                        mHeaderTypes.Add(type);
                    }
                    Hashtable answer;
                    if (message is NetonMsgHeartBeat)
                    {
                        answer = AnswerBeats ? new Hashtable() : null;
                    }
                    else
                    {
                        answer = Answer(message);
                    }
                    if (answer != null)
                    {
                        var response = (NetonMsg)Activator.CreateInstance(message.GetType());
                        response.transaction = message.transaction;
                        response.payload = UtilsJson.JsonEncode(answer);
                        var sent = new NetonProtocol();
                        sent.message = response;
                        int size;
                        byte[] frame = sent.Pack(out size, true);
                        mSocket.Send(frame, 0, size, SocketFlags.None);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = mSocket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public void Dispose()
        {
            NetonClient.Instance.Disconnect();
            CloseClient();
            mListener.Stop();
        }
    }
}
