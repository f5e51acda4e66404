// Stand-in for the game's servers: the game server's Neton TCP protocol, framed by the game's own NetonProtocol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;

namespace GameServerStandIn
{
    /// <summary>
    /// One client connection. Sends are serialised by a lock; SessionId is the id handed out by lgin/satn/rcon.
    /// </summary>
    public class Session
    {
        private readonly Socket mSocket;
        private readonly object mSendLock = new object();

        public string SessionId;

        public Session(Socket socket)
        {
            mSocket = socket;
        }

        public void Send(NetonMsg message)
        {
            var protocol = new NetonProtocol();
            protocol.message = message;
            int size;
            byte[] buffer = protocol.Pack(out size, true);
            lock (mSendLock)
            {
                mSocket.Send(buffer, 0, size, SocketFlags.None);
            }
        }

        public void Close()
        {
            try
            {
                mSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            mSocket.Close();
        }
    }

    /// <summary>
    /// Listens on 127.0.0.1; each frame is read as NetonProtocol reads it (4-byte header, then size bytes of
    /// code, flag and zlib'd BSON), answered under the same message type and transaction, then followed by the
    /// pushes the handler queued. Heartbeats are answered with an empty heartbeat.
    /// </summary>
    public class GameServer
    {
        private readonly Handlers mHandlers;
        private readonly List<Session> mSessions = new List<Session>();
        private TcpListener mListener;
        private volatile bool mRunning;
        private Timer mSeasonTimer;

        public int Port { get; private set; }

        public GameServer(PlayerState state, StaticData staticData)
        {
            mHandlers = new Handlers(state, staticData);
        }

        public void Start(int port)
        {
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            mRunning = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "neton-accept" }.Start();
            long left = mHandlers.SeasonLeftSeconds();
            if (left > 0)
            {
                // Each season's end is pushed (lfpu) to every connected client.
                mSeasonTimer = new Timer(delegate
                {
                    Push(new NetonMsgLeagueSettlement(), mHandlers.EndSeason());
                    mSeasonTimer.Change(mHandlers.SeasonLeftSeconds() * 1000, Timeout.Infinite);
                }, null, left * 1000, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            mRunning = false;
            if (mSeasonTimer != null)
            {
                mSeasonTimer.Dispose();
            }
            if (mListener != null)
            {
                mListener.Stop();
            }
            lock (mSessions)
            {
                foreach (Session session in mSessions)
                {
                    session.Close();
                }
                mSessions.Clear();
            }
        }

        public void MarkOrderPaid(string orderId)
        {
            mHandlers.MarkOrderPaid(orderId);
        }

        /// <summary>
        /// Sends a push (payload as Request.AddPush makes it) to every connected client now.
        /// </summary>
        public void Push(NetonMsg push, Hashtable data)
        {
            Request.SetPushPayload(push, data);
            lock (mSessions)
            {
                foreach (Session session in mSessions)
                {
                    SendPush(session, push);
                }
            }
        }

        private void AcceptLoop()
        {
            while (mRunning)
            {
                Socket socket;
                try
                {
                    socket = mListener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                socket.NoDelay = true;
                var session = new Session(socket);
                lock (mSessions)
                {
                    mSessions.Add(session);
                }
                new Thread(() => ReceiveLoop(socket, session)) { IsBackground = true, Name = "neton-session" }.Start();
            }
        }

        private void ReceiveLoop(Socket socket, Session session)
        {
            byte[] header = new byte[NetonProtocol.HEADER_BUFFER_SIZE];
            try
            {
                Console.WriteLine("[game] client connected from {0}", socket.RemoteEndPoint);
                while (mRunning && ReadFully(socket, header, header.Length))
                {
                    var protocol = new NetonProtocol();
                    if (!protocol.UnpackHeader(header))
                    {
                        continue;
                    }
                    byte[] body = new byte[protocol.size];
                    if (!ReadFully(socket, body, body.Length))
                    {
                        break;
                    }
                    protocol.UnpackBody(body);
                    NetonMsg message = protocol.message as NetonMsg;
                    if (message != null)
                    {
                        Dispatch(session, message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[game] connection error: {0}", e.Message);
            }
            Console.WriteLine("[game] client disconnected");
            lock (mSessions)
            {
                mSessions.Remove(session);
            }
            session.Close();
        }

        private static bool ReadFully(Socket socket, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = socket.Receive(buffer, read, count - read, SocketFlags.None);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Dispatch(Session session, NetonMsg message)
        {
            if (message is NetonMsgHeartBeat)
            {
                var beat = new NetonMsgHeartBeat(new Hashtable());
                beat.transaction = message.transaction;
                session.Send(beat);
                return;
            }

            string code = NetonMsgTypes.GetCodeByType(message.GetType()).GetStringValue();
            var request = new Request(session, message);
            Hashtable answer = mHandlers.Handle(request);
            Console.WriteLine("[game] {0} -> ret {1}", code, answer["ret"]);
            var response = (NetonMsg)Activator.CreateInstance(message.GetType());
            response.transaction = message.transaction;
            response.payload = UtilsJson.JsonEncode(answer);
            session.Send(response);

            foreach (Request.Push push in request.Pushes)
            {
                Request.Push p = push;
                if (p.DelayMilliseconds <= 0)
                {
                    SendPush(session, p.Message);
                }
                else
                {
                    Timer timer = null;
                    timer = new Timer(delegate
                    {
                        if (p.StillWanted == null || p.StillWanted())
                        {
                            SendPush(session, p.Message);
                        }
                        timer.Dispose();
                    }, null, p.DelayMilliseconds, Timeout.Infinite);
                }
            }
        }

        private static void SendPush(Session session, NetonMsg message)
        {
            try
            {
                Console.WriteLine("[game] push {0}", NetonMsgTypes.GetCodeByType(message.GetType()).GetStringValue());
                session.Send(message);
            }
            catch (Exception e)
            {
                Console.WriteLine("[game] push failed: {0}", e.Message);
            }
        }
    }

    /// <summary>
    /// A request being handled: its session, message and payload, and the pushes to send after the answer.
    /// </summary>
    public class Request
    {
        public struct Push
        {
            public NetonMsg Message;
            public int DelayMilliseconds;
            public Func<bool> StillWanted;
        }

        public readonly Session Session;
        public readonly NetonMsg Message;
        public readonly Hashtable Payload;
        public readonly List<Push> Pushes = new List<Push>();

        public Request(Session session, NetonMsg message)
        {
            Session = session;
            Message = message;
            Payload = message.GetPayloadHashtable() ?? new Hashtable();
        }

        /// <summary>
        /// Queues a push (payload {ret:0, status:0, timestamp: server time now, data}) to follow the answer, after
        /// the given delay; a delayed push is dropped if stillWanted (when given) says no by then.
        /// </summary>
        public void AddPush(NetonMsg push, Hashtable data, int delayMilliseconds, Func<bool> stillWanted = null)
        {
            SetPushPayload(push, data);
            Pushes.Add(new Push { Message = push, DelayMilliseconds = delayMilliseconds, StillWanted = stillWanted });
        }

        public static void SetPushPayload(NetonMsg push, Hashtable data)
        {
            var payload = new Hashtable();
            payload["ret"] = 0;
            payload["status"] = 0;
            payload["timestamp"] = PlayerState.Now();
            payload["data"] = data;
            push.payload = UtilsJson.JsonEncode(payload);
            push.transaction = Guid.NewGuid().ToString();
        }

        public int Int(string key)
        {
            return PlayerState.ToInt(Payload[key]);
        }

        public string Str(string key)
        {
            object value = Payload[key];
            return value == null ? string.Empty : Convert.ToString(value);
        }
    }
}
