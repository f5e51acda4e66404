/*
 * Shows one shared popup on the topmost UI layer for two network failures: a message that timed
 * out and a lost connection. The static entry points record the failure, create the popup on
 * demand through CreateUIInstance, and fill it with localized texts and button handlers. The
 * static mViewMode decides whether a new request may take over the screen. Timeouts open the popup
 * only when nothing is shown, while a disconnect may also replace a timeout. Every button handler,
 * Dismiss, ForceDismiss and OnDestroy set the mode back to None.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using MELVITIA.Neton;
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class UINetworkError : UIMessageBox
	{
		public enum ViewMode
		{
			None,
			MessageTimeout,
			NetworkDisconnect
		}

		/// <summary>
		/// Static, so all calls share it and it holds its value while the popup object is absent;
		/// the Show methods below check it before opening.
		/// </summary>
		private static UINetworkError.ViewMode mViewMode;

		private static UINetworkError mInstance = null;

		/// <summary>
		/// Caller handlers for the disconnect popup, kept until a button is clicked; null selects
		/// the default behaviour in the click handlers.
		/// </summary>
		private UIPopupBoxBase.VoidDelegate mOnDisconnectButtonReconnectClickCallback;

		private UIPopupBoxBase.VoidDelegate mOnDisconnectButtonCloseClickCallback;

		/// <summary>
		/// Clears the static instance and mode, so the next Show call loads a new popup instead of
		/// reaching a destroyed one.
		/// </summary>
		protected override void OnDestroy()
		{
			if (UINetworkError.mInstance != null)
			{
				UINetworkError.mInstance = null;
			}
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
		}

		/// <summary>
		/// Stores the callbacks before showing, because the click handlers read them later. With
		/// showOnlyOK only the reconnect handler is passed to the base popup.
		/// </summary>
		private void ShowNetworkDisconnectPopupInternal(UIPopupBoxBase.VoidDelegate onButtonReconnectClickCallback, UIPopupBoxBase.VoidDelegate onButtonCloseClickCallback, bool showOnlyOK)
		{
			this.mOnDisconnectButtonReconnectClickCallback = onButtonReconnectClickCallback;
			this.mOnDisconnectButtonCloseClickCallback = onButtonCloseClickCallback;
			NetonLogger.Debug("ShowNetworkDisconnectPopupInternal in UINetworkError", new object[0]);
			if (showOnlyOK)
			{
				this.ShowOnlyOK(MyLocalization.GetString("text_network_error_title", true), MyLocalization.GetString("text_network_is_unreachable", true), MyLocalization.GetString("text_retry_to_connect", true), new UIPopupBoxBase.VoidDelegate(this.OnNetworkDisconnectedButtonReconnectClick), null);
			}
			else
			{
				this.Show(MyLocalization.GetString("text_network_error_title", true), MyLocalization.GetString("text_network_is_unreachable", true), MyLocalization.GetString("text_retry_to_connect", true), new UIPopupBoxBase.VoidDelegate(this.OnNetworkDisconnectedButtonReconnectClick), new UIPopupBoxBase.VoidDelegate(this.OnNetworkDisconnectedButtonCloseClick), null);
			}
		}

		/// <summary>
		/// Resets the mode, then runs the caller's reconnect handler; without one it falls back to
		/// NetonMgr.ManualReconnect.
		/// </summary>
		private void OnNetworkDisconnectedButtonReconnectClick()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			if (this.mOnDisconnectButtonReconnectClickCallback != null)
			{
				this.mOnDisconnectButtonReconnectClickCallback();
			}
			else
			{
				NetonMgr.Instance.ManualReconnect();
			}
		}

		/// <summary>
		/// Resets the mode; with no caller handler, closing does nothing more.
		/// </summary>
		private void OnNetworkDisconnectedButtonCloseClick()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			if (this.mOnDisconnectButtonCloseClickCallback != null)
			{
				this.mOnDisconnectButtonCloseClickCallback();
			}
		}

		/// <summary>
		/// Both timeout buttons act on the queue of timed-out talks held by Neton rather than on a
		/// single talk.
		/// </summary>
		private void ShowTimeoutPopupInternal(bool showOnlyOK)
		{
			if (showOnlyOK)
			{
				this.ShowOnlyOK(MyLocalization.GetString("text_timeout_title", true), MyLocalization.GetString("text_timeout_hint", true), MyLocalization.GetString("text_timeout_retry", true), new UIPopupBoxBase.VoidDelegate(this.OnTimeoutMessageButtonResendClick), null);
			}
			else
			{
				this.Show(MyLocalization.GetString("text_timeout_title", true), MyLocalization.GetString("text_timeout_hint", true), MyLocalization.GetString("text_timeout_retry", true), new UIPopupBoxBase.VoidDelegate(this.OnTimeoutMessageButtonResendClick), new UIPopupBoxBase.VoidDelegate(this.OnTimeoutMessageButtonCloseClick), null);
			}
		}

		private void OnTimeoutMessageButtonCloseClick()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			Neton.Instance.CancelTimedoutTalks();
		}

		private void OnTimeoutMessageButtonResendClick()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			Neton.Instance.ResendTimedoutTalks();
		}

		/// <summary>
		/// Loads and adds the prefab under the UI root only when no instance exists. On every call
		/// it makes sure the popup is active and on the topmost UI layer.
		/// </summary>
		private static void CreateUIInstance()
		{
			if (UINetworkError.mInstance == null)
			{
				GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UINetworkError");
				if (prefab != null)
				{
					GameObject instance = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
					UINetworkError.mInstance = (UINetworkError)instance.GetComponent(typeof(UINetworkError));
				}
			}
			if (!UINetworkError.mInstance.gameObject.activeSelf)
			{
				UINetworkError.mInstance.gameObject.SetActive(true);
			}
			NGUITools.SetLayer(UINetworkError.mInstance.gameObject, LayerUtils.LayerUIToppest);
		}

		/// <summary>
		/// Each timed-out talk is queued with its own callbacks, even while the popup is already
		/// up. Only a call that finds the mode None opens the popup. For example, when two talks
		/// time out back to back, both are queued and the second call skips opening.
		/// </summary>
		public static void ShowMsgTimeout(NetonTalk timeoutTalk, Action<NetonTalk> onButtonResendClickCallback = null, Action<NetonTalk> onButtonCloseClickCallback = null)
		{
			NetonTalkTimeoutActionPair talk = new NetonTalkTimeoutActionPair(timeoutTalk, onButtonResendClickCallback, onButtonCloseClickCallback);
			Neton.Instance.EnqueueTalkToTimedoutQueue(talk);
			if (UINetworkError.mViewMode == UINetworkError.ViewMode.None)
			{
				UINetworkError.mViewMode = UINetworkError.ViewMode.MessageTimeout;
				NetonLogger.Debug("ShowMsgTimeout for message {0} with transaction {1}", new object[]
				{
					timeoutTalk.GetRequestMsg().GetType(),
					timeoutTalk.Transaction
				});
				UINetworkError.CreateUIInstance();
				UINetworkError.mInstance.ShowTimeoutPopupInternal(false);
			}
		}

		/// <summary>
		/// Same as ShowMsgTimeout, but with no close callback, and the popup gets only the resend
		/// handler.
		/// </summary>
		public static void ShowMsgTimeoutOnlyOK(NetonTalk timeoutTalk, Action<NetonTalk> onButtonResendClickCallback)
		{
			NetonTalkTimeoutActionPair talk = new NetonTalkTimeoutActionPair(timeoutTalk, onButtonResendClickCallback, null);
			Neton.Instance.EnqueueTalkToTimedoutQueue(talk);
			if (UINetworkError.mViewMode == UINetworkError.ViewMode.None)
			{
				UINetworkError.mViewMode = UINetworkError.ViewMode.MessageTimeout;
				NetonLogger.Debug("ShowMsgTimeoutOnlyOK for message {0} with transaction {1}", new object[]
				{
					timeoutTalk.GetRequestMsg().GetType(),
					timeoutTalk.Transaction
				});
				UINetworkError.CreateUIInstance();
				UINetworkError.mInstance.ShowTimeoutPopupInternal(true);
			}
		}

		/// <summary>
		/// Opens unless a disconnect popup is already showing. A timeout popup is replaced in
		/// place, because the same instance is shown again with disconnect texts and handlers.
		/// </summary>
		public static void ShowNetworkDisconnect(UIPopupBoxBase.VoidDelegate onButtonReconnectClickCallback = null, UIPopupBoxBase.VoidDelegate onButtonCloseClickCallback = null, bool showOnlyOK = false)
		{
			if (UINetworkError.mViewMode == UINetworkError.ViewMode.None || UINetworkError.mViewMode == UINetworkError.ViewMode.MessageTimeout)
			{
				UINetworkError.mViewMode = UINetworkError.ViewMode.NetworkDisconnect;
				NetonLogger.Debug("ShowNetworkDisconnect in UINetworkError", new object[0]);
				UINetworkError.CreateUIInstance();
				UINetworkError.mInstance.ShowNetworkDisconnectPopupInternal(onButtonReconnectClickCallback, onButtonCloseClickCallback, showOnlyOK);
			}
		}

		/// <summary>
		/// Resets the mode even when nothing is visible, then runs the closing tween only if the
		/// instance exists and is active.
		/// </summary>
		public static void Dismiss()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			if (UINetworkError.mInstance != null && UINetworkError.mInstance.gameObject.activeSelf)
			{
				UINetworkError.mInstance.TweenOnClose();
			}
		}

		/// <summary>
		/// Like Dismiss, but closes without the tween; the extra gameObject null check covers an
		/// object that was already destroyed.
		/// </summary>
		public static void ForceDismiss()
		{
			UINetworkError.mViewMode = UINetworkError.ViewMode.None;
			NetonLogger.Debug("ForceDismiss in UINetworkError", new object[0]);
			if (UINetworkError.mInstance != null && UINetworkError.mInstance.gameObject != null && UINetworkError.mInstance.gameObject.activeSelf)
			{
				NetonLogger.Debug("ForceClose in UINetworkError", new object[0]);
				UINetworkError.mInstance.ForceClose();
			}
		}

		/// <summary>
		/// Left empty, so clicks on the blurred background trigger nothing in this popup.
		/// </summary>
		protected override void OnBlurClick()
		{
		}
	}
}
