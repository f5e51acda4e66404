/*
 * Shows the incoming friend-battle invite as a singleton popup above the rest of the UI. Show
 * stores the inviter, closes any input box, and shows the invite box over a blurred copy of the
 * screen with an opening tween. Accepting sends a confirm message; the response code decides
 * whether to enter the battle, offer to resume a running battle, or show a message. Declining
 * sends a cancel message. Exit paths end in Hide, whose closing tween deactivates the object and
 * resets both boxes.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class UINotifyBattle : UIObject
	{
		/// <summary>
		/// Set by Awake and by the Instance getter, cleared in OnDestroy, so the getter builds a
		/// new popup after destruction.
		/// </summary>
		private static UINotifyBattle mInstance;

		public Transform transformMessageBoxInvited;

		public UILabel labelInviteText;

		public Transform transformMessageBoxRejected;

		public UILabel labelInviteCancelText;

		public UITexture blurTexture;

		private Texture2D mBlurCopy;

		private string mInviterPlayerName;

		private int mInviterPlayerUin;

		/// <summary>
		/// Creates the popup from its prefab under the UI root when no instance exists, and leaves
		/// it inactive until Show.
		/// </summary>
		public static UINotifyBattle Instance
		{
			get
			{
				if (UINotifyBattle.mInstance == null)
				{
					GameObject original = Resources.Load<GameObject>("UIPrefabs/other/Dialog/UINotifyBattle");
					GameObject gameObject = NGUITools.AddChild(UIMgr.Instance.root.gameObject, original);
					UINotifyBattle.mInstance = (UINotifyBattle)gameObject.GetComponent(typeof(UINotifyBattle));
					gameObject.SetActive(false);
				}
				return UINotifyBattle.mInstance;
			}
		}

		public static bool IsActive
		{
			get
			{
				return UINotifyBattle.mInstance != null && UINotifyBattle.mInstance.gameObject.activeInHierarchy;
			}
		}

		private void Awake()
		{
			UINotifyBattle.mInstance = this;
			this.ResetUIData();
		}

		/// <summary>
		/// Raises this panel above any active object tagged UIOverflowPreview3D. For example, child
		/// panels at depths 20 and 35 give maxDepth 35, so a panel at depth 12 becomes 45. If
		/// tagged objects exist but none is active, maxDepth stays 0 and the panel is raised to at
		/// least 10. With no tagged objects, nothing changes.
		/// </summary>
		protected override void OnEnable()
		{
			UIMgr.Instance.SetLayerDepth(base.gameObject);
			GameObject[] previewObjects = GameObject.FindGameObjectsWithTag("UIOverflowPreview3D");
			int maxDepth = 0;
			if (previewObjects != null && previewObjects.Length > 0)
			{
				for (int i = 0; i < previewObjects.Length; i++)
				{
					GameObject preview = previewObjects[i];
					if (preview.activeSelf)
					{
						UIPanel[] panels = preview.GetComponentsInChildren<UIPanel>();
						for (int j = 0; j < panels.Length; j++)
						{
							UIPanel childPanel = panels[j];
							if (childPanel.depth > maxDepth)
							{
								maxDepth = childPanel.depth;
							}
						}
					}
				}
				UIPanel panel = base.GetComponent<UIPanel>();
				if (panel != null && panel.depth < maxDepth + 10)
				{
					panel.depth = maxDepth + 10;
				}
			}
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			UIMgr.Instance.RestoreLayerDepth(base.gameObject);
			base.OnDisable();
		}

		/// <summary>
		/// Back works only after the opening tween has finished, and counts as declining the
		/// invite.
		/// </summary>
		protected override void OnBackPressed()
		{
			if (base.cycle != UICycle.Openned)
			{
				return;
			}
			this.CancelBattle();
		}

		private void OnDestroy()
		{
			UINotifyBattle.mInstance = null;
		}

		private void ResetUIData()
		{
			this.transformMessageBoxInvited.gameObject.SetActive(false);
			this.transformMessageBoxRejected.gameObject.SetActive(false);
		}

		/// <summary>
		/// Captures the blurred UI camera image into a Texture2D shown behind the popup. The
		/// backgrounds are white during capture and then tinted to 80/255, about 0.31 grey. The
		/// previous copy is destroyed first, so only one is kept.
		/// </summary>
		private void Blur()
		{
			// With active sea surfaces, the scene blur is turned on only for the capture and
			// dismissed right after it.
			if (SeaSurfaceManager.Instance.ActiveSurface.Count > 0)
			{
				UIMgr.Instance.BlurScene();
			}
			if (UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
			{
				UIMgr.Instance.blurBackgroundTexture.color = Color.white;
			}
			if (this.blurTexture.gameObject.activeSelf)
			{
				this.blurTexture.color = Color.white;
			}
			RenderTexture renderTexture = XMobileBlur.BlurTexture(UIMgr.Instance.MainUICamera);
			if (this.mBlurCopy != null)
			{
				Object.Destroy(this.mBlurCopy);
			}
			Texture2D texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, renderTexture.useMipMap);
			this.mBlurCopy = texture2D;
			// ReadPixels copies from RenderTexture.active, so the blurred texture must be made
			// active before the copy.
			RenderTexture.active = renderTexture;
			texture2D.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0);
			texture2D.Apply();
			this.blurTexture.mainTexture = texture2D;
			if (SeaSurfaceManager.Instance.ActiveSurface.Count > 0)
			{
				UIMgr.Instance.DismissBlurScene();
			}
			float r = 80f / 255f;
			if (UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
			{
				UIMgr.Instance.blurBackgroundTexture.color = new Color(r, r, r, 1f);
			}
			if (this.blurTexture.gameObject.activeSelf)
			{
				this.blurTexture.color = new Color(r, r, r, 1f);
			}
		}

		private void EnterInviteUI()
		{
			this.transformMessageBoxInvited.gameObject.SetActive(true);
			SoundManager.Instance.PlaySoundEffect("sfx_challenger_once");
			this.labelInviteText.text = string.Format(MyLocalization.GetString("text_challengefriends_caster", true), this.mInviterPlayerName);
		}

		public void BeginBattle()
		{
			this.ConfirmFrindBattleRequest();
		}

		/// <summary>
		/// Hides the popup and sends the cancel message with no response handler.
		/// </summary>
		private void JustCloseBattleOrRepairShipUI()
		{
			this.Hide();
			this.SendCancelFriendBattleMsg(null);
		}

		/// <summary>
		/// rival is the local player and src the inviter, the same pairing the cancel message uses.
		/// </summary>
		private void ConfirmFrindBattleRequest()
		{
			Hashtable hashtable = NetonUtils.CreatePayloadWithCommonParams();
			hashtable.Add("rival", ShareData.Instance.LocalPlayer.Uin);
			hashtable.Add("src", this.mInviterPlayerUin);
			NetonMsgConfirmFriendBattle msg = new NetonMsgConfirmFriendBattle(hashtable);
			NetonUtils.SendNetonMsg(msg, new NetonTalk.OnResponseDelegateExternal(this.OnConfirmFriendBattleResponse));
		}

		/// <summary>
		/// Code 0 exits and enters the battle. Code -106 reads data.battle_id from the response and
		/// shows a box whose button sends a sync request for that battle. Codes -107 and -111 close
		/// all dialogs and show a message. Only the 0 path calls Exit here, and any other code does
		/// nothing.
		/// </summary>
		private void OnConfirmFriendBattleResponse(NetonTalk talk)
		{
			int exceptionCode = UIUtils.HandleConfirmFriendBattlePushMsg(talk.GetResponseMsg());
			if (exceptionCode == 0)
			{
				this.Exit();
				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
			else if (exceptionCode == -106)
			{
				UIDialogManager.Instance.CloseAllDialog();
				NetonMsg responseMsg = talk.GetResponseMsg();
				Hashtable payloadHashtable = responseMsg.GetPayloadHashtable();
				Hashtable data = Telnenex.SailCraft.Utils.Utils.LoadHashtable(payloadHashtable, "data");
				string goesOnBattleId = Telnenex.SailCraft.Utils.Utils.LoadString(data, "battle_id");
				UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_has_battle_goes_on_hint_title", true), MyLocalization.GetString("text_has_battle_goes_on_hint", true), UIMessageBox.Btn_Sure, delegate
				{
					Hashtable hashtable = NetonUtils.CreatePayloadWithCommonParams();
					hashtable.Add("battle_id", goesOnBattleId);
					NetonMsgSyncBattleStatus msg = new NetonMsgSyncBattleStatus(hashtable);
					NetonUtils.SendNetonMsg(msg, new NetonTalk.OnResponseDelegateExternal(this.OnSyncBattleStatusResponse));
				}, null);
			}
			else if (exceptionCode == -107)
			{
				UIDialogManager.Instance.CloseAllDialog();
				UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_has_battle_goes_on_hint_title", true), MyLocalization.GetString("text_friendisbattle_des", true), UIMessageBox.Btn_Sure, null, null);
			}
			else if (exceptionCode == -111)
			{
				UIDialogManager.Instance.CloseAllDialog();
				UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_has_battle_goes_on_hint_title", true), MyLocalization.GetString("text_opponent_is_offline", true), UIMessageBox.Btn_Sure, null, null);
			}
		}

		/// <summary>
		/// -100 shows a battle-over message and any other negative value shows a failure hint. Zero
		/// or above marks the latest battle for syncing and enters it. Every path exits the popup
		/// first.
		/// </summary>
		private void OnSyncBattleStatusResponse(NetonTalk talk)
		{
			int num = UIUtils.LoadSyncBattleStatus(talk, true);
			if (num == -100)
			{
				this.Exit();
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, MyLocalization.GetString("text_battleover_des", true), UIMessageBox.Btn_Sure, null, null);
			}
			else if (num < 0)
			{
				this.Exit();
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_start_friend_battle_failed", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
			}
			else
			{
				this.Exit();
				BattleProcess.Instance.SetBattleFlag(BattleProcess.EnumBattleFlag.SyncLatestBattle);
				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
		}

		/// <summary>
		/// The popup closes only when the cancel response arrives, through
		/// OnCancelFriendBattleResponse.
		/// </summary>
		public void CancelBattle()
		{
			this.SendCancelFriendBattleMsg(new NetonTalk.OnResponseDelegateExternal(this.OnCancelFriendBattleResponse));
		}

		private void SendCancelFriendBattleMsg(NetonTalk.OnResponseDelegateExternal onCancelFriendBattleMsgResponse)
		{
			Hashtable hashtable = NetonUtils.CreatePayloadWithCommonParams();
			hashtable.Add("src", this.mInviterPlayerUin);
			hashtable.Add("rival", ShareData.Instance.LocalPlayer.Uin);
			hashtable.Add("auto_refuse", false);
			NetonMsgCancelFriendBattle msg = new NetonMsgCancelFriendBattle(hashtable);
			NetonUtils.SendNetonMsg(msg, onCancelFriendBattleMsgResponse);
		}

		private void OnCancelFriendBattleResponse(NetonTalk talk)
		{
			this.Exit();
		}

		/// <summary>
		/// Swaps the invite box for the rejected box; the popup stays open until it is exited.
		/// </summary>
		public void HandleBattleCanceledByInviter(string cancelByPlayerName)
		{
			this.transformMessageBoxInvited.gameObject.SetActive(false);
			this.transformMessageBoxRejected.gameObject.SetActive(true);
			this.labelInviteCancelText.text = string.Format(MyLocalization.GetString("text_challengefriends_castercancel", true), cancelByPlayerName);
		}

		public void Exit()
		{
			this.Hide();
		}

		/// <summary>
		/// The inviter data, boxes and blur are set up while the object is still inactive; only
		/// then is it activated and tweened.
		/// </summary>
		public void Show(string playerName, int playerUin)
		{
			this.mInviterPlayerName = playerName;
			this.mInviterPlayerUin = playerUin;
			if (UIInputBox.Instance.IsOpen)
			{
				UIInputBox.Instance.Close();
			}
			NGUITools.SetLayer(base.gameObject, LayerUtils.LayerUIToppest);
			this.ResetUIData();
			this.EnterInviteUI();
			this.Blur();
			base.gameObject.SetActive(true);
			this.TweenOpen();
		}

		/// <summary>
		/// Touch stays disabled for a 0.24 s pulse: up to 1.05 in 0.12 s and back in 0.12 s, while
		/// the panel fades in over the same 0.24 s. The final callback re-enables touch and sets
		/// Openned, which OnBackPressed waits for.
		/// </summary>
		private void TweenOpen()
		{
			UIMgr.Instance.DisableTouch();
			base.cycle = UICycle.OnOpenAnimation;
			base.transform.localScale = Vector3.one;
			Sequence s = DOTween.Sequence();
			s.Append(base.transform.DOScale(1.05f, 0.12f).SetEase(Ease.OutSine));
			s.Append(base.transform.DOScale(1f, 0.12f).SetEase(Ease.OutCubic));
			s.AppendCallback(delegate
			{
				UIMgr.Instance.EnableTouch();
				this.cycle = UICycle.Openned;
			});
			UIPanel panel = base.GetComponent<UIPanel>();
			panel.alpha = 0f;
			DOTween.To(delegate(float value)
			{
				panel.alpha = value;
			}, 0f, 1f, 0.24f).SetEase(Ease.Linear);
		}

		public void Hide()
		{
			this.TweenClose();
		}

		/// <summary>
		/// Plays the same 0.24 s pulse with touch disabled, without a fade. Only at its end is the
		/// object deactivated, the boxes reset and the cycle marked finished.
		/// </summary>
		private void TweenClose()
		{
			base.cycle = UICycle.OnExitAnimation;
			UIMgr.Instance.DisableTouch();
			base.transform.localScale = Vector3.one;
			Sequence s = DOTween.Sequence();
			s.Append(base.transform.DOScale(1.05f, 0.12f).SetEase(Ease.InSine));
			s.Append(base.transform.DOScale(1f, 0.12f).SetEase(Ease.InCubic));
			s.AppendCallback(delegate
			{
				UIMgr.Instance.EnableTouch();
				base.gameObject.SetActive(false);
				this.ResetUIData();
				this.cycle = UICycle.OnExitAnimationFinished;
			});
		}
	}
}
