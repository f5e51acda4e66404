/*
 * Client-side front end over the NetonClient singleton for sending request talks and recovering
 * from lost connections. Neton is a lazily created singleton that wires NetonClient callbacks,
 * forwards Think and Disconnect while catching exceptions, and sends talks. It keeps two
 * thread-safe queues of NetonTalkTimeoutActionPair: talks waiting to be sent after a reconnect,
 * and talks that timed out. Timed-out talks can be resent, cancelled through their custom actions,
 * or moved into the pending queue, which ResendPendingTalksAfterReconnect drains once the client
 * is connected again.
 */
namespace MELVITIA.Neton {
using System;
using Telnenex.SailCraft.Common;

    /// <summary>
    /// Pairs a talk with optional callbacks that ResendTimedoutTalks and CancelTimedoutTalks call
    /// in place of their default handling; a null action means the default, which is resending a
    /// copy or simply dropping the talk.
    /// </summary>
    public class NetonTalkTimeoutActionPair {
        public NetonTalk timeoutTalk;
        public Action<NetonTalk> customRetryAction;
        public Action<NetonTalk> customCancelAction;

        public NetonTalkTimeoutActionPair(NetonTalk timeoutTalk, Action<NetonTalk> retryAction, Action<NetonTalk> cancelAction)
        {
            this.timeoutTalk = timeoutTalk;
            customRetryAction = retryAction;
            customCancelAction = cancelAction;
        }
    }

	public class Neton {
		private static readonly object	mMutext		= new object();
		private static Neton 			mInstance	=  null;
        /// <summary>
        /// Talks held until the client is connected again; filled by Send while disconnected and by
        /// DumpTimedoutTalkQueueToPendingQueue.
        /// </summary>
        private BrainTechLLC.ThreadSafeObjects.ThreadSafeQueue<NetonTalkTimeoutActionPair> mPendingToSendAfterReconnectTalkActionPairQueue = new BrainTechLLC.ThreadSafeObjects.ThreadSafeQueue<NetonTalkTimeoutActionPair>();
        /// <summary>
        /// Talks reported through EnqueueTalkToTimedoutQueue, waiting to be resent, cancelled or
        /// moved into the pending queue.
        /// </summary>
        private BrainTechLLC.ThreadSafeObjects.ThreadSafeQueue<NetonTalkTimeoutActionPair> mTimedoutTalkActionPairQueue = new BrainTechLLC.ThreadSafeObjects.ThreadSafeQueue<NetonTalkTimeoutActionPair>();

        private Neton()
		{
		}

		/// <summary>
		/// Double-checked locking: the outer test avoids the lock once the instance exists, and the
		/// inner test stops two racing first calls from each creating one.
		/// </summary>
		public static Neton Instance {
			get {
				if (mInstance == null)
				{
					lock (mMutext) {
						if (mInstance == null) {
							mInstance = new Neton ();
						}
					}
				}
				return mInstance;
			}
		}


        /// <summary>
        /// Registers the given log, exception and disconnect handlers on NetonClient, plus this
        /// class's empty UTC heartbeat handler.
        /// </summary>
        public void InitNeton(
            NetonClient.OnLogMessageDelegate onLogMessage,
            NetonClient.OnDisconnectedDelegate onDisconnected,
            NetonClient.OnExceptionDelegate onException
        )
        {
            NetonClient.Instance.OnUtcHeartbeat = OnUtcHeartbeat;
            NetonClient.Instance.OnLogMessage = onLogMessage;
            NetonClient.Instance.OnException = onException;
            NetonClient.Instance.OnDisconnected = onDisconnected; 

            LoggerSingleton<NetonLogger>.Info("Neton initialized.");
        }
        
		public void Disconnect () {
			try {
				LoggerSingleton<NetonLogger>.Info ("Client start to disconnect...");
				NetonClient.Instance.Disconnect();		
			} catch (Exception e) {
				NetonClient.Instance.ExceptionDetailsToErrorLog (e, Environment.StackTrace);
			}
		}

		/// <summary>
		/// Exceptions from NetonClient.Think are logged and swallowed so the caller's update loop
		/// keeps running.
		/// </summary>
		public void Think () {
			try {
				NetonClient.Instance.Think();
			} catch (Exception e) {
				NetonClient.Instance.ExceptionDetailsToErrorLog (e, Environment.StackTrace);
			}
        }

        public void OnUtcHeartbeat(DateTime currentTime) {

        }

		/// <summary>
		/// Sends with the response handler, timeout and timeout handler stored on the talk itself,
		/// which is how queued talks keep the settings given when they were first sent.
		/// </summary>
		public NetonTalk Send(NetonTalk talk) {
            return Send(talk, talk._onResponseDelegate, talk.Timeout, talk._onRequestTimeoutDelegate);
		}

        public NetonTalk Send(NetonTalk talk, NetonTalk.OnResponseDelegateExternal onResponse, float? timeoutInSeconds, NetonTalk.OnRequestTimeoutDelegateExternal onRequestTimeout) {
            // Heartbeat talks skip both the logging and the connection check, so they go straight
            // to talk.Send even while disconnected.
            try {
                ///Do not log heartbeat
                if (talk.GetRequestMsg().GetType() != typeof(NetonMsgHeartBeat))
                {
                    /// If the client is not connected, put the talk into the pending queue
                    if (!NetonClient.Instance.IsConnected)
                    {
                        LoggerSingleton<NetonLogger>.Info("Not connect to server, enqueue request into pending queue at timestamp in milliseconds: {0}\n {1}: {2}", TimeUtils.GetTimeStampInMilliseconds(), talk.GetRequestMsg().GetType(), talk.GetRequestMsg().ToString());
                        
                        // Handlers and timeout are stored on the talk so a later Send(talk) can
                        // use them; with no timeout given it defaults to 10 seconds. The talk is
                        // returned unsent.
                        talk._onResponseDelegate = onResponse;
                        talk._onRequestTimeoutDelegate = onRequestTimeout;
                        talk.Timeout = timeoutInSeconds.HasValue ? timeoutInSeconds.Value : 10.0f;
                        var pendingTalkActionPair = new NetonTalkTimeoutActionPair(talk, null, null);
                        mPendingToSendAfterReconnectTalkActionPairQueue.Enqueue(pendingTalkActionPair);
                        return talk;
                    }
                    else
                    {
                        LoggerSingleton<NetonLogger>.Info("Send request at timestamp in milliseconds: {0}\n {1}: {2}", TimeUtils.GetTimeStampInMilliseconds(), talk.GetRequestMsg().GetType(), talk.GetRequestMsg().ToString());
                    }
                }
                
                // Picks the fullest talk.Send overload the arguments allow: the timeout handler is
                // used only with both a timeout and a response handler, and the timeout only with
                // a response handler; otherwise those arguments are ignored.
                if (timeoutInSeconds.HasValue && onResponse != null && onRequestTimeout != null) {
                    talk.Send(onResponse, timeoutInSeconds.Value, onRequestTimeout);
                } else if(timeoutInSeconds.HasValue && onResponse != null){
                    talk.Send(onResponse, timeoutInSeconds.Value);
                } else if(onResponse != null) {
                    talk.Send(onResponse);
                } else {
                    talk.Send();
                }
                return talk;
            } catch (Exception e) {
                NetonClient.Instance.ExceptionDetailsToErrorLog (e, Environment.StackTrace);
                // Any exception is logged and turns into a null return, so callers must handle
                // null.
                return null;
            }
        }

        /// <summary>
        /// Drains the pending queue only while connected; pairs left when the connection drops stay
        /// queued. Each is resent as a copy through Send(talk), which re-queues it if the
        /// connection is lost by then. The pair's custom actions are not called here.
        /// </summary>
        public void ResendPendingTalksAfterReconnect() {
            NetonTalkTimeoutActionPair mypendingTalkActionPair;
            while(NetonClient.Instance.IsConnected && mPendingToSendAfterReconnectTalkActionPairQueue.Dequeue(out mypendingTalkActionPair)) {
                // Note we need create a new talk here, system will assert that the talk timeoutthread is not null if we try to resend it 
                NetonTalk retryTalk = new NetonTalk(mypendingTalkActionPair.timeoutTalk);
                LoggerSingleton<NetonLogger>.Info("Resend talk with transaction: {0}, \n {1}: {2}", retryTalk.Transaction, retryTalk.GetRequestMsg().GetType(), retryTalk.GetRequestMsg().ToString());
                Send(retryTalk);                
            }
        }

        public void EnqueueTalkToPendingQueue(NetonTalkTimeoutActionPair talkTimeoutActionPair) {
            mPendingToSendAfterReconnectTalkActionPairQueue.Enqueue(talkTimeoutActionPair);
        }

        public void ClearPendingTalkQueue()
        {
            mPendingToSendAfterReconnectTalkActionPairQueue.Clear();
        }

        /// <summary>
        /// Null pairs, null talks, heartbeats and reconnect requests are never queued as timed out.
        /// </summary>
        public void EnqueueTalkToTimedoutQueue(NetonTalkTimeoutActionPair talkTimeoutActionPair) {
            if(talkTimeoutActionPair == null || talkTimeoutActionPair.timeoutTalk == null )
                return;
            
            var msgType = talkTimeoutActionPair.timeoutTalk.GetRequestMsg().GetType();
            if( msgType == typeof(NetonMsgHeartBeat) || msgType == typeof(NetonMsgReconnect)) {
                return;
            }

            LoggerSingleton<NetonLogger>.Debug("EnqueueTalkToTimedoutQueue msg: {0} with transaction: {1} to pending queue", msgType, talkTimeoutActionPair.timeoutTalk.Transaction);

            mTimedoutTalkActionPairQueue.Enqueue(talkTimeoutActionPair);   

        }


        public void ClearTimedoutTalkQueue() {
            mTimedoutTalkActionPairQueue.Clear();
        }

        /// <summary>
        /// Moves the timed-out queue into the pending queue in order, so
        /// ResendPendingTalksAfterReconnect sends those talks after the next reconnect.
        /// </summary>
        public void DumpTimedoutTalkQueueToPendingQueue() {
            NetonTalkTimeoutActionPair myTimedoutTalkActionPair = null;
            
            while(mTimedoutTalkActionPairQueue.Dequeue(out myTimedoutTalkActionPair)) {
                // A null entry ends the drain, and the entries behind it stay in the timed-out
                // queue. A heartbeat, reconnect or login talk is discarded and the drain goes on.
                if(myTimedoutTalkActionPair == null || myTimedoutTalkActionPair.timeoutTalk == null )
                    return;

                var msgType = myTimedoutTalkActionPair.timeoutTalk.GetRequestMsg().GetType();
                if( msgType == typeof(NetonMsgHeartBeat) || msgType == typeof(NetonMsgReconnect) || msgType == typeof(NetonMsgLogin) || msgType == typeof(NetonMsgLoginByUSDK) ) {
                    continue;
                }

                LoggerSingleton<NetonLogger>.Debug("Dump msg: {0} with transaction: {1} to pending queue", msgType, myTimedoutTalkActionPair.timeoutTalk.Transaction);
                mPendingToSendAfterReconnectTalkActionPairQueue.Enqueue(myTimedoutTalkActionPair);   
            }
        }

        /// <summary>
        /// Drains the timed-out queue, calling each pair's custom retry action if set, otherwise
        /// sending a copy of the talk through Send(talk), which queues it as pending if
        /// disconnected. A null entry or a heartbeat or reconnect talk ends the whole drain: that
        /// entry is discarded and the rest stay queued.
        /// </summary>
        public void ResendTimedoutTalks() {
            NetonTalkTimeoutActionPair myTimedoutTalkActionPair = null;

            while (mTimedoutTalkActionPairQueue.Dequeue(out myTimedoutTalkActionPair))
            {
                if (myTimedoutTalkActionPair == null || myTimedoutTalkActionPair.timeoutTalk == null)
                    return;

                var msgType = myTimedoutTalkActionPair.timeoutTalk.GetRequestMsg().GetType();
                if (msgType == typeof(NetonMsgHeartBeat) || msgType == typeof(NetonMsgReconnect)) {
                    return;
                }

                if (myTimedoutTalkActionPair.customRetryAction != null) {
                    myTimedoutTalkActionPair.customRetryAction (myTimedoutTalkActionPair.timeoutTalk);
                } else {
                    NetonTalk retryTalk = new NetonTalk(myTimedoutTalkActionPair.timeoutTalk);
                    LoggerSingleton<NetonLogger>.Debug ("Resend msg: {0} with transaction: {1}", msgType, retryTalk.Transaction);
                    Send (retryTalk);
                }
            }
         }

        /// <summary>
        /// Empties the timed-out queue, calling each pair's custom cancel action if set; pairs
        /// without one are simply dropped. A null entry stops the drain and leaves later entries
        /// queued.
        /// </summary>
        public void CancelTimedoutTalks() {
            NetonTalkTimeoutActionPair myTimedoutTalkActionPair = null;

            while (mTimedoutTalkActionPairQueue.Dequeue(out myTimedoutTalkActionPair))
            {
                if (myTimedoutTalkActionPair == null || myTimedoutTalkActionPair.timeoutTalk == null)
                    return;

                LoggerSingleton<NetonLogger>.Debug ("CancelTimedoutTalks cancel msg: {0} with transaction: {1}", 
                    myTimedoutTalkActionPair.timeoutTalk.GetRequestMsg().GetType(), myTimedoutTalkActionPair.timeoutTalk.Transaction);
                if (myTimedoutTalkActionPair.customCancelAction != null) {
                    myTimedoutTalkActionPair.customCancelAction (myTimedoutTalkActionPair.timeoutTalk);
                }
            }
        }
	}
}
