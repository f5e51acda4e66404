using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MELVITIA.Neton
{
    public class NetonConnection : IDisposable
    {
        private const int HeaderBufferSize = 4;
        private const int MinBufferSize = 1024;

        public struct Packet
        {
            public int size;
            public byte debug;
            public byte[] objectData;
            public int objectDataSize;
        }

        public enum ConnectionState
        {
            Uninitialized,
            Initialized,
            Connecting,
            Connected,
            Disconnecting,
            Disconnected,
        }

        public delegate void OnConnectDelegate(bool success);
        public delegate void OnMessageDelegate(object packet);
        public delegate void OnDisconnectDelegate(NetonConfig.DisconnectReason reason);
        public delegate void OnExceptionDelegate(Exception ex);
        public delegate void OnLogMessageDelegate(string messageText, EnumNetonLogLevel logLevel);

        public OnConnectDelegate onConnectDelegate;
        public OnMessageDelegate onMessageDelegate;
        public OnDisconnectDelegate onDisconnectDelegate;
        public OnExceptionDelegate onExceptionDelegate;
        public OnLogMessageDelegate onLogMessageDelegate;

        private Queue<Event> qeueue = new Queue<Event>();
        private int messageSequenceId;
        private string host;
        private int port;
        private byte[] headerBuffer = new byte[HeaderBufferSize];
        private byte[] recvBuffer = new byte[MinBufferSize];
        private EventWaitHandle exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        private EventWaitHandle msgSendEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private string uuid;

        public NetonConnection()
        {
            uuid = System.Guid.NewGuid().ToString();
            sendLock = new object();
            activeSendBuffers = new List<ArraySegment<byte>>();
            pendingSendBuffers = new List<ArraySegment<byte>>();

            state = ConnectionState.Initialized;
            messageSequenceId = 1;
        }

        private abstract class Event
        {
            public abstract void Process(NetonConnection owner);
        }

        private class ConnectEvent : Event
        {
            public bool success;

            public ConnectEvent(bool success)
            {
                this.success = success;
            }

            public override void Process(NetonConnection owner)
            {
                if (owner.onConnectDelegate != null)
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("Call {0}'s onConnectDelegate ({1})", owner, success));
                    owner.onConnectDelegate(success);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("{0}'s onConnectDelegate is null, just skip", owner));
                }
            }

            public override string ToString()
            {
                return string.Format("ConnectEvent: {0}", success);
            }
        }

        private class DisconnectEvent : Event
        {
            public NetonConfig.DisconnectReason reason;

            public DisconnectEvent(NetonConfig.DisconnectReason reason)
            {
                this.reason = reason;
            }

            public override void Process(NetonConnection owner)
            {
                if (owner.onDisconnectDelegate != null)
                {
                    owner.onDisconnectDelegate(reason);
                }

                owner.state = ConnectionState.Disconnected;
            }

            public override string ToString()
            {
                return string.Format("DisconnectEvent DisconnectReason: {0}", reason);
            }
        }

        private class MessageEvent : Event
        {
            public object message;

            public MessageEvent(object message)
            {
                this.message = message;
            }

            public override void Process(NetonConnection owner)
            {
                if (owner.onMessageDelegate != null)
                {
                    owner.onMessageDelegate(message);
                }
            }

            public override string ToString()
            {
                return String.Format("MessageEvent Type: {0}", message.GetType());
            }
        }

        private class ExceptionEvent : Event
        {
            public Exception ex;

            public ExceptionEvent(Exception ex)
            {
                this.ex = ex;
            }

            public override void Process(NetonConnection owner)
            {
                if (owner.onExceptionDelegate != null)
                {
                    owner.onExceptionDelegate(ex);
                }
            }
        }

        // ========================================== Enqueue and Dequeue Event ==========================================
        private void EnqueueEvent(Event evt)
        {
            lock (qeueue)
            {
                qeueue.Enqueue(evt);
            }
        }

        private Event DequeueEvent()
        {
            lock (qeueue)
            {
                if (qeueue.Count > 0)
                {
                    return qeueue.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        private ConnectionState state;
        public ConnectionState State { get { return state; } }
        private bool disposed;
        private Socket socket;
        private int headerBufferOffset;
        private int recvBufferOffset;
        private int recvBufferExpectedSize;
        private Thread recvThread;
        private IPEndPoint remoteEP;
        private Thread connectionThread;
        private object sendLock;
        private List<ArraySegment<byte>> activeSendBuffers;
        private List<ArraySegment<byte>> pendingSendBuffers;
        private Thread sendThread;

        public int biggestSendMessageBytes { get; set; }
        public string biggestSendMessageType { get; set; }
        public int biggestRecvMessageBytes { get; set; }
        public string biggestRecvMessageType { get; set; }

        public void Connect(string host, int port)
        {
            this.host = host;
            this.port = port;

            exitEvent.Reset();
            SynchronizationSocketConnect();
        }

        public void Disconnect(NetonConfig.DisconnectReason reason)
        {
            try
            {
                if (state == ConnectionState.Connecting || state == ConnectionState.Connected)
                {
                    LoggerSingleton<AppLogger>.Info("[NetonConnection] {0} disconnect with reason: {1}", this, reason);

                    if (reason == NetonConfig.DisconnectReason.ClientInitiated)
                    {
                        if (connectionThread != null && connectionThread.IsAlive)
                        {
                            try
                            {
                                LoggerSingleton<AppLogger>.Info("[NetonConnection] Abort connectThread with connection: {0}", this.uuid);
                                connectionThread.Abort();
                            }
                            catch (Exception /*ex*/)
                            {
                            }
                        }
                    }

                    exitEvent.Set();

                    state = ConnectionState.Disconnecting;

                    EnqueueEvent(new DisconnectEvent(reason));
                }
                else
                {
                    LoggerSingleton<AppLogger>.Info("[NetonConnection] Connection: {0} do not need to disconnet at state: {1}", this, state);
                }
            }
            catch (ObjectDisposedException /*ex*/)
            {
                NetonLogger.Warn("[NetonConnection] Caught ObjectDisposedException in Disconnect");
            }
        }

        public void Send(object message)
        {
            if (state == ConnectionState.Disconnecting || state == ConnectionState.Disconnected)
            {
                NetonLogger.Warn("[NetonConnection] connection is disconnected ");
                return;
            }

            try
            {
                NetonProtocol np = new NetonProtocol();
                np.message = message;

                int size;
                byte[] buffer = np.Pack(out size, true);

                lock (sendLock)
                {
                    pendingSendBuffers.Add(new ArraySegment<byte>(buffer, 0, size));
                    msgSendEvent.Set();
                }
            }
            catch (Exception e)
            {
                ThrowExceptionWithDetails(e, string.Format("Exception serializing message to bson"));
            }
        }

        ~NetonConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // release managed resources
                    Disconnect(NetonConfig.DisconnectReason.ClientInitiated);
                }

                LoggerSingleton<AppLogger>.Info("Set Connect: {0} onConnectDelegate to null in NetonConnection.Dispose", uuid);
                onConnectDelegate = null;

                onDisconnectDelegate = null;

                onMessageDelegate = null;

                onExceptionDelegate = null;
            }

            disposed = true;
        }

        private void SynchronizationSocketConnect()
        {
            connectionThread = new Thread(new ThreadStart(ConnectThreadProc));
            connectionThread.Name = "ConnThread";
            connectionThread.Start();
        }

        // must be called from a separate thread
        private void SendThreadProc()
        {
            LoggerSingleton<NetonLogger>.Info("SendThread Start");

            WaitHandle[] handles = new WaitHandle[2] { exitEvent, msgSendEvent};
            while (true)
            {
                int index = WaitHandle.WaitAny(handles, Timeout.Infinite);

                lock (sendLock)
                {
                    if (pendingSendBuffers.Count > 0)
                    {
                        List<ArraySegment<byte>> temp = activeSendBuffers;
                        activeSendBuffers = pendingSendBuffers;
                        pendingSendBuffers = temp;
                    }
                }

                if (activeSendBuffers.Count > 0)
                {
                    try
                    {
                        socket.Send(activeSendBuffers);
                    }
                    catch (SocketException e)
                    {
                        e.Data.Add("Details", "*Exception trying to send on the socket*");
                        EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                        Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    }
                    catch (ObjectDisposedException e)
                    {
                        e.Data.Add("Details", "*Exception trying to send on the socket*");
                        EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                        Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    }
                    catch (Exception e)
                    {
                        e.Data.Add("Details", "*Exception trying to send on the socket*");
                        EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                        Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    }

                    activeSendBuffers.Clear();
                }

                if(index == 0)
                {
                    break;
                }
            };

            NetonLogger.Warn(string.Format("[NetonConnection] SendThread can not send anymore message on connection: {0}, so quit.", this));
            CloseAndCleanup();
        }

        // runs on its own thread
        private void RecvThreadProc()
        {
            LoggerSingleton<NetonLogger>.Info("RecvThread Start");

            while (state == ConnectionState.Connected)
            {
                NetonProtocol np = new NetonProtocol();
                int rc = 0;
                // Receive the header
                headerBufferOffset = 0;
                try
                {
                    while (headerBufferOffset < HeaderBufferSize)
                    {
                        rc = socket.Receive(headerBuffer, headerBufferOffset, HeaderBufferSize - headerBufferOffset, SocketFlags.None);
                        if (rc == 0)
                        {
                            LoggerSingleton<NetonLogger>.Info("[NetonConnection] Recv Message 0 Bytes, Disconnect");
                            Disconnect(NetonConfig.DisconnectReason.ServerDisconnected);
                            break;
                        }
                        headerBufferOffset += rc;
                    }
                }
                catch (SocketException e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }
                catch (ObjectDisposedException e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }
                catch (Exception e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }

                if (rc == 0)
                {
                    break;
                }

                if (rc > 0)
                {
                    if (!np.UnpackHeader(headerBuffer))
                    {
                        continue;
                    }

                    if (np.size < 0)
                    {
                        NetonLogger.Warn(string.Format("[NetonConnection] Invalid message size {0} on connection: {1}", np.size, this));
                        Disconnect(NetonConfig.DisconnectReason.NetworkError);
                        break;
                    }

                    if (np.size > recvBuffer.Length)
                    {
                        int newBufferSize = recvBuffer.Length > int.MaxValue / 2 ? np.size : recvBuffer.Length * 2;
                        while (np.size > newBufferSize)
                        {
                            if (newBufferSize > int.MaxValue / 2)
                            {
                                newBufferSize = np.size;
                                break;
                            }
                            newBufferSize *= 2;
                        }
                        recvBuffer = new byte[newBufferSize];
                    }
                    else if (recvBuffer.Length > MinBufferSize * 2 && np.size <= recvBuffer.Length / 2)
                    {
                        int newBufferSize = recvBuffer.Length / 2;
                        while (np.size < newBufferSize / 2)
                        {
                            newBufferSize /= 2;
                        }
                        if (newBufferSize < MinBufferSize)
                        {
                            newBufferSize = MinBufferSize;
                        }
                        recvBuffer = new byte[newBufferSize];
                    }
                }

                // Now recv the body
                rc = 0;//every recv body, the rc need to reset to 0.
                recvBufferOffset = 0;
                try
                {
                    while (recvBufferOffset < np.size)
                    {
                        if (socket.Available > 0)
                        {
                            rc = socket.Receive(recvBuffer, recvBufferOffset, np.size - recvBufferOffset, SocketFlags.None);
                            if (rc == 0)
                            {
                                LoggerSingleton<NetonLogger>.Info("[NetonConnection] Recv Message 0 Bytes, Disconnect");
                                Disconnect(NetonConfig.DisconnectReason.ServerDisconnected);
                                break;
                            }
                            recvBufferOffset += rc;
                        }
                    }
                }
                catch (SocketException e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }
                catch (ObjectDisposedException e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }
                catch (Exception e)
                {
                    e.Data.Add("Details", "*Exception trying to read on the socket*");
                    EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                    Disconnect(NetonConfig.DisconnectReason.NetworkError);
                    break;
                }

                if (rc > 0)
                {
                    np.UnpackBody(recvBuffer);

                    if (recvBuffer.Length > MinBufferSize * 1000)
                    {
                        recvBuffer = new byte[MinBufferSize];
                    }

                    // handle message
                    if (np.message != null)
                    {
                        EnqueueEvent(new MessageEvent(np.message));
                    }
                }

                Thread.Sleep(50);
            }

            NetonLogger.Warn(string.Format("[NetonConnection] RecvThread can not read anymore message from connection: {0}, so quit.", this));
            CloseAndCleanup();
        }

        private void ConnectThreadProc()
        {
            // connect the socket

            IPAddress address = null;
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                if (addresses != null)
                {
#if UNITY_IPHONE || UNITY_ANDROID || UNITY_EDITOR || UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
                    foreach (IPAddress ipAddress in addresses)
                    {
                        if (ipAddress.AddressFamily == AddressFamily.InterNetwork || ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            address = ipAddress;
                            break;
                        }
                    }
#elif UNITY_STANDALONE_WIN
                    address = addresses[0];
#else
                    address = null;
#endif
                }

                socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                this.socket.Blocking = true;

                this.state = ConnectionState.Connecting;

                this.remoteEP = new IPEndPoint(address, port);
                LoggerSingleton<NetonLogger>.Info("[NetonConnection] Socket try to connecting to {0}", remoteEP.ToString());
            }
            catch (Exception e)
            {
                LoggerSingleton<NetonLogger>.Warn("[NetonConnection] Expected exception attempting to resolve host name: {0} as an IP address, Exception: {1}", host, e.ToString());
                EnqueueEvent(new ConnectEvent(false));
                e.Data.Add("Details", "*Exception trying to connect to the remote host with socket*");
                EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                return;
            }

            LoggerSingleton<NetonLogger>.Info("[NetonConnection] Start to connect {0}", uuid);
            try
            {
                socket.Connect(remoteEP);
            }
            catch (SocketException e)
            {
                LoggerSingleton<NetonLogger>.Warn("[NetonConnection] Caught SocketException when connect Connection: {0}, Exception: {1}", uuid, e);
                EnqueueEvent(new ConnectEvent(false));
                e.Data.Add("Details", "*Exception trying to connect to the remote host with socket*");
                EnqueueEvent(new ExceptionEvent(new NetonException(e)));
                return;
            }

            state = ConnectionState.Connected;

            LoggerSingleton<NetonLogger>.Info("[NetonConnection] {0} connected, SendThread and RecvThread Start", uuid);
            EnqueueEvent(new ConnectEvent(true));

            // start the send thread
            sendThread = new Thread(new ThreadStart(SendThreadProc));
            sendThread.Name = "SendThread";
            sendThread.Start();

            // start the receive thread
            recvThread = new Thread(new ThreadStart(RecvThreadProc));
            recvThread.Name = "RecvThread";
            recvThread.Start();
        }

        public void ProcessQueue()
        {
            try
            {
                while(true)
                {
                    Event evt = DequeueEvent();
                    if (evt == null)
                    {
                        return;
                    }

                    evt.Process(this);
                }
            }
            catch (Exception e)
            {
                ThrowExceptionWithDetails(e, null);
            }
        }

        private void ThrowExceptionWithDetails(Exception ex, String details)
        {
            if (ex is NetonException)
            {
                ex = ((NetonException)ex).exception;
            }

            if (!string.IsNullOrEmpty(details))
            {
                if (string.IsNullOrEmpty((string)ex.Data["Details"]))
                {
                    // the exception may not have a details
                    ex.Data.Add("Details", "*" + details + "*");
                }
                else
                {
                    ex.Data["Details"] = "*" + details + "*\n" + ex.Data["Details"];
                }
            }

            throw new NetonException(ex);
        }

        public override string ToString()
        {
            return string.Format("NetonConnection: {0}", uuid);
        }

        public void CloseAndCleanup()
        {
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                try
                {
                    socket.Close();
                }
                catch
                {
                }
            }
        }
    }
}
