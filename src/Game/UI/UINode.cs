/*
 * Base class for UI screens driven by UIMgr. Each lifecycle step (init, open, enter and exit
 * animation, exit, close) runs an optional public delegate, so callers can attach behaviour
 * without subclassing. Enabling and disabling set and restore layer depth through UIMgr, and Close
 * pops the current screen from UIMgr.
 */
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Tuition;
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class UINode : UIObject
	{
		public delegate void VoidDelegate();

		public UINode.VoidDelegate onInit;

		public UINode.VoidDelegate onEnterAnimation;

		public UINode.VoidDelegate onEnterAnimationCompleted;

		public UINode.VoidDelegate onOpenNode;

		public UINode.VoidDelegate onExit;

		public UINode.VoidDelegate onExitAnimation;

		public UINode.VoidDelegate onExitAnimationCompleted;

		public UINode.VoidDelegate onCloseNode;

		protected bool started;

		protected bool mIsFirstEnable;

		public bool IsAdditive
		{
			get;
			set;
		}

		public bool IsStarted
		{
			get
			{
				return this.started;
			}
		}

		public UINode()
		{
		}

		public virtual bool OnInit(params object[] param)
		{
			if (this.onInit != null)
			{
				this.onInit();
			}
			return true;
		}

		/// <summary>
		/// Unity calls OnEnable before Start, so mIsFirstEnable is true on the first enable and
		/// false on every enable after Start has set started.
		/// </summary>
		protected override void OnEnable()
		{
			UIMgr.Instance.SetLayerDepth(base.gameObject);
			if (this.started)
			{
				this.mIsFirstEnable = false;
			}
			else
			{
				this.mIsFirstEnable = true;
			}
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			UIMgr.Instance.RestoreLayerDepth(base.gameObject);
			base.OnDisable();
		}

		/// <summary>
		/// Back closes the node only when it is fully opened, no tuition is running and all tuition
		/// is done.
		/// </summary>
		protected override void OnBackPressed()
		{
			if (base.cycle != UICycle.Openned)
			{
				return;
			}
			if (!TuitionMgr.Instance.IsInTuition && TuitionMgr.Instance.IsAllTuitionDone())
			{
				this.Close();
			}
		}

		public virtual void OnOpenNode()
		{
			if (this.onOpenNode != null)
			{
				this.onOpenNode();
			}
		}

		protected virtual void Start()
		{
			this.started = true;
		}

		/// <summary>
		/// Nothing is animated here: the hook, onComplete and the completed hook run at once, in
		/// that order.
		/// </summary>
		public virtual void EnterAnimation(EventDelegate.Callback onComplete)
		{
			if (this.onEnterAnimation != null)
			{
				this.onEnterAnimation();
			}
			if (onComplete != null)
			{
				onComplete.Invoke();
			}
			if (this.onEnterAnimationCompleted != null)
			{
				this.onEnterAnimationCompleted();
			}
		}

		public virtual void ExitAnimation(EventDelegate.Callback onComplete)
		{
			if (this.onExitAnimation != null)
			{
				this.onExitAnimation();
			}
			if (onComplete != null)
			{
				onComplete.Invoke();
			}
			if (this.onExitAnimationCompleted != null)
			{
				this.onExitAnimationCompleted();
			}
		}

		public virtual bool OnExit(params object[] param)
		{
			if (this.onExit != null)
			{
				this.onExit();
			}
			return true;
		}

		/// <summary>
		/// Stops all UI effects and hides the resource bar before the hook runs.
		/// </summary>
		public virtual void OnCloseNode()
		{
			EffectManager.StopAllUIEffect();
			UIResourcesTitleBar.Instance.HideResourceBar(null);
			if (this.onCloseNode != null)
			{
				this.onCloseNode();
			}
		}

		public virtual void OnSceneObjectPicked(GameObject go)
		{
		}

		public virtual void Close()
		{
			UIMgr.Instance.PopCurrent(null, new object[0]);
		}

		public virtual void OnMessageDot(params object[] args)
		{
		}

		/// <summary>
		/// Routes a click to a method named after the sender. A sender named "Buy Gold" calls
		/// Message_Buy_Gold on the components of this object. DontRequireReceiver avoids an error
		/// when no such method exists.
		/// </summary>
		public virtual void Message(GameObject sender)
		{
			string message = ("Message_" + sender.name).Replace(' ', '_');
			LoggerSingleton<AppLogger>.Info("calling message " + message, new object[0]);
			base.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
