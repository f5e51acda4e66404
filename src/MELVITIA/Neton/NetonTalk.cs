/*
 * Wraps one request message and its eventual reply, tracking them by a GUID transaction id through
 * the NOT_STARTED, WAITING, DONE and ERROR states. Send validates the request, registers
 * OnResponseDelegateInternal and WaitingThenTimeOut with NetonClient when a response callback is
 * set, and then hands the message to NetonClient. A send failure or an invalid request gets a
 * locally built error reply instead. A real reply, a timeout and a local error all end in
 * CompleteRequest, which unregisters and hides the loading indicator. It then routes timeouts to
 * retry or reconnect handling, or intercepts certain server ret codes with dialogs before calling
 * the caller's delegate. A per-talk lock serialises Send, reply and timeout, so a reply and a
 * timeout cannot both complete the same wait.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Notification;
using UnityEngine.SceneManagement;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Common;
using JetBrains.Annotations;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Localization;

namespace MELVITIA.Neton
{
    public class NetonTalk
    {
        private enum State
        {
            /// <summary>
            /// This is the default value of _state, so a talk that was never sent reports neither
            /// completed nor failed.
            /// </summary>
            NOT_STARTED = 0, // Should never be in this state by the time Neton gets involved
            WAITING,
            DONE,
            ERROR
        }

        /// <summary>
        /// Invoked from CompleteRequest with this talk; the caller reads the reply through
        /// GetResponseMsg.
        /// </summary>
        public delegate void OnResponseDelegateExternal(NetonTalk talk);

        /// <summary>
        /// When set, this replaces HandleRequestTimeout entirely for this talk.
        /// </summary>
        public delegate void OnRequestTimeoutDelegateExternal(NetonTalk talk);

        /// <summary>
        /// This GUID string is stamped into the request and keys both the NetonClient registration
        /// and the loading indicator; a reply carrying a different transaction is ignored.
        /// </summary>
        private string _transaction;
        /// <summary>
        /// Guards state changes across Send, OnResponseDelegateInternal and WaitingThenTimeOut;
        /// each clone gets its own lock object.
        /// </summary>
        private object _mutex;
        /// <summary>
        /// Read only when Send registers with NetonClient, so changing it after Send has no effect
        /// on the wait already in progress.
        /// </summary>
        private float _timeout;
        private NetonMsg _msgRequest;
        /// <summary>
        /// Holds either the server reply or a locally built error message, and is null until one of
        /// them is set.
        /// </summary>
        private NetonMsg _msgResponse;
        /// <summary>
        /// When true, Send does not show the loading indicator.
        /// </summary>
        private bool mEnableTouch;

        public OnResponseDelegateExternal _onResponseDelegate;
        public OnRequestTimeoutDelegateExternal _onRequestTimeoutDelegate;

        private State _state;

        public NetonTalk(NetonMsg msgRequest, bool enableTouch = false)
        {
            // Each new talk gets a fresh GUID, and the passed request object itself is stamped, so
            // reusing one NetonMsg for two talks leaves it carrying the later transaction.
            _transaction = Guid.NewGuid().ToString();

            _timeout = 10.0f;

            _mutex = new object();
            _msgRequest = msgRequest;
            _msgRequest.transaction = _transaction;
            mEnableTouch = enableTouch;
        }

       
        /// <summary>
        /// Clone a talk have the same transaction as that of the caller talk, 
        /// for the purpose of setting it to the pending queue of the Neton.Instance. 
        /// </summary>
        /// <param name="talk">Talk.</param>
        public NetonTalk(NetonTalk talk)
        {
            // Keeping the transaction lets a server reply still match this request. State is not
            // copied, so the clone starts at NOT_STARTED and Send will dispatch it.
            _transaction = talk._transaction;
            _mutex = new object();
            _timeout = talk._timeout;
            mEnableTouch = talk.mEnableTouch;

            // The clone shares the same request object as the original, so the session id rewrite
            // below also changes the original's request.
            _msgRequest = talk._msgRequest;

            var payloadHashtable = _msgRequest.GetPayloadHashtable();
            // Puts the current session id into the payload, for example one saved by a reconnect
            // after the original was built, and then re-encodes the payload.
            payloadHashtable["sessionid"] = NetonConfig.CurrentSessionId;

            _msgRequest.payload = UtilsJson.JsonEncode(payloadHashtable);
            _msgRequest.transaction = _transaction;
            _onResponseDelegate = talk._onResponseDelegate;
            _onRequestTimeoutDelegate = talk._onRequestTimeoutDelegate;
        }

        public float Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// Login, USDK login, reconnect and heartbeat messages pass unchecked. Any other request
        /// fails only when its payload parses to a hashtable whose sessionid is missing or empty; a
        /// null payload hashtable passes.
        /// </summary>
        private bool IsValidateRequest()
        {
            // 登录请求以及心跳包不需要validate
            if (_msgRequest is NetonMsgLogin || _msgRequest is NetonMsgLoginByUSDK || _msgRequest is NetonMsgReconnect || _msgRequest is NetonMsgHeartBeat)
            {
                return true;
            }
            else
            {
                Hashtable payloadHashtable = _msgRequest.GetPayloadHashtable();
                if ((payloadHashtable != null) && String.IsNullOrEmpty(payloadHashtable.LoadString("sessionid")))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Each overload stores its arguments in fields and then calls Send(); the fields persist,
        /// so a later bare Send() reuses them.
        /// </summary>
        public void Send(OnResponseDelegateExternal onResponse)
        {
            _onResponseDelegate = onResponse;
            Send();
        }

        public void Send(OnResponseDelegateExternal onResponse, float timeout)
        {
            _onResponseDelegate = onResponse;
            _timeout = timeout;
            Send();
        }

        public void Send(OnResponseDelegateExternal onResponse, float timeout, OnRequestTimeoutDelegateExternal onRequestTimeout)
        {
            _onResponseDelegate = onResponse;
            _timeout = timeout;
            _onRequestTimeoutDelegate = onRequestTimeout;
            Send();
        }

        /// <summary>
        /// Runs only while _mutex is held, called from Send, WaitingThenTimeOut or
        /// OnResponseDelegateInternal, so the caller's delegates and any dialogs are invoked under
        /// the lock.
        /// </summary>
        private void CompleteRequest()
        {
            //  Unregister for NetonMessages
            NetonClient.Instance.UnregisterFromMessage(_transaction);

            // hide the loading UI
            UILoading.Instance.Hide(this.Transaction);

            // On the timeout path, the caller's timeout delegate, if one is set, replaces the
            // default retry handling entirely.
            if (_msgResponse.Timedout())
            {
                LoggerSingleton<NetonLogger>.Debug("Request MsgType: {0} with transaction: {1} timedout at timestamp in milliseconds: {2}", _msgRequest.GetType(), _transaction, TimeUtils.GetTimeStampInMilliseconds());

                if (_onRequestTimeoutDelegate != null)
                {
                    _onRequestTimeoutDelegate(this);
                }
                else
                {
                    HandleRequestTimeout();
                }
            }
            else
            {
                // Without a response delegate, a completion that did not time out ends here with
                // no dialog and no callback.
                if (_onResponseDelegate != null)
                {
                    Hashtable payloadHashtable = _msgResponse.GetPayloadHashtable();
                    // The ret codes below are intercepted: for -10, -11, -305, -702, -110 and -703
                    // a message box is shown and the caller's delegate is never invoked. Any other
                    // value reaches the delegate.
                    int ret = Telnenex.SailCraft.Utils.Utils.LoadInt(payloadHashtable, "ret");
                    if (ret == -10)
                    {
                        UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_session_id_invalid_title"),
                            MyLocalization.GetString("text_session_id_invalid_hint"),
                            MyLocalization.GetString("text_session_id_invalid_relogin"), OnSessionIdInvalidReconnectButtonClick);
                    }
                    else if (ret == -11)
                    {
                        UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_server_maintaining_title"),
                            MyLocalization.GetString("text_server_maintaining_hint"),
                            MyLocalization.GetString("text_server_maintaining_retry"),
                            OnServerInMaintainingRetryButtonClick);
                    }
                    else if (ret == -305) //账号已被封锁
                    {
                        // For -305, blocked_time is read from data and formatted into the
                        // localized hint through TimeUtils.GetTimeOffset; the dialog button opens
                        // an external page.
                        var data = payloadHashtable["data"] as Hashtable;
                        string time = data.LoadString("blocked_time");
                        string messageHint = string.Format(MyLocalization.GetString("text_lock_account_number"), TimeUtils.GetTimeOffset(time));
                        UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, messageHint, UIMessageBox.Btn_Contact_us, () =>
                        {
                            Application.OpenURL("https://www.facebook.com/ExampleGamePage/");
                        });
                    }
                    else if (ret == -702)
                    {
                        // For -702, user_info_changed from the reply is applied before the reboot
                        // prompt; -110 below shows the same prompt without applying anything.
                        HandleCoreResourceNotSyncedWithServer(_msgResponse);
                    }
                    else if (ret == -110)
                    {
                        UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_core_source_not_sync_with_server_hint_title"),
                            MyLocalization.GetString("text_core_source_not_sync_with_server_hint"),
                            MyLocalization.GetString("text_core_source_not_sync_with_server_hint_reboot_now"), OnRebootButtonClick);
                    }
                    else if (ret == -703)
                    {
                        Hashtable data = payloadHashtable.LoadHashtable("data");
                        // For -703, the button opens the url from data when it is present and
                        // quits the application in either case.
                        var downloadGameUrl = data.LoadString("url");
                        UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_appversionerror_tourl_downloadgame_title"), 
                            MyLocalization.GetString("text_appversionerror_tourl_downloadgame_content"), 
                            MyLocalization.GetString("text_appversionerror_tourl_downloadgame_button"), 
                            () =>
                            {
                                if (!String.IsNullOrEmpty(downloadGameUrl))
                                {
                                    Application.OpenURL(downloadGameUrl);
                                }
                                Application.Quit();

                            });
                    }
                    else
                    {
                        _onResponseDelegate(this);
                    }
                }
            }
        }

        /// <summary>
        /// Each level of the reply (message, payload, data, user_info_changed) is checked for null
        /// and skipped if absent. The reboot prompt at the end is shown regardless.
        /// </summary>
        private void HandleCoreResourceNotSyncedWithServer(NetonMsg responseMsg)
        {
            if (responseMsg != null)
            {
                var responsePayloadHashtable = responseMsg.GetPayloadHashtable();
                if (responsePayloadHashtable != null)
                {
                    var dataHashtable = responsePayloadHashtable.LoadHashtable("data");
                    if (dataHashtable != null)
                    {
                        var userInfoNodeHashtable = dataHashtable.LoadHashtable("user_info_changed");
                        if (userInfoNodeHashtable != null)
                        {
                            ShareData.Instance.LocalPlayer.LoadUserInfoChanged(userInfoNodeHashtable);
                        }
                    }
                }
            }

            UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_core_source_not_sync_with_server_hint_title"),
                MyLocalization.GetString("text_core_source_not_sync_with_server_hint"),
                MyLocalization.GetString("text_core_source_not_sync_with_server_hint_reboot_now"), OnRebootButtonClick);
        }

        /// <summary>
        /// All three dialog button handlers end the same way, by rebooting the game.
        /// </summary>
        private void OnRebootButtonClick()
        {
            Reboot.RebootGame();
        }

        private void OnSessionIdInvalidReconnectButtonClick()
        {
            Reboot.RebootGame();
        }

        private void OnServerInMaintainingRetryButtonClick()
        {
            Reboot.RebootGame();
        }

        /// <summary>
        /// Default timeout handling. During a tuition the request is retried: it is resent at once
        /// as a clone when connected with a session id, and otherwise parked in Neton's pending
        /// queue. When disconnected, a manual reconnect is also started. Outside a tuition, the
        /// network-error UI is shown for this talk instead.
        /// </summary>
        private void HandleRequestTimeout()
        {
            if (TuitionMgr.Instance.IsInTuition)
            {
                LoggerSingleton<NetonLogger>.Debug("Reqeust {0} with transaction {1} timedout in tuition {2}.",
                    GetRequestMsg().GetType(), Transaction,
                    TuitionMgr.Instance.CurrentTuition != null ? TuitionMgr.Instance.CurrentTuition.key : string.Empty);
                
                if (NetonClient.Instance.IsConnected)
                {
                    if (!string.IsNullOrEmpty(NetonConfig.CurrentSessionId))
                    {
                        LoggerSingleton<NetonLogger>.Debug("[NetonTalk] Client is connected to server and has valid sessionId, just resend msg.");
                        // The clone keeps this transaction and these delegates but refreshes
                        // sessionid and starts in a fresh state.
                        Neton.Instance.Send(new NetonTalk(this));
                    }
                    else
                    {
                        LoggerSingleton<NetonLogger>.Debug(
                            "[NetonTalk] Client is waiting the NetonMsgReconnect, enqueue timedout talk to the pending queue.");
                        // Talks in the pending queue are resent by the reconnect handling once a
                        // new session id has been saved.
                        Neton.Instance.EnqueueTalkToPendingQueue(new NetonTalkTimeoutActionPair(this, null, null));
                    }
                }
                else
                {
                    // The talk is queued before the reconnect is triggered.
                    Neton.Instance.EnqueueTalkToPendingQueue(new NetonTalkTimeoutActionPair(this, null, null));
                    LoggerSingleton<NetonLogger>.Info("[NetonTalk] Disconnected to server ");
                    SDKBridge.Instance.OnNetonManualReconnect();
                    NetonMgr.Instance.ManualReconnect();
                }
            }
            else
            {
                LoggerSingleton<NetonLogger>.Debug("Reqeust {0} with transaction {1} timedout is not in tuition.", GetRequestMsg().GetType(),
                    Transaction);
                UINetworkError.ShowMsgTimeout(this, null, null);
            }
        }

        /// <summary>
        /// ERROR covers invalid requests, send failures, timeouts and replies whose status is -1.
        /// </summary>
        public bool IsRequestCompleted()
        {
            return (_state == State.DONE || _state == State.ERROR);
        }

        public bool IsRequestSucceeded()
        {
            return (_state == State.DONE);
        }

        public bool IsRequestFailed()
        {
            return (_state == State.ERROR);
        }

        /// <summary>
        /// Without a response delegate, Send never registers with NetonClient, so there is no
        /// timeout either, and the talk is marked DONE as soon as the send succeeds.
        /// </summary>
        public bool IsResponseWanted()
        {
            return (_onResponseDelegate != null);
        }

        /// <summary>
        /// Timeout callback handed to NetonClient.RegisterForMessage. Because the completion check
        /// runs under the lock, a reply that has already arrived wins and this does nothing.
        /// Otherwise it builds a local error reply with status -1 carrying this transaction and
        /// completes through CompleteRequest.
        /// </summary>
        private void WaitingThenTimeOut()
        {
            //  NetonClient will call us when the request times out
            lock (_mutex)
            {
                if (!IsRequestCompleted())
                {
                    if (_msgResponse == null)
                    {
                        _msgResponse = new NetonMsg();
                    }

                    _state = State.ERROR;

                    Hashtable errorHashtable = new Hashtable();
                    errorHashtable["desc"] = "A response was not received for the request within the specified timeout period.";
                    errorHashtable["error_type"] = 75;
                    errorHashtable["status"] = -1;
                    errorHashtable["action"] = 1;
                    _msgResponse.transaction = _transaction;
                    _msgResponse.payload = UtilsJson.JsonEncode(errorHashtable);

                    CompleteRequest();
                }
            }
        }

        /// <summary>
        /// Steps in order: show the loading indicator, validate, register for the reply, mark
        /// WAITING, then send. Registering before sending lets a fast reply find its handler. A
        /// talk already in WAITING is not sent again, while one in DONE or ERROR passes the check
        /// and is sent again.
        /// </summary>
        public void Send()
        {
            lock (_mutex)
            {
                //  If a response is wanted then first register to be updated when it is received
                if (_onResponseDelegate != null && !mEnableTouch)
                    UILoading.Instance.Show(this.Transaction, 1.5f, -1f);

                //  Validate the message request before sending it out
                if (IsValidateRequest())
                {
                    if (_state != State.WAITING)
                    {
                        if (IsResponseWanted())
                        {
                            //  Register to be notified of the
                            NetonClient.Instance.RegisterForMessage(_transaction, OnResponseDelegateInternal, WaitingThenTimeOut,
                                _timeout);
                        }

                        _state = State.WAITING;

                        //  Send the request to the game server
                        if (!NetonClient.Instance.Send(_msgRequest))
                        {
                            LoggerSingleton<NetonLogger>.Warn(
                                "NetonMessage: Error attempting to send out a request (such that the request never actually sent)");
                            // On a send failure with no response delegate, the talk simply stays
                            // ERROR with no callback. With a delegate, a local error reply is
                            // built and completed immediately, and CompleteRequest also
                            // unregisters the handler registered above.
                            _state = State.ERROR;

                            //  Fake a response.  NetonClient doesn't know about this yet
                            //  so we need to fake it
                            if (IsResponseWanted())
                            {
                                LoggerSingleton<AppLogger>.Info("Send request occurs error : " + _msgRequest.GetType());
                                if (_msgResponse == null)
                                {
                                    _msgResponse = new NetonMsg();
                                }

                                Hashtable errorHashtable = new Hashtable();
                                errorHashtable["desc"] = "Error attempting to send out a request (such that the request never actually sent)";
                                errorHashtable["error_type"] = 81;
                                errorHashtable["status"] = -1;
                                errorHashtable["action"] = 2;
                                _msgResponse.transaction = _transaction;
                                _msgResponse.payload = UtilsJson.JsonEncode(errorHashtable);

                                CompleteRequest();
                            }
                        }
                        else
                        {
                            // Fire-and-forget talks are done once the send succeeds. Talks
                            // awaiting a reply stay WAITING until OnResponseDelegateInternal or
                            // WaitingThenTimeOut completes them.
                            if (!IsResponseWanted())
                            {
                                _state = State.DONE;
                            }
                        }
                    }
                }
                else
                {
                    LoggerSingleton<NetonLogger>.Warn(
                        "The value of a parameter in the request was not within an expected range, or was null where a value was needed.");
                    // Invalid requests are never sent or registered. When a response delegate
                    // exists, CompleteRequest hides the loading indicator shown above again.
                    _state = State.ERROR;

                    //  Fake a response.  Because we haven't sent the request
                    //  because it is invalid
                    if (IsResponseWanted())
                    {
                        LoggerSingleton<AppLogger>.Info("Request with invalid parameters : " + _msgRequest.GetType());
                        if (_msgResponse == null)
                        {
                            _msgResponse = new NetonMsg();
                        }

                        Hashtable errorHashtable = new Hashtable();
                        errorHashtable["desc"] =
                            "The value of a parameter in the request was not within an expected range, or was null where a value was needed.";
                        errorHashtable["error_type"] = 74;
                        errorHashtable["status"] = -1;
                        errorHashtable["action"] = 2;
                        _msgResponse.transaction = _transaction;
                        _msgResponse.payload = UtilsJson.JsonEncode(errorHashtable);

                        CompleteRequest();
                    }
                }
            }
        }

        /// <summary>
        /// Reply handler registered with NetonClient. It does nothing if the talk has already
        /// completed, for example after a timeout.
        /// </summary>
        private void OnResponseDelegateInternal(object message)
        {
            lock (_mutex)
            {
                //  in case the time yet(or the user canceled this request)
                //  we shouldn't execute the _onResponseDelegate
                if (IsRequestCompleted())
                {
                    return;
                }

                //  Cross checked message attributes
                _msgResponse = (NetonMsg)message;
                // A reply with another transaction is dropped, and the talk keeps waiting for its
                // own reply or for the timeout.
                if (_transaction != _msgResponse.transaction)
                {
                    LoggerSingleton<NetonLogger>.Warn("Received Response - transaction doesn't match: " + _msgResponse);

                    _msgResponse = null;

                    return;
                }

                Hashtable responseHashtable = _msgResponse.GetPayloadHashtable();
                // A reply whose payload yields no hashtable unregisters and hides the loading
                // indicator, but it leaves the state unchanged and calls no delegate.
                if (responseHashtable == null)
                {
                    // Unregister from NetonMessages
                    NetonClient.Instance.UnregisterFromMessage(_transaction);

                    // hide the loading UI
                    UILoading.Instance.Hide(this.Transaction);

                    return;
                }

                // Only an explicit status of -1 marks failure, and a missing status counts as
                // success. CompleteRequest runs in both cases, so the caller's delegate also sees
                // error replies unless their ret code is intercepted.
                if (responseHashtable.ContainsKey("status") && (int)responseHashtable["status"] == -1)
                {
                    _state = State.ERROR;
                }
                else
                {
                    _state = State.DONE;
                }

                CompleteRequest();
            }
        }

        public NetonMsg GetResponseMsg()
        {
            return _msgResponse;
        }

        public NetonMsg GetRequestMsg()
        {
            return _msgRequest;
        }

        public string Transaction
        {
            get { return this._transaction; }
        }
    }
}
