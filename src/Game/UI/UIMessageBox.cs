/*
 * Shows one shared modal popup with a title, a content text and one of three button layouts, and
 * offers static properties that read localized strings for callers to pass in. Instance loads the
 * prefab on first use and keeps it until it is destroyed. Each Show variant writes the labels,
 * stores callbacks in the four fields, switches which buttons are visible and moves the box to the
 * top UI layer before tweening it open. The click, back and blur handlers then start the close
 * tween and run whatever callback the most recent Show call stored, so every Show call replaces
 * the callbacks of the one before. ForceDismiss clears most stored callbacks before closing.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.UI
{
	public class UIMessageBox : UIPopupBoxBase
	{

		/// <summary>
		/// Shared instance, created lazily by Instance and cleared in OnDestroy so that a destroyed
		/// box is loaded again on the next access.
		/// </summary>
		private static UIMessageBox mInstance;

		/// <summary>
		/// Set by the Show methods and run by the matching click handlers; ShowOnlyOK and Show set
		/// the left and right ones to null so that callbacks from an earlier two-button dialog
		/// cannot fire.
		/// </summary>
		protected UIPopupBoxBase.VoidDelegate mOnButtonLeftClickCallback;
		protected UIPopupBoxBase.VoidDelegate mOnButtonCenterClickCallback;
		protected UIPopupBoxBase.VoidDelegate mOnButtonRightClickCallback;
		protected UIPopupBoxBase.VoidDelegate mOnButtonCloseClickCallback;

		public UILabel	    labelTitle;
		public UILabel	    labelContent;
		//Close Button
		public Transform	buttonCloseTrans;
		//Left Button
		public Transform 	buttonLeftTrans;
		public UISprite	spriteButtonLeftBackground;
		public UILabel   	labelButtonLeft;
		//Center Button
		public Transform 	buttonCenterTrans;
		public UISprite	spriteButtonCenterBackground;
		public UILabel  	labelButtonCenter;
        //Right Button
        public Transform buttonRightTrans;
        public UISprite spriteButtonRightBackground;
        public UILabel labelButtonRight;




		// 标题
        public static string Title_Info
        {
            // Each of these properties calls MyLocalization.GetString on every read instead of
            // caching the text, and always passes true as the second argument.
            get
            {
                return MyLocalization.GetString("text_popupstitle_info", true);
            }
        }
		public static string Title_Surrender
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_surrender", true);
            }
        }
		public static string Title_Buy
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_buy", true);
            }
        }
		public static string Title_Setting_Language
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_setting_language", true);
            }
        }

        public static string Title_Google_Account
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_google_account", true);
            }
        }



        public static string Title_GameCenter_Account
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_gamecenter_account", true);
            }
        }

		// 描述
		public static string Desc_Surrender
        {
            get
            {
                return MyLocalization.GetString("text_popupsdesc_surrender", true);
            }
        }
		public static string Desc_Ensure_Buy
        {
            get
            {
                return MyLocalization.GetString("text_popupsdesc_ensurebuy", true);
            }
        }
		public static string Desc_Buy_Failed
        {
            get
            {
                return MyLocalization.GetString("text_popupsdesc_buyfailed", true);
            }
        }
		public static string Desc_Buy_Success
        {
            get
            {
                return MyLocalization.GetString("text_popupsdesc_buysuccess", true);
            }
        }

		// 描述(不足提示)honor
		public static string Not_Enough_Honor
        {
            get
            {
                return MyLocalization.GetString("text_honour_not_enough", true);
            }
        }

		public static string Not_Enough_Resource_Title
        {
            get
            {
                return MyLocalization.GetString("text_resource_not_enough_title", true);
            }
        }

		// 描述(不足提示)纯种类型
		public static string Not_Enough_Coin
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_notenoughcoins", true);
            }
        }
		public static string Not_Enough_Mineral
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_notenoughminerals", true);
            }
        }
		public static string Not_Enough_Gem
        {
            get
            {
                return MyLocalization.GetString("text_popupstitle_notenoughgems", true);
            }
        }


		// 描述(不足提示)带购买提示
		public static string Buy_Gem_Hint
        {
            get
            {
                return MyLocalization.GetString("text_popupsdesc_doyouwantmore", true);
            }
        }

		// 描述(不足提示)打开商城
		public static string Title_Alert
        {
            get
            {
                return MyLocalization.GetString("text_popup_title_alert", true);
            }
        }
		public static string Buy_Resource
        {
            get
            {
                return MyLocalization.GetString("text_buyresource_des", true);
            }
        }

        //按钮名称
        public static string Btn_Sure
        {
            get
            {
                return MyLocalization.GetString("text_ok_des", true);
            }
        }
        public static string Btn_Go_Shop
        {
            get
            {
                return MyLocalization.GetString("text_goshop_des", true);
            }
        }
        public static string Btn_Contact_us
        {
            get
            {
                return MyLocalization.GetString("text_contact_us", true);
            }
        }
		public static string Btn_Save
        {
            get
            {
                return MyLocalization.GetString("text_complete_des", true);
            }
        }
        
		public static string Btn_Leave
        {
            get
            {
                return MyLocalization.GetString("text_btn_leave", true);
            }
        }
		//功能提示
		public static string Showtip_WriteFileFail
        {
            get
            {
                return MyLocalization.GetString("text_uimessagebox_filewritefail", true);
            }
        }

		public static UIMessageBox Instance
		{
			get
			{
				if(mInstance==null)
				{
					// The path is relative to a Resources folder; if no prefab is found, mInstance
					// stays null, this getter returns null and the load is tried again on the next
					// access.
					GameObject prefab=Resources.Load<GameObject>("UIPrefabs/menu/UIMessageBox");
					if(prefab!=null)
					{
						// NGUITools.AddChild instantiates the prefab under the root object held by
						// UIMgr.
						GameObject instanceObject=NGUITools.AddChild(UIMgr.Instance.root.gameObject,prefab);
						mInstance=instanceObject.GetComponent<UIMessageBox>();
						// The box starts inactive, and the Show methods activate it when they need
						// it.
						instanceObject.SetActive(false);
					}
				}
				return mInstance;
			}
		}

		protected virtual void OnDestroy()
		{
			// The static reference is cleared only when it still points at this object, so
			// destroying another UIMessageBox copy keeps the live instance.
			if(mInstance==this)
			{
				mInstance=null;
			}
		}


		/// <summary>
		/// Two-button layout with the close button shown and the center button hidden; the close
		/// and closed callbacks default to null.
		/// </summary>
		public void ShowWithTwoButtons(string title,string content,
		                               string labelButtonLeftText,string labelButtonRightText,
		                               UIPopupBoxBase.VoidDelegate onButtonLeftClickCallback,
		                               UIPopupBoxBase.VoidDelegate onButtonRightClickCallback,
		                               UIPopupBoxBase.VoidDelegate onButtonCloseClickCallback=null,
                                       UIPopupBoxBase.VoidDelegate onPopupBoxClosed = null)
		{
			labelTitle.text=title;
			// Wraps the content in an NGUI color tag, so "Hi" becomes "[B4DAF5]Hi[-]"; the other
			// Show methods do the same.
			labelContent.text=string.Format("[B4DAF5]{0}[-]",content);
			labelButtonLeft.text=labelButtonLeftText;
			labelButtonRight.text=labelButtonRightText;

			//因为在NGUI里阿，是上面的先显示，所以奇怪的事情就出现了，

			// 这边已经有了解决方式，步骤如下

            // 1. 看清楚下面一定是左边的left按钮调用，右边的right调用，但是恰恰这里对调调用了


			// 2. 将OnButtonRightClick 和OnButtonLeftClick 对调一下，
            mOnButtonRightClickCallback=onButtonLeftClickCallback;
            // Together with the line above, this stores the callbacks crosswise:
            // OnButtonRightClick runs onButtonLeftClickCallback and OnButtonLeftClick runs
            // onButtonRightClickCallback, while the two label texts are not swapped.
            mOnButtonLeftClickCallback=onButtonRightClickCallback;

            mOnButtonCloseClickCallback = onButtonCloseClickCallback;
            // mOnPopupBoxClosed is inherited and is overwritten by every Show call, with null when
            // the caller passes none.
            mOnPopupBoxClosed = onPopupBoxClosed;

			buttonCloseTrans.gameObject.SetActive(true);
			buttonLeftTrans.gameObject.SetActive(true);
			buttonRightTrans.gameObject.SetActive(true);
			// The center callback from an earlier Show call is left in place, but the hidden
			// center button cannot be clicked.
			buttonCenterTrans.gameObject.SetActive(false);

			// Every Show call moves the whole box hierarchy to the top UI layer before it opens.
			NGUITools.SetLayer(gameObject,LayerUtils.LayerUIToppest);
			if (!gameObject.activeSelf)
			{
				//didn't SetActive(false) on close, can open many times
				gameObject.SetActive(true);
			}
			TweenOnOpen();
		}
		
		/// <summary>
		/// Single-button layout with no close button, so OnBackPressed and OnBlurClick both do
		/// nothing; the center button is the only way to close the box by input.
		/// </summary>
		public void ShowOnlyOK(string title,string content,string labelButtonCenterText,
		                       UIPopupBoxBase.VoidDelegate onButtonCenterClickCallback = null,
                               UIPopupBoxBase.VoidDelegate onPopupBoxClosed = null)
		{
			labelTitle.text=title;
			labelContent.text=string.Format("[B4DAF5]{0}[-]",content);
			labelButtonCenter.text=labelButtonCenterText;
			mOnButtonLeftClickCallback=null;
			mOnButtonCenterClickCallback=onButtonCenterClickCallback;
			mOnButtonRightClickCallback=null;
		
			// With no close callback stored, a later call to Close runs no callback left over from
			// an earlier dialog.
			mOnButtonCloseClickCallback=null;
                        
            mOnPopupBoxClosed = onPopupBoxClosed;
		
			buttonCloseTrans.gameObject.SetActive(false);
			buttonCenterTrans.gameObject.SetActive(true);
			buttonLeftTrans.gameObject.SetActive(false);
			buttonRightTrans.gameObject.SetActive(false);
		
			NGUITools.SetLayer(gameObject,LayerUtils.LayerUIToppest);
			if (!gameObject.activeSelf)
			{
				//didn't SetActive(false) on close, can open many times
				gameObject.SetActive(true);
			}
			TweenOnOpen();
		}
		
		/// <summary>
		/// Center button plus close button; back presses and outside taps go through Close and run
		/// onButtonCloseClickCallback, while the center button runs onButtonCenterClickCallback.
		/// </summary>
		public void Show(string title,string content,string labelButtonCenterText,UIPopupBoxBase.VoidDelegate onButtonCenterClickCallback = null,UIPopupBoxBase.VoidDelegate onButtonCloseClickCallback = null,
                        UIPopupBoxBase.VoidDelegate onPopupBoxClosed = null)
		{
			labelTitle.text=title;
			labelContent.text=string.Format("[B4DAF5]{0}[-]",content);
			labelButtonCenter.text=labelButtonCenterText;
			mOnButtonLeftClickCallback=null;
			mOnButtonCenterClickCallback=onButtonCenterClickCallback;
			mOnButtonRightClickCallback=null;
			mOnButtonCloseClickCallback=onButtonCloseClickCallback;

            mOnPopupBoxClosed = onPopupBoxClosed;
			
			buttonCloseTrans.gameObject.SetActive (true);
			buttonCenterTrans.gameObject.SetActive(true);
			buttonLeftTrans.gameObject.SetActive(false);
			buttonRightTrans.gameObject.SetActive(false);
			
			NGUITools.SetLayer(gameObject,LayerUtils.LayerUIToppest);
			if (!gameObject.activeSelf)
			{
				//didn't SetActive(false) on close, can open many times

				gameObject.SetActive(true);

			}
			TweenOnOpen();
		}
		
		protected override void OnBackPressed()
		{
			// In any cycle state other than Openned, nothing happens. For example, after
			// ShowOnlyOK the center button is active and the close button inactive, so the method
			// returns; after Show or ShowWithTwoButtons the close button is active, so Close runs.
			if(this.cycle == UICycle.Openned)
			{
				if(buttonCenterTrans.gameObject.activeSelf && !buttonCloseTrans.gameObject.activeSelf)
				{
					//pressing back button will not close this popupbox
					return;
				}

				Close();
			}
		}

		public void Close()
		{
			// The close tween starts first, and then only the close callback runs, if one is
			// stored; the left, right and center callbacks are not run.
			this.TweenOnClose();
			
			if(mOnButtonCloseClickCallback!=null)
			{
				mOnButtonCloseClickCallback();
			}
		}

		public void OnButtonCloseClick()
		{
			Close();
		}
		/// <summary>
		/// Each button handler keeps the same order: start the close tween, then run the callback
		/// the most recent Show call stored for that button, if there is one.
		/// </summary>
		public void OnButtonRightClick()
		{
			TweenOnClose();
			if(mOnButtonRightClickCallback!=null)
			{
				mOnButtonRightClickCallback();
			}
		}
		public void OnButtonCenterClick()
		{
			TweenOnClose();
			if(mOnButtonCenterClickCallback!=null)
			{
				mOnButtonCenterClickCallback();
			}
		}
		public void OnButtonLeftClick()
		{
			TweenOnClose();
			if(mOnButtonLeftClickCallback!=null)
			{
				mOnButtonLeftClickCallback();
			}
		}


		/// <summary>
		/// Forces the close without running the closed, center, left or right callbacks.
		/// </summary>
		protected virtual void ForceClose()
		{
			// Does nothing unless the inherited mIsOpen flag is set; mOnButtonCloseClickCallback
			// is left as it is.
			if (mIsOpen)
			{
				//for no callback
				mOnPopupBoxClosed = null;
				mOnButtonCenterClickCallback = null;
				mOnButtonLeftClickCallback = null;
				mOnButtonRightClickCallback = null;
				
				TweenOnClose();
			}
		}
		
		
		/// <summary>
		/// Forces the dismiss.
		/// </summary>
		public static void ForceDismiss()
		{
			// Reads the static field instead of Instance, so a dismiss never loads the prefab; it
			// also skips a box whose object is inactive.
			if(mInstance!=null&&mInstance.gameObject!=null&&mInstance.gameObject.activeSelf)
			{
				mInstance.ForceClose();
			}
		}

		protected override void OnBlurClick()
		{
			// A tap outside the box closes it only while the close button is visible, taking the
			// same path as pressing that button.
			if(buttonCloseTrans.gameObject.activeSelf)
			{
				OnButtonCloseClick();
			}
		}
	}
}
