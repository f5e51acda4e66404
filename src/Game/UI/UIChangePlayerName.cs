/*
 * Lets the player choose a new display name, checks it locally, sends it to the server and applies
 * the result. Opening the dialog shows either a free-rename notice or the gem price, coloured red
 * when the player cannot afford it. OnButtonContinueClick rejects empty, unchanged, sensitive or
 * emoji names. OnChangeNameInputSubmit then applies the length limits and the gem check before
 * calling SendNameToSever. The mRenameSent flag, set just before sending, lets OnPlayerInfoChanged
 * copy the sent name onto the local player. SendChangeNameResponse clears that flag on failure, or
 * on success stores the new price, closes the dialog and reports the rename.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using System;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI {
	public class UIChangePlayerName : UIDialog {
		private static UIChangePlayerName mInstance;
		public Transform transformChangeName;
		public UIInput inputName;
		public Transform transformGem;
		public UILabel labelGem;
		public Transform transformNotice;
		public Transform transformButtonContinue;
		/// <summary>
		/// Trimmed name from the last submit; SendNameToSever and OnPlayerInfoChanged both read
		/// this field rather than an argument.
		/// </summary>
		private string mNameStr = string.Empty;
		private int mChangeNamePrice;
		/// <summary>
		/// True from the moment a rename request goes out until the dialog is reopened or the
		/// server rejects the request.
		/// </summary>
		private bool mRenameSent;

		/// <summary>
		/// Adds the prefab under the UI root on the topmost layer; if the prefab cannot be loaded
		/// the property returns null. Awake also sets the field, so an instance created another way
		/// registers itself.
		/// </summary>
		public static UIChangePlayerName Instance {
			get {
				if (mInstance == null) {
					GameObject go = Resources.Load<GameObject>("UIPrefabs/menu/UIChangePlayerName");
					if (go != null) {
						GameObject instanceObj = NGUITools.AddChild(UIMgr.Instance.root.gameObject, go);
						mInstance = instanceObj.GetComponent<UIChangePlayerName>();
						NGUITools.SetLayer(instanceObj, LayerUtils.LayerUIToppest);
					}
				}
				return mInstance;
			}
		}

		private PlayerModel LocalPlayer
		{
			get { return ShareData.Instance.LocalPlayer; }
		}

		void Awake() {
			mInstance = this;
		}

		/// <summary>
		/// Removing the handler before adding it keeps exactly one subscription even if the dialog
		/// is opened twice without closing, because removing an absent handler does nothing.
		/// </summary>
		public void OnOpenNode() {
			mRenameSent = false;
			LocalPlayer.OnUserInfoChanged -= OnPlayerInfoChanged;
			LocalPlayer.OnUserInfoChanged += OnPlayerInfoChanged;
		}

		public void OnCloseNode() {
			LocalPlayer.OnUserInfoChanged -= OnPlayerInfoChanged;
		}

		private void OnPlayerInfoChanged() {
			// Once a rename has been sent, user info changes write that name back to the local player.
			if (!mRenameSent || string.IsNullOrEmpty(mNameStr)) {
				return;
			}
			LocalPlayer.Name = mNameStr;
		}

		/// <summary>
		/// The price is cached here for the check at submit time; a price of 0 shows the notice in
		/// place of the gem cost.
		/// </summary>
		protected override void OnEnable() {
			mChangeNamePrice = LocalPlayer.ChangeNamePrice;
			AppLogger.Info("changeNamePrice = " + mChangeNamePrice);
			if (mChangeNamePrice == 0) {
				transformNotice.gameObject.SetActive(true);
				transformGem.gameObject.SetActive(false);
			} else {
				transformNotice.gameObject.SetActive(false);
				transformGem.gameObject.SetActive(true);
				labelGem.text = mChangeNamePrice.ToString();
			}
			if (LocalPlayer.Gem < LocalPlayer.ChangeNamePrice) {
				labelGem.color = ColorUtils.red;
			}
			else {
				labelGem.color = Color.white;
			}
			base.OnEnable();
		}

		public void OnButtonCloseClick() {
			Close();
		}

		public void ShowUIChangePlayerName() {
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// A name whose UTF-16 length equals its UTF-8 byte count has only single-byte characters
		/// and may be 2 to 16 characters long; any multi-byte character lowers the upper limit to
		/// 8. For example, "Captain" is 7 characters and 7 bytes, so the limit of 16 applies, while
		/// nine CJK characters are 27 bytes, so the limit of 8 applies and the name is refused.
		/// </summary>
		public void OnChangeNameInputSubmit() {
			mNameStr = inputName.value.Trim();
			byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(mNameStr);
			AppLogger.Info(string.Format("Name bytes length " + nameBytes.Length));

            string beyond8Str = MyLocalization.GetString("text_setname_beyond8");
            if (!string.IsNullOrEmpty(mNameStr))
            {
                if (mNameStr.Length == nameBytes.Length)
                {
                    beyond8Str = MyLocalization.GetString("text_setname_beyond16");
                    if (mNameStr.Length < 2)
                    {
                        beyond8Str = MyLocalization.GetString("text_setname_under2");
                        showPromptText(beyond8Str);
                    }
                    else if (mNameStr.Length > 16)
                    {
                        showPromptText(beyond8Str);
                    }
                    else
                    {
                        int gem = Game.Common.ShareData.Instance.LocalPlayer.Gem;
                        // With enough gems the request is sent; otherwise the dialog closes and a
                        // message box offers the gem shop.
                        if (mChangeNamePrice <= gem)
                        {
                            SendNameToSever(mNameStr);
                        }
                        else
                        {
                            Close();
                            UIMessageBox.Instance.Show(MyLocalization.GetString("text_popupstitle_notenoughgems"), 
                                            MyLocalization.GetString("text_popupsdesc_doyouwantmore"), UIMessageBox.Btn_Go_Shop, OnGoToShopOkCallBack, 
                                            OnGoToShopCancleCallBack);
                        }
                    }
                }
                else
                {
                    beyond8Str = MyLocalization.GetString("text_setname_beyond8");
                    if (mNameStr.Length < 2)
                    {
                        beyond8Str = MyLocalization.GetString("text_setname_under2");
                        showPromptText(beyond8Str);
                    }
                    else if (mNameStr.Length > 8)
                    {
                        showPromptText(beyond8Str);
                    }
                    else
                    {
                        int gem = Game.Common.ShareData.Instance.LocalPlayer.Gem;
                        if (mChangeNamePrice <= gem)
                        {
                            SendNameToSever(mNameStr);
                        }
                        else
                        {
                            Close();
                            UIMessageBox.Instance.Show(MyLocalization.GetString("text_popupstitle_notenoughgems"), 
                                            MyLocalization.GetString("text_popupsdesc_doyouwantmore"), UIMessageBox.Btn_Go_Shop, OnGoToShopOkCallBack,
                                            OnGoToShopCancleCallBack);
                        }
                    }
                }
            } else {
                // An empty trimmed name shows a pop message anchored on the continue button.
                UIPopMessage.Instance.ShowPopMessage(
                    UIPopMessage.ShowType.Normal, 
                    MyLocalization.GetString("text_changename_onlyonce"), 
                    transformButtonContinue, 
                    Vector3.zero, RelativePivot.Top, true, null, true);
            }     

			// The input is cleared and deselected on every path, whether the name was sent,
			// refused or the dialog closed.
			inputName.value = string.Empty;
			inputName.isSelected = false;
		}

        /// <summary>
        /// Shows a red fading hint at the dialog's position, and only while the dialog is active.
        /// </summary>
        private void showPromptText(string promptText) {
            if (gameObject != null && gameObject.activeSelf) {
                Vector3 promptPos = gameObject.transform.position;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    promptText, 
                    promptPos, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f,
                    3f, 1f, 300, true);
            }
        }

        private void OnGoToShopOkCallBack() {
            Close();
            UIMyShop.OpenShop(MyShopSubType.TYPE_GEM, false);
        }

        private void OnGoToShopCancleCallBack() {
            Close();
        }

        /// <summary>
        /// Checks run in this order: empty, same as the current name, sensitive word in the
        /// precision library, emoji. The first failure shows its hint and stops. A name that passes
        /// is read again from the input by OnChangeNameInputSubmit.
        /// </summary>
        public void OnButtonContinueClick() {
            string nameStr = inputName.value.Trim();
            if(string.IsNullOrEmpty(nameStr)) {
                showPromptText(MyLocalization.GetString("text_uiinputbox_namenull"));
                return;
            }

            if(nameStr == LocalPlayer.Name) {
                showPromptText(MyLocalization.GetString("text_tips_enternewname"));
                return;
            }

            if(SensitiveWordMgr.Instance.Match(nameStr, SensitiveWordMgr.SensitiveWordLibraryType.Precision)) {
                showPromptText(MyLocalization.GetString("text_contain_sensitiveword"));
                return;
            }
            if(UIEmojiWrapper.ContainsEmoji(nameStr)) {
                showPromptText(MyLocalization.GetString("text_contain_emojiword"));
                return;
            }
            OnChangeNameInputSubmit();
        }

		/// <summary>
		/// The payload carries mNameStr, which callers here also pass as str. The flag is set
		/// before sending so that any user-info change raised after the send finds it already true.
		/// </summary>
		private void SendNameToSever(string str) {
			AppLogger.Info("name = " + mNameStr);
			Hashtable paylod = NetonUtils.CreatePayloadWithCommonParams();
			paylod.Add("type", "rename");
			paylod.Add("new_name", mNameStr);
			NetonMsgUserInfoAction netonMsgUserInfoAction = new NetonMsgUserInfoAction(paylod);

			mRenameSent = true;
			NetonUtils.SendNetonMsg(netonMsgUserInfoAction, SendChangeNameResponse);
		}

		/// <summary>
		/// The name and price are read first, so the reported event carries the values from before
		/// the rename; the old price becomes the gem cost.
		/// </summary>
		private void SendChangeNameResponse(NetonTalk talk) {
			string oldName = LocalPlayer.Name;
			int oldChangeNamePrice = LocalPlayer.ChangeNamePrice;
			int ret = UIUtils.CheckResponseSucc(talk);
			// Any negative result clears mRenameSent, and only -802 also shows a hint.
			if (ret < 0) {
				switch (ret) {
					case -802:
						UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_name_cannot_use_des"),
							UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f,
							3f, 1f, 300, true);
						break;
				}
				mRenameSent = false;
				return;
			}
			// On success the new price is read from data.user_info_changed.change_name_price in
			// the response payload, so the next opening shows the updated cost.
			NetonMsgUserInfoAction netonMsgUserInfoAction = talk.GetResponseMsg() as NetonMsgUserInfoAction;
			Hashtable paylod = netonMsgUserInfoAction.GetPayloadHashtable();
			Hashtable data = paylod["data"] as Hashtable;
			Hashtable userInfoChanged = data["user_info_changed"] as Hashtable;
			int change_name_price = Telnenex.SailCraft.Utils.Utils.LoadInt(userInfoChanged, "change_name_price");
			LocalPlayer.ChangeNamePrice = change_name_price;
			Close();
			UIPersonalFile.Instance.StopButtonChangeNamePlayDoTween();
			GuideChangeNameSuccess();
			CostStruct cost = new CostStruct();
			cost.Gem = oldChangeNamePrice;
			SDKBridge.Instance.OnEventChangePlayerName(oldName, LocalPlayer.Name, cost);
		}

		/// <summary>
		/// Closes the dialog and returns whether the continue button is still active in the
		/// hierarchy afterwards.
		/// </summary>
		public bool GuideCommitChangeName() {
			this.Close();
			return transformButtonContinue.gameObject.activeInHierarchy;
		}

		public void GuideChangeNameSuccess() {

		}

    }
}
