/*
 * Keeps one process-wide client that takes a player through HTTP account requests and then a
 * socket session with a gate server, and routes server messages to subscribers. SendAccountMessage
 * starts a WWW request. Each Think call runs Update, which polls that request and runs the
 * combined default-and-caller completion handlers; the defaults store the token and session id and
 * call Connect. Update then mirrors NetonConnection's state into ClientState and pumps the
 * connection queue. LateUpdate follows, evaluating conditional callbacks, firing expired
 * passthrough timeouts and driving the heartbeat. Incoming messages skip heartbeats, then go to
 * push subscribers by exact runtime type and to one passthrough handler by transaction string.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MELVITIA.Neton
{
    public class NetonClient
    {
        /// <summary>
        /// Measured in DateTime ticks: 6000 * 1000 * 10 = 60,000,000 ticks, and at 10,000,000 ticks
        /// per second that is 6 seconds. CheckTimeouts sends a new heartbeat once this much time
        /// has passed since the last heartbeat reply arrived and no heartbeat is outstanding.
        /// </summary>
        public const long HEARTBEAT_INTERVAL = 6000 * 1000 * 10;
        /// <summary>
        /// Also 60,000,000 ticks, or 6 seconds, counted from the last heartbeat sent. The first
        /// miss triggers one retry, and a miss while retrying disconnects with
        /// DisconnectReason.Timeout, so an unresponsive server is dropped after roughly two of
        /// these periods.
        /// </summary>
        public const long HEARTBEAT_TIMEOUT = 6000 * 1000 * 10;

        /// <summary>
        /// Selects the endpoint path and the default completion handler in SendAccountMessage:
        /// register, bind and login store the returned token and session id and then connect, while
        /// logout clears them and disconnects.
        /// </summary>
        public enum AccountRequestType
        {
            Register,
            Bind,
            Login,
            Logout
        };

        /// <summary>
        /// Written by the account flow (Authorizing, Unauthorizing, AuthorizedSuccess,
        /// AuthorizedFailed, Unauthorize), by Connect and Disconnect, and, once a connection object
        /// exists, overwritten in Update from NetonConnection.State. Send only goes through in
        /// GateConnectedSuccess, which is also what IsConnected tests.
        /// </summary>
        public enum ClientState
        {
            Unauthorize,
            Unauthorizing,
            Authorizing,
            AuthorizedFailed,
            AuthorizedSuccess,
            GateConnecting,
            GateConnectedSuccess,
            GateConnectedFailed,
            GateDisconnecting,
            GateDisconnected
        };

        /// <summary>
        /// Holds a passthrough timeout as an absolute deadline in DateTime.Now ticks, together with
        /// the callback that CheckTimeouts runs once the deadline is reached.
        /// </summary>
        public class TimeoutCallbackPair
        {
            public TimeoutCallback timeoutCallback;
            public long time;
            /// <summary>
            /// For an interval of 2.5 seconds this adds 2.5 * 1e7 = 25,000,000 ticks to the current
            /// local time. Zero or a negative interval gives a deadline that is already due at the
            /// next check; RegisterForMessage passes only positive values.
            /// </summary>
            public TimeoutCallbackPair(TimeoutCallback tc, float intervalInSeconds)
            {
                timeoutCallback = tc;
                time = (long)(intervalInSeconds * 1e7f) + DateTime.Now.Ticks; // one tick is 100 ns, or 1e-7 sec
            }
        };

        /// <summary>
        /// Lock object used only for the double-checked creation in Instance.
        /// </summary>
        private static readonly object _instanceMutex = new object();
        private static NetonClient _instance = null;
        /// <summary>
        /// Current client state; see ClientState for who writes it. Read through CurrentClientState
        /// and IsConnected and switched on by Send and Update.
        /// </summary>
        private NetonClient.ClientState state;
        /// <summary>
        /// The active gate connection, or null before the first Connect. Connect replaces it;
        /// Disconnect leaves the object in place, so Update keeps mirroring its state after a
        /// disconnect.
        /// </summary>
        private NetonConnection connection;
        /// <summary>
        /// Only polled while state is Authorizing or Unauthorizing; a new request replaces the
        /// previous one without cancelling it.
        /// </summary>
        private WWW accountRequest;
        /// <summary>
        /// Invocation list built by SendAccountMessage: the default handler for the request type
        /// followed by the caller's handler. Each new request replaces the list rather than adding
        /// to it, and Update invokes it once when the request finishes.
        /// </summary>
        private OnAccountFinishDelegate onAccountFinish;
        /// <summary>
        /// Taken from the "session_id" field of a successful register, login or bind response; set
        /// back to empty on a successful logout.
        /// </summary>
        private string _sessionId = string.Empty;


        // registered communication functions              
        private Dictionary<Type, HashSet<OnMessageDelegate>> pushCallbacks = new Dictionary<Type, HashSet<OnMessageDelegate>>();
        /// <summary>
        /// One response handler per transaction string; a later registration for the same key
        /// replaces the earlier handler. Entries stay until UnregisterFromMessage and are not
        /// removed when a response arrives.
        /// </summary>
        private Dictionary<string, OnMessageDelegate> passthroughCallbacks = new Dictionary<string, OnMessageDelegate>();
        /// <summary>
        /// Pending timeouts keyed by the same transaction strings as passthroughCallbacks; at most
        /// one per key, because SetTimeout uses Dictionary.Add.
        /// </summary>
        private Dictionary<string, TimeoutCallbackPair> waitingTimeouts = new Dictionary<string, TimeoutCallbackPair>();
        /// <summary>
        /// Predicates run every LateUpdate until one returns true or throws, at which point
        /// CheckConditions drops it.
        /// </summary>
        private List<ConditionalCallback> conditions = new List<ConditionalCallback>();

        /// <summary>
        /// False after ResetHeartbeatState. The next CheckTimeouts in GateConnectedSuccess then
        /// sends a heartbeat at once and sets this flag, without waiting for HEARTBEAT_INTERVAL.
        /// </summary>
        private bool initialHeartbeatSent;
        /// <summary>
        /// True from SendHeartbeat until a NetonMsgHeartBeat arrives, a reset happens, or a second
        /// miss forces a disconnect. While it is true no interval heartbeat is sent; only the
        /// timeout branch of CheckTimeouts can act.
        /// </summary>
        private bool waitingForHeartbeatResponse;
        /// <summary>
        /// Set when a retry heartbeat has gone out, either after one missed reply or after a
        /// passthrough timeout fired. A missed reply while this is set ends the connection.
        /// </summary>
        private bool heartbeatRetrying;
        /// <summary>
        /// Time of the last heartbeat reply and the base for HEARTBEAT_INTERVAL. It starts at
        /// DateTime.MinValue, which has no effect because initialHeartbeatSent forces the first
        /// send.
        /// </summary>
        private DateTime lastHeartbeatMsgRecvTime;
        /// <summary>
        /// Time of the last heartbeat sent and the base for HEARTBEAT_TIMEOUT.
        /// </summary>
        private DateTime lastHeartbeatSentTime;
        public OnConnectedDelegate OnConnected;
        public OnDisconnectedDelegate OnDisconnected;
        public OnExceptionDelegate OnException;
        public OnLogMessageDelegate OnLogMessage;
        public OnUtcHeartbeatDelegate OnUtcHeartbeat;
        /// <summary>
        /// Bound once in Awake and attached to each new NetonConnection in Connect, so every
        /// connection calls back into the same instance methods.
        /// </summary>
        private NetonConnection.OnConnectDelegate netonConnectionConnectDelegate;
        private NetonConnection.OnDisconnectDelegate netonConnectionDisconnectDelegate;
        private NetonConnection.OnMessageDelegate netonConnectionMessageDelegate;
        private NetonConnection.OnExceptionDelegate netonConnectionExceptionDelegate;
        private NetonConnection.OnLogMessageDelegate netonConnectionLogMessageDelegate;

        public NetonClient.ClientState CurrentClientState { get { return state; } }
        public string SessionId { get { return _sessionId; } }
        /// <summary>
        /// Private so instances come only from Instance; runs Awake to set the initial state and
        /// bind the connection delegates.
        /// </summary>
        private NetonClient()
        {
            Awake();
        }
        /// <summary>
        /// Finalizer that disconnects any connection still held when the garbage collector collects
        /// this instance.
        /// </summary>
        ~NetonClient()
        {
            OnDestroy();
        }

        /// <summary>
        /// Lazily creates the single instance. The outer null check skips the lock after creation;
        /// the inner check stops two threads that both saw null from each creating a client.
        /// </summary>
        public static NetonClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceMutex)
                    {
                        if (_instance == null)
                            _instance = new NetonClient();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// state is mostly updated in Update, so this can lag the connection itself until the next
        /// Think.
        /// </summary>
        public bool IsConnected { get { return state == ClientState.GateConnectedSuccess; } }

        public bool IsRetryingHeartbeat { get { return heartbeatRetrying; } }

        public Dictionary<string, string> typeAssemblies { get; private set; }

        /// <summary>
        /// Sets state to Unauthorize and caches the five instance-method delegates that Connect
        /// later hands to each NetonConnection.
        /// </summary>
        protected void Awake()
        {
            state = ClientState.Unauthorize;
            // Bind delegates
            netonConnectionConnectDelegate = OnNetonConnectionConnect;
            netonConnectionDisconnectDelegate = OnNetonConnectionDisconnect;
            netonConnectionMessageDelegate = OnNetonConnectionMessage;
            netonConnectionExceptionDelegate = OnNetonConnectionException;
            netonConnectionLogMessageDelegate = OnNetonConnectionLogMessage;
        }

        /// <summary>
        /// Default handler that runs first for a Register request. On success, info is the response
        /// body: it is decoded as JSON, its "token" is persisted under the PlayerPrefs key LGToken,
        /// its "session_id" becomes SessionId, and Connect opens the gate connection. If the
        /// decoded value is not a Hashtable, hashtable is null and the indexer throws; the caller's
        /// handler later in the list then does not run. Failures are ignored here.
        /// </summary>
        public void OnRegisterFinishedDefault(bool success, string info)
        {
            if (success)
            {
                LoggerSingleton<NetonLogger>.Info("OnRegisterFinishedDefault is Success");
                Hashtable hashtable = UtilsJson.JsonDecode(info) as Hashtable;
                string token = hashtable["token"] as string;
                PlayerPrefs.SetString("LGToken", token);
                PlayerPrefs.Save();
                LoggerSingleton<NetonLogger>.Info("OnRegisterFinishedDefault is save");
                _sessionId = hashtable["session_id"] as string;
                LoggerSingleton<NetonLogger>.Info("OnRegisterFinishedDefault is session");
                Connect();

                LoggerSingleton<NetonLogger>.Info("OnRegisterFinishedDefault is connect");
            }
        }

        /// <summary>
        /// Login counterpart of OnRegisterFinishedDefault, with the same steps minus the progress
        /// logging: persist "token" as LGToken, store "session_id", then call Connect.
        /// </summary>
        public void OnLoginFinishedDefault(bool success, string info)
        {
            if (success)
            {
                Hashtable hashtable = UtilsJson.JsonDecode(info) as Hashtable;
                var token = hashtable["token"] as string;
                PlayerPrefs.SetString("LGToken", token);
                PlayerPrefs.Save();
                _sessionId = hashtable["session_id"] as string;
                Connect();
            }
        }

        /// <summary>
        /// Bind counterpart with the same steps as the login handler; a successful bind also
        /// replaces the stored token and reconnects through Connect.
        /// </summary>
        public void OnBindFinishedDefault(bool success, string info)
        {
            if (success)
            {
                Hashtable hashtable = UtilsJson.JsonDecode(info) as Hashtable;
                var token = hashtable["token"] as string;
                PlayerPrefs.SetString("LGToken", token);
                PlayerPrefs.Save();
                _sessionId = hashtable["session_id"] as string;
                Connect();
            }
        }

        /// <summary>
        /// On success, resets state to Unauthorize, deletes the LGToken key and clears SessionId
        /// before disconnecting. Disconnect then sets GateDisconnecting if a connection object
        /// exists, so Unauthorize remains only when there is none.
        /// </summary>
        public void OnLogoutFinishedDefault(bool success, string info)
        {
            if (success)
            {
                state = ClientState.Unauthorize;
                PlayerPrefs.DeleteKey("LGToken");
                PlayerPrefs.Save();
                _sessionId = string.Empty;
                Disconnect();
            }
        }

        /// <summary>
        /// Starts one HTTP POST to the login server and returns without waiting; Update polls it.
        /// param must not be null, and every value in it must be a string, since each is cast to
        /// string as it becomes a form field. The caller's onAccountFinish may be null, in which
        /// case only the default handler runs.
        /// </summary>
        public void SendAccountMessage(AccountRequestType requestType, OnAccountFinishDelegate onAccountFinish,
            Hashtable param)
        {
            LoggerSingleton<NetonLogger>.Info("SendAccountMessage " + requestType);
            string request_uri = null;
            // Set before the switch so any request type enters the polling path in Update; Logout
            // then changes it to Unauthorizing, which Update also polls.
            state = ClientState.Authorizing;
            switch (requestType)
            {
                case AccountRequestType.Login:
                    state = NetonClient.ClientState.Authorizing;
                    request_uri = NetonConfig.GetHttpLoginServerUri() + "/login";
                    // Delegate.Combine puts the default handler first, so the token and session id
                    // are stored and Connect is called before the caller's handler runs.
                    this.onAccountFinish = (OnAccountFinishDelegate)Delegate.Combine(new OnAccountFinishDelegate(OnLoginFinishedDefault), onAccountFinish);
                    break;
                case AccountRequestType.Register:
                    state = NetonClient.ClientState.Authorizing;
                    request_uri = NetonConfig.GetHttpLoginServerUri() + "/register";
                    this.onAccountFinish = (OnAccountFinishDelegate)Delegate.Combine(new OnAccountFinishDelegate(OnRegisterFinishedDefault), onAccountFinish);
                    break;
                case AccountRequestType.Bind:
                    state = NetonClient.ClientState.Authorizing;
                    request_uri = NetonConfig.GetHttpLoginServerUri() + "/bind";
                    this.onAccountFinish = (OnAccountFinishDelegate)Delegate.Combine(new OnAccountFinishDelegate(OnBindFinishedDefault), onAccountFinish);
                    break;
                case AccountRequestType.Logout:
                    state = NetonClient.ClientState.Unauthorizing;
                    request_uri = NetonConfig.GetHttpLoginServerUri() + "/logout";
                    this.onAccountFinish = (OnAccountFinishDelegate)Delegate.Combine(new OnAccountFinishDelegate(OnLogoutFinishedDefault), onAccountFinish);
                    break;
            }

            WWWForm form = new WWWForm();

            foreach (string key in param.Keys)
            {
                form.AddField(key, (string)param[key]);
            }
            // Creating the WWW object starts the request; Update checks isDone on it on each call.
            accountRequest = new WWW(request_uri, form);
        }

        /// <summary>
        /// Forwards an exception together with merged stack frames to OnException; with no
        /// subscriber, the exception is dropped.
        /// </summary>
        public void OnNonNetonException(Exception ex, List<StackFrame> stackFrames)
        {
            if (this.OnException != null)
            {
                this.OnException(ex, stackFrames);
            }
        }

        /// <summary>
        /// First half of Think. It completes a finished account request, mirrors the connection's
        /// state into state, pumps the connection's queue, and logs any state change seen within
        /// this call. Exceptions are caught here, so a failing account handler or connection call
        /// does not stop LateUpdate from running.
        /// </summary>
        protected void Update()
        {
            try
            {
                //
                // Process authentication request
                //
                ClientState stateNow = state;
                switch (stateNow)
                {
                    case ClientState.Unauthorizing:
                    case ClientState.Authorizing:
                        {
                            // Once the request is done, state leaves Authorizing or Unauthorizing,
                            // so the handler list runs exactly once per request.
                            if (accountRequest.isDone)
                            {
                                if (string.IsNullOrEmpty(accountRequest.error))
                                {
                                    // state is changed before the handlers run because the
                                    // defaults call Connect or Disconnect, which set their own
                                    // state; assigning afterwards would overwrite it. Example: a
                                    // successful login moves Authorizing to AuthorizedSuccess,
                                    // Connect then sets GateConnecting and creates the connection,
                                    // and the block below mirrors that connection's state.
                                    state = ClientState.AuthorizedSuccess;
                                    onAccountFinish(true, accountRequest.text);
                                }
                                else
                                {
                                    // On failure the handlers receive the error text, not the
                                    // body. The default handlers ignore failures, so state stays
                                    // AuthorizedFailed unless an existing connection is mirrored
                                    // below.
                                    state = ClientState.AuthorizedFailed;
                                    onAccountFinish(false, accountRequest.error);
                                }
                            }
                        }
                        break;
                }

                //
                // Processing connection changes
                //
                if (connection != null)
                {
                    // Once a connection exists, its state overrides the client state each frame,
                    // including any account state set earlier in the same call, except while an
                    // account request is pending.
                    if (state != ClientState.Authorizing && state != ClientState.Unauthorizing)
                    switch (connection.State)
                    {
                        case NetonConnection.ConnectionState.Connected:
                            state = NetonClient.ClientState.GateConnectedSuccess;
                            break;
                        case NetonConnection.ConnectionState.Connecting:
                            state = NetonClient.ClientState.GateConnecting;
                            break;
                        case NetonConnection.ConnectionState.Disconnected:
                            state = NetonClient.ClientState.GateDisconnected;
                            break;
                        case NetonConnection.ConnectionState.Disconnecting:
                            state = NetonClient.ClientState.GateDisconnecting;
                            break;
                    }
                    // Runs on every Think while a connection object exists, including after it has
                    // disconnected.
                    connection.ProcessQueue();
                }
                // stateNow was captured before the account step, so this logs the net change
                // across the whole call rather than each intermediate step.
                if (stateNow != state)
                {
                    LoggerSingleton<NetonLogger>.Debug("[NetonClient] ClientState " + stateNow + " changed to: " + state);
                }
            }
            catch (NetonException nsException)
            {
                // NetonException carries the underlying exception in its exception field, which is
                // what gets logged along with the current environment stack.
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                // For other exceptions, the exception's own frames come first, followed by the
                // frames above this method (the first frame is skipped), and both go to
                // OnNonNetonException.
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }

        }

        /// <summary>
        /// Disconnects with ClientInitiated; also reached from the finalizer.
        /// </summary>
        protected void OnDestroy()
        {
            Disconnect();
        }

        /// <summary>
        /// Should be called by just one thread. 
        /// </summary>
        public void Think()
        {
            Update();
            LateUpdate();
        }

        /// <summary>
        /// Opens a fresh gate connection to the address and port from NetonConfig, always replacing
        /// any existing connection. state is set to GateConnecting first, and the heartbeat flags
        /// are reset so that the first heartbeat goes out as soon as the new connection is mirrored
        /// as GateConnectedSuccess.
        /// </summary>
        public void Connect()
        {
            try
            {
                state = ClientState.GateConnecting;
                if (connection != null)
                {
                    LoggerSingleton<NetonLogger>.Info("[NetonClient] Connect called when NetonConnection thought we were already connected. Socket exception perhaps?");
                    LoggerSingleton<NetonLogger>.Info("[NetonClient] Set the old connection:{0}'s onConnectDelegate to null before reconnect with a new connection in NetonClient.Connect", connection);
                    // Detaching the callbacks before disconnecting the old connection keeps its
                    // events from reaching this client. Otherwise OnNetonConnectionDisconnect
                    // could reset the heartbeat and set GateDisconnected while the new connection
                    // is being set up.
                    connection.onConnectDelegate = null;
                    connection.onDisconnectDelegate = null;
                    connection.onMessageDelegate = null;
                    connection.onExceptionDelegate = null;
                    connection.onLogMessageDelegate = null;
                    connection.Disconnect(NetonConfig.DisconnectReason.ClientInitiated);
                    connection = null;
                }

                connection = new NetonConnection();
                ResetHeartbeatState();
                LoggerSingleton<NetonLogger>.Info("[NetonClient] Set the new connection:{0}'s onConnectDelegate to {1} in NetonClient.Connect",
                    connection, netonConnectionConnectDelegate);
                // Callbacks are attached before connection.Connect, so any event raised during the
                // connect attempt reaches this client.
                connection.onConnectDelegate = netonConnectionConnectDelegate;
                connection.onDisconnectDelegate = netonConnectionDisconnectDelegate;
                connection.onMessageDelegate = netonConnectionMessageDelegate;
                connection.onExceptionDelegate = netonConnectionExceptionDelegate;
                connection.onLogMessageDelegate = netonConnectionLogMessageDelegate;
                LoggerSingleton<NetonLogger>.Debug("[NetonClient] Begin Connection Process, Server: {0}, Port: {1}",
                    NetonConfig.GetCurrentConnectedGateServerAddress(), NetonConfig.GetCurrentConnectedGateServerPort());
                connection.Connect(NetonConfig.GetCurrentConnectedGateServerAddress(),
                    NetonConfig.GetCurrentConnectedGateServerPort());
            }
            catch (SocketException se)
            {
                // The SocketException is logged and answered with Disconnect(ConnectFailed). The
                // new connection object stays in place, so Update keeps mirroring its state
                // afterwards.
                LoggerSingleton<NetonLogger>.Warn("[NetonClient] Caught SocketException when trying to connect - device is likely offline");
                Disconnect(NetonConfig.DisconnectReason.ConnectFailed);
                ExceptionDetailsToErrorLog(se, Environment.StackTrace);
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        /// <summary>
        /// Public entry point; the reason is always ClientInitiated.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(NetonConfig.DisconnectReason.ClientInitiated);
        }

        /// <summary>
        /// Resets the heartbeat flags even when there is no connection. With a connection, state
        /// becomes GateDisconnecting and the connection is asked to close. The object itself is
        /// kept; GateDisconnected comes later from OnNetonConnectionDisconnect or from Update's
        /// mirroring.
        /// </summary>
        private void Disconnect(NetonConfig.DisconnectReason reason)
        {
            try
            {
                ResetHeartbeatState();
                if (connection != null)
                {
                    state = ClientState.GateDisconnecting;
                    connection.Disconnect(reason);
                }
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }


        /// <summary>
        /// Registers the handler for responses whose transaction equals passthrough and, when
        /// timeout is positive, a timeout of that many seconds. A timeout of zero or less, or a
        /// null timeoutCallback, registers no timeout.
        /// </summary>
        public void RegisterForMessage(string passthrough, OnMessageDelegate onResponse, TimeoutCallback timeoutCallback, float timeout)
        {
            //no duplicates
            if (passthroughCallbacks.ContainsKey(passthrough))
            {
                passthroughCallbacks[passthrough] = onResponse;
            }
            else
            {
                passthroughCallbacks.Add(passthrough, onResponse);
            }

            //add a timout to the list
            if (timeout > 0)
            {
                // If a timeout for this passthrough is still waiting, Dictionary.Add in SetTimeout
                // throws. The exception goes to OnNonNetonException and the earlier deadline
                // stays; UnregisterFromMessage clears it.
                SetTimeout(timeoutCallback, timeout, passthrough);
            }
        }

        /// <summary>
        /// Removes both the response handler and any pending timeout for the key; each Remove does
        /// nothing if the key is absent.
        /// </summary>
        public void UnregisterFromMessage(string passthrough)
        {
            //remove
            passthroughCallbacks.Remove(passthrough);
            //remove timeout
            waitingTimeouts.Remove(passthrough);
        }

        /// <summary>
        /// push data request callback
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="function">Function.</param>
        public void RegisterToNotification(Type type, OnMessageDelegate function)
        {
            // Subscribers are keyed by exact runtime type, and TriggerMessageDelegates looks up
            // message.GetType(), so a handler registered for a base type does not receive derived
            // messages. The HashSet ignores a second registration of an equal delegate.
            try
            {
                HashSet<OnMessageDelegate> messageDelegates;
                if (pushCallbacks.TryGetValue(type, out messageDelegates))
                {
                    messageDelegates.Add(function);
                    LoggerSingleton<NetonLogger>.Debug("RegisterToNotification Add function to delegates from Notification: {0}", type);
                }
                else
                {
                    messageDelegates = new HashSet<OnMessageDelegate>();
                    messageDelegates.Add(function);
                    pushCallbacks[type] = messageDelegates;
                    LoggerSingleton<NetonLogger>.Debug("RegisterToNotification Make a new delegates to add function from Notification: {0}", type);
                }
            }
            catch (Exception exception)
            {
                ExceptionDetailsToErrorLog(exception, Environment.StackTrace);
            }
        }

        /// <summary>
        /// Removes one handler for the type; the set stays in pushCallbacks even when empty, and an
        /// unknown type is ignored.
        /// </summary>
        public void UnRegisterFromNotification(Type type, OnMessageDelegate function)
        {
            try
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonClient] UnRegisterFromNotification: {0}", type);
                HashSet<OnMessageDelegate> messageDelegates;

                if (pushCallbacks.TryGetValue(type, out messageDelegates))
                {
                    messageDelegates.Remove(function);
                }
            }
            catch (Exception exception)
            {
                ExceptionDetailsToErrorLog(exception, Environment.StackTrace);
            }
        }

        /// <summary>
        /// send the message to server.
        /// </summary>
        /// <returns><c>true</c>, if the message was sent, <c>false</c> otherwise.</returns>
        /// <param name="message">Message.</param>
        public bool Send(object message)
        {
            try
            {
                // Only GateConnectedSuccess sends; any other state returns false without queueing,
                // so messages sent while connecting are not kept. The state tested is the one last
                // set by Update, Connect, Disconnect or the disconnect callback, not a live socket
                // query. Caught exceptions also return false.
                ClientState stateNow = state;
                switch (stateNow)
                {
                    case ClientState.GateConnectedSuccess:
                        connection.Send(message);
                        return true;
                    default:
                        return false;
                }
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
                return false;
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);


                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
                return false;
            }
        }

        /// <summary>
        /// Passes a log line to the OnLogMessage subscriber, if any; an exception from the
        /// subscriber goes to OnNonNetonException instead of propagating.
        /// </summary>
        public void LogMessage(string messageText, EnumNetonLogLevel logLevel, int systemId)
        {
            if (this.OnLogMessage != null)
            {
                try
                {
                    this.OnLogMessage(messageText, logLevel, systemId);
                }
                catch (Exception exception)
                {
                    StackTrace thisStack = new StackTrace(1, true);
                    StackTrace exceptionStack = new StackTrace(exception, true);

                    var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                    nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                    OnNonNetonException(exception, nonNetonExceptionStack);
                }
            }
        }

        /// <summary>
        /// Called by the connection with the outcome of a connect attempt and only relays it to
        /// OnConnected; state itself follows connection.State in Update.
        /// </summary>
        private void OnNetonConnectionConnect(bool success)
        {
            try
            {
                if (OnConnected != null)
                    OnConnected(success);
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        /// <summary>
        /// Logs connection-side exceptions without an environment stack, so
        /// ExceptionDetailsToErrorLog omits that section; a NetonException is unwrapped to its
        /// inner exception first.
        /// </summary>
        private void OnNetonConnectionException(Exception ex)
        {
            if (ex is NetonException)
            {
                ExceptionDetailsToErrorLog(((NetonException)ex).exception, null);
            }
            else
            {
                ExceptionDetailsToErrorLog(ex, null);
            }
        }

        /// <summary>
        /// Connection log lines are relayed with systemId 0.
        /// </summary>
        private void OnNetonConnectionLogMessage(string messageText, EnumNetonLogLevel logLevel)
        {
            LogMessage(messageText, logLevel, 0);
        }

        /// <summary>
        /// Clears the heartbeat flags and sets GateDisconnected before notifying OnDisconnected. A
        /// handler that calls Connect again therefore starts from a reset heartbeat, and its
        /// GateConnecting state is not overwritten afterwards by this method.
        /// </summary>
        private void OnNetonConnectionDisconnect(NetonConfig.DisconnectReason reason)
        {
            try
            {
                ResetHeartbeatState();
                state = ClientState.GateDisconnected;
                if (OnDisconnected != null)
                {
                    OnDisconnected(reason);
                }
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        private void OnNetonConnectionMessage(object message)
        {
            try
            {
                // Only NetonMsg instances are handled; anything else is logged and dropped, so
                // TriggerMessageDelegates sees only NetonMsg from this path.
                var isNetonMsg = message is NetonMsg;
                if (isNetonMsg)
                {
                    // Heartbeat replies only clear the waiting and retrying flags and record the
                    // receive time, which restarts the HEARTBEAT_INTERVAL countdown in
                    // CheckTimeouts.
                    if (message is NetonMsgHeartBeat)
                    {
                        // This is a heartbeat message. Don't allow it to trigger out callbacks, as it may cause problems down stream.
                        lastHeartbeatMsgRecvTime = DateTime.Now;
                        waitingForHeartbeatResponse = false;
                        heartbeatRetrying = false;
                    }
                    else
                    {
                        TriggerMessageDelegates(message);
                    }
                }
                else
                {
                    LoggerSingleton<NetonLogger>.Warn("[NetonClient] Message is Not an NetonMsg");
                }
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        /// <summary>
        /// Delivers a message first to every push subscriber for its exact type, then to the
        /// passthrough handler matching its transaction. Each handler runs in its own try block, so
        /// one failing handler does not stop the others.
        /// </summary>
        private void TriggerMessageDelegates(object message)
        {
            HashSet<OnMessageDelegate> pushDelegates;
            if (pushCallbacks.TryGetValue(message.GetType(), out pushDelegates))
            {
                // Iterating a copy lets a handler register or unregister for this type during
                // delivery without breaking enumeration of the set.
                List<OnMessageDelegate> copyPushDelegates = pushDelegates.ToList();
                if (copyPushDelegates != null)
                {
                    foreach (var messageDelegate in copyPushDelegates)
                    {
                        try
                        {
                            LoggerSingleton<NetonLogger>.Info("Receive push at timestamp in milliseconds: {0} \n" + "{1}:{2}", TimeUtils.GetTimeStampInMilliseconds(), message.GetType(), message.ToString());
                            LoggerSingleton<NetonLogger>.Info("messageDelegate{0}", messageDelegate);
                            messageDelegate(message);
                        }
                        catch (Exception exception)
                        {
                            ExceptionDetailsToErrorLog(exception, Environment.StackTrace);
                        }
                    }
                }
            }

            // If this is a NetonMsg, also call for passthrough callbacks
            if (typeof(NetonMsg).IsAssignableFrom(message.GetType()))
            {
                OnMessageDelegate setCallback;
                NetonMsg msgSet = (NetonMsg)message;
                // A null transaction cannot be a dictionary key, so such messages are only logged.
                if (msgSet.transaction == null)
                {
                    LoggerSingleton<NetonLogger>.Warn("[NetonClient] Message passthrough set to null:\n" + message.ToString());
                }
                else if (passthroughCallbacks.TryGetValue(((NetonMsg)message).transaction, out setCallback))
                {
                    try
                    {
                        LoggerSingleton<NetonLogger>.Info("Received response at timestamp in milliseconds: {0} \n" + "{1}:{2}", TimeUtils.GetTimeStampInMilliseconds(), message.GetType(), message.ToString());
                        // The handler is not removed and its timeout is not cleared here; unless
                        // UnregisterFromMessage is called, the timeout still fires at its deadline
                        // after a response.
                        setCallback(message);
                    }
                    catch (Exception exception)
                    {
                        ExceptionDetailsToErrorLog(exception, Environment.StackTrace);
                    }

                }
            }
        }

        /// <summary>
        /// Clears the three heartbeat flags so the next connected CheckTimeouts sends an initial
        /// heartbeat; the recorded send and receive times are left unchanged.
        /// </summary>
        public void ResetHeartbeatState()
        {
            LoggerSingleton<NetonLogger>.Debug("ResetHeartbeatState");
            waitingForHeartbeatResponse = false;
            heartbeatRetrying = false;
            initialHeartbeatSent = false;
        }

        /// <summary>
        /// Adds a timeout for passthrough, due interval seconds from now. A null callback adds
        /// nothing. A key already present, or a null passthrough, makes Add throw; this is caught
        /// and forwarded to OnNonNetonException.
        /// </summary>
        public void SetTimeout(TimeoutCallback timeoutCallback, float interval, string passthrough)
        {
            try
            {
                if (timeoutCallback == null)
                {
                    return;
                }
                waitingTimeouts.Add(passthrough, new TimeoutCallbackPair(timeoutCallback, interval));
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        /// <summary>
        /// Second half of LateUpdate. It fires at most one expired passthrough timeout per call and
        /// then runs the heartbeat state machine, which only acts in GateConnectedSuccess.
        /// </summary>
        private void CheckTimeouts()
        {
            // The early return skips the heartbeat checks as well. Deadlines are absolute ticks,
            // so any that passed during a pause fire, one per call, once the pause ends.
            if (GameStateMachine.Instance != null && GameStateMachine.Instance.IsPaused)
            {
                return; //do not check timeout if the game is paused
            }

            long ticksNow = DateTime.Now.Ticks;
            //check timeouts
            foreach (var item in waitingTimeouts)
            {
                if (item.Value.time <= ticksNow)
                {
                    try
                    {
                        // A fired timeout is also treated as a sign of a dead link. Unless a retry
                        // is already in progress, it sends a retry heartbeat and sets
                        // heartbeatRetrying, so one more missed heartbeat reply disconnects.
                        item.Value.timeoutCallback();
                        LoggerSingleton<NetonLogger>.Debug("[NetonClient] Request timed out, so let's skip ahead to a 'retry' heartbeat");
                        // On transaction timeout a retry heartbeat will be sent out immediately
                        if (heartbeatRetrying == false)
                        {
                            heartbeatRetrying = true;
                            SendHeartbeat();
                        }
                        else
                        {
                            LoggerSingleton<NetonLogger>.Debug("[NetonClient] Nevermind last log, heartbeat is already retrying so no need");
                        }
                    }
                    catch (NetonException nsException)
                    {
                        ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
                    }
                    catch (Exception exception)
                    {
                        StackTrace thisStack = new StackTrace(1, true);
                        StackTrace exceptionStack = new StackTrace(exception, true);



                        var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                        nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                        OnNonNetonException(exception, nonNetonExceptionStack);
                    }
                    finally
                    {
                        // Removing in finally means a throwing callback still clears its timeout.
                        waitingTimeouts.Remove(item.Key);
                    }
                    // Removing the entry changes the dictionary being enumerated, so the loop must
                    // stop here; other expired timeouts wait for later calls.
                    break; //found early break out of loop
                }
            }

            //Check heartbeat
            if (state == ClientState.GateConnectedSuccess)
            {
                // heartbeat interval stuff
                if (!initialHeartbeatSent || ((ticksNow - lastHeartbeatMsgRecvTime.Ticks > HEARTBEAT_INTERVAL) && !waitingForHeartbeatResponse))
                {
                    // This branch runs when no heartbeat has gone out since the last reset, or
                    // when more than 6 seconds have passed since the last reply and none is
                    // outstanding. Example: with a reply at t = 0 s, the next heartbeat goes out
                    // on the first check after t = 6 s.
                    if (!initialHeartbeatSent)
                    {
                        initialHeartbeatSent = true;
                    }
                    SendHeartbeat();
                }
                else if (waitingForHeartbeatResponse && (ticksNow - lastHeartbeatSentTime.Ticks > HEARTBEAT_TIMEOUT))
                {
                    // Reached when a heartbeat has been outstanding more than 6 seconds. Trace:
                    // sent at t = 0 with no reply; after t = 6 s a retry is sent and
                    // heartbeatRetrying is set; with still no reply after t = 12 s the connection
                    // is closed with Timeout.
                    if (heartbeatRetrying)
                    {
                        waitingForHeartbeatResponse = false;
                        LoggerSingleton<NetonLogger>.Info("[NetonClient] No heartbeat response received twice in a row, assume we're disconnected");
                        Disconnect(NetonConfig.DisconnectReason.Timeout);
                    }
                    else
                    {
                        LoggerSingleton<NetonLogger>.Info("[NetonClient] No heartbeat response received - retrying..");
                        heartbeatRetrying = true;
                        SendHeartbeat();
                    }
                }
            }
        }

        /// <summary>
        /// Records the send time and marks a reply as outstanding before calling
        /// NetonUtils.SendHeartBeat, so the timeout branch measures from this moment.
        /// </summary>
        private void SendHeartbeat()
        {
            lastHeartbeatSentTime = DateTime.Now;
            waitingForHeartbeatResponse = true;
            NetonUtils.SendHeartBeat();
        }

        /// <summary>
        /// Builds a heartbeat with an empty data table and hands it to NetonUtils.SendNetonMsg
        /// together with HeartbeatTimeoutOnApplicationResume, which disconnects and asks NetonMgr
        /// for a manual reconnect.
        /// </summary>
        public void SendHeartbeatOnApplicationResume()
        {
            Hashtable data = new Hashtable();
            NetonMsgHeartBeat message = new NetonMsgHeartBeat(data);
            NetonUtils.SendNetonMsg(message, null, 1f, HeartbeatTimeoutOnApplicationResume, false);
        }

        /// <summary>
        /// Drops the current connection if IsConnected is true, then asks NetonMgr to reconnect;
        /// the reconnect request is made whether or not a connection was open.
        /// </summary>
        void HeartbeatTimeoutOnApplicationResume(NetonTalk talk)
        {
            LoggerSingleton<AppLogger>.Debug("HeartbeatTimeoutOnApplicationResume ManualReconnect");
            if (this.IsConnected)
            {
                Instance.Disconnect();
            }
            NetonMgr.Instance.ManualReconnect();
        }

        /// <summary>
        /// Runs from the last entry to the first so that RemoveAt(i) does not shift entries still
        /// to be visited. A predicate that throws is treated as met and removed, so it is not
        /// retried on every call.
        /// </summary>
        private void CheckConditions()
        {
            for (int i = conditions.Count - 1; i >= 0; --i)
            {
                bool conditionMet = false;
                try
                {
                    conditionMet = conditions[i]();
                }
                catch (NetonException nsException)
                {
                    conditionMet = true;
                    ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
                }
                catch (Exception exception)
                {
                    conditionMet = true;
                    StackTrace thisStack = new StackTrace(1, true);
                    StackTrace exceptionStack = new StackTrace(exception, true);

                    var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                    nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                    OnNonNetonException(exception, nonNetonExceptionStack);
                }
                finally
                {
                    if (conditionMet)
                    {
                        conditions.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a predicate unless it is null or already listed; Contains compares delegates by
        /// target and method, so adding the same method on the same object twice keeps one entry.
        /// </summary>
        public void AddConditionalCallback(ConditionalCallback conditionalCallback)
        {
            try
            {
                if (conditionalCallback == null)
                {
                    return;
                }

                if (!conditions.Contains(conditionalCallback))
                {
                    conditions.Add(conditionalCallback);
                }
            }
            catch (NetonException nsException)
            {
                ExceptionDetailsToErrorLog(nsException.exception, Environment.StackTrace);
            }
            catch (Exception exception)
            {
                StackTrace thisStack = new StackTrace(1, true);
                StackTrace exceptionStack = new StackTrace(exception, true);

                var nonNetonExceptionStack = exceptionStack.GetFrames().ToList();
                nonNetonExceptionStack.AddRange(thisStack.GetFrames().ToList());
                OnNonNetonException(exception, nonNetonExceptionStack);
            }
        }

        /// <summary>
        /// Runs after Update within Think, so conditions, timeouts and heartbeats see the state
        /// that Update just mirrored from the connection.
        /// </summary>
        private void LateUpdate()
        {
            CheckConditions();
            CheckTimeouts();
        }

        /// <summary>
        /// Builds one warning log entry from the optional Data["Details"] text, the exception type
        /// and message, the environment stack where it was caught (if given), and the exception's
        /// own stack. The three multiline regular expressions drop every environment-stack line
        /// that mentions get_StackTrace, OnBnConnectionException or ExceptionEvent, together with
        /// its trailing newlines.
        /// </summary>
        public void ExceptionDetailsToErrorLog(Exception ex, string stackTrace)
        {
            if (!string.IsNullOrEmpty(stackTrace))
            {
                stackTrace = Regex.Replace(stackTrace, @"(?m)^.*get_StackTrace.*\n*", string.Empty, RegexOptions.Compiled);
                stackTrace = Regex.Replace(stackTrace, @"(?m)^.*OnBnConnectionException.*\n*", string.Empty, RegexOptions.Compiled);
                stackTrace = Regex.Replace(stackTrace, @"(?m)^.*ExceptionEvent.*\n*", string.Empty, RegexOptions.Compiled);
            }


            var stringBuilder = new StringBuilder();
            // Data["Details"] is cast to string, so it must be absent or hold a string for this
            // check to pass.
            if (!string.IsNullOrEmpty((string)ex.Data["Details"]))
            {
                stringBuilder.AppendLine((string)ex.Data["Details"]);
            }
            stringBuilder.AppendLine("Exception type: " + ex.GetType());
            stringBuilder.AppendLine("Details: " + ex.Message);

            if (!string.IsNullOrEmpty(stackTrace))
            {
                stringBuilder.AppendLine("Environment stack trace (where exception was caught): \n" + stackTrace);
            }

            stringBuilder.AppendLine("Exception stack trace: \n" + ex.StackTrace);

            LoggerSingleton<NetonLogger>.Warn(stringBuilder.ToString());
        }

        /// <summary>
        /// Invoked by Update with true and the response body on success, or false and the request's
        /// error text on failure; the second parameter carries whichever applies.
        /// </summary>
        public delegate void OnAccountFinishDelegate(bool success, string error);
        public delegate void OnConnectedDelegate(bool success);

        public delegate void OnDisconnectedDelegate(NetonConfig.DisconnectReason reason);

        public delegate void OnExceptionDelegate(Exception ex, List<StackFrame> stackFrames);

        public delegate void OnLogMessageDelegate(string messageText, EnumNetonLogLevel logLevel, int systemId);

        /// <summary>
        /// Used for both push subscribers and passthrough handlers; the argument is the message
        /// object as received from the connection.
        /// </summary>
        public delegate void OnMessageDelegate(object message);

        public delegate void OnUtcHeartbeatDelegate(System.DateTime currentTime);

        public delegate void RequestTimeoutCallback();

        public delegate void TimeoutCallback();

        /// <summary>
        /// Returning true marks the condition as met, and CheckConditions then removes it from the
        /// list.
        /// </summary>
        public delegate bool ConditionalCallback();
    }
}
