/*
 * Shows a friends dialog with two tabs, one for current friends and one for pending friend
 * applications. It sends friend add, delete, accept and reject requests and friend-battle
 * invitations. Selecting a tab, or reopening the dialog once started, asks the server for that
 * tab's list. The list callback then sizes a scroll view, and the scroll view calls back once per
 * row index to fill each row from the same list. Network replies arrive in callbacks that read
 * either shared fields set before sending or the echoed request payload. Observers and global
 * click and drag handlers are added on open and removed on close. Battle-invite boxes animate with
 * DOTween sequences that block touch until they finish.
 */
using DG.Tweening;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Social;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using MELVITIA.Neton;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using SubTween = DG.Tweening.Tween;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFriend : UIDialog
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null whenever no dialog object exists;
        /// callers of Instance must check for that.
        /// </summary>
        private static UIFriend mInstance;
        public static UIFriend Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// False both when no instance exists and when its GameObject or any parent is inactive.
        /// </summary>
        public static bool IsActive
        {
            get { return mInstance != null && mInstance.gameObject.activeInHierarchy; }
        }

	    public Transform myFriendTransform;
		public Transform applyFriendTransform;
        /// <summary>
        /// Both scroll views get their per-row initialize and click delegates in Start; before
        /// Start runs they have none.
        /// </summary>
        public UISuperScrollViewImpl myFriendScrollViewImpl;
        public UISuperScrollViewImpl applyFriendScrollviewImpl;
        /// <summary>
        /// Red notice object, shown only while the friend.apply dot status equals DOT_SHOW.
        /// </summary>
        public GameObject applyFriendNotice;
		public UIToggle buttonMyFriend;
		public UIToggle buttonApplyFriend;
		public UILabel labelHasNoFriendContent;
		/// <summary>
		/// Text has the form "online/total", for example "2/5" for five friends with two online.
		/// </summary>
		public UILabel labelOnlineCount;

		// invite join battle
		public Transform messageBoxWaitFriendToBattle;
		public UILabel labelWaitFriendToBattleContent;

		public Transform messageBoxBattleRequestCanceled;
		public UILabel labelBattleRequestCanceledContent;
		public UILabel labelBattleRequestCanceledTitle;
        public UILabel labelPlayerID;

		/// <summary>
		/// Value compared against data.flag in AddFriendResponse. It is a second way, besides the
		/// "ret" codes, for the server to report an unknown player.
		/// </summary>
		private const int ApplyFlagPlayerNotFound = -1;

		/// <summary>
		/// Holds the pending application list; row index n of the apply scroll view maps to element
		/// n of its FriendApplyList.
		/// </summary>
		private FriendApplyDataControl mFriendApplyDataCtl = new FriendApplyDataControl();

        /// <summary>
        /// Row whose pop menu was opened last. A second click on the same row clears it instead of
        /// reopening the menu, and OnCustomClick clears it for clicks outside the lists and the
        /// menu.
        /// </summary>
        GameObject mCurrentSelectedGameObject;
		/// <summary>
		/// Set just before an accept or reject request. The response callbacks take the uin and
		/// name from here, not from the reply, so it must still hold the entry the request was sent
		/// for.
		/// </summary>
		private FriendApplyData mSelectedFriendApplyData;

		/// <summary>
		/// Position the deleted friend had in the list before removal, used to scroll back near
		/// that spot.
		/// </summary>
		private int removeFriendIndex = 0;
		/// <summary>
		/// Kept so that a scroll still running can be killed before a new one starts.
		/// </summary>
		private SubTween mScrollTween;

		/// <summary>
		/// Target of the current battle invitation, read by both the send and the cancel requests.
		/// </summary>
		private Friend mCurrentSelectedFriend;
		private UIPanel mPanel;
		private int mOriginalDepth;
		/// <summary>
		/// Set true by TweenOnOpen and false by TweenOnClose; IsOpen exposes it.
		/// </summary>
		private bool mIsOpen;

	    public UIFriend()
	    {
	    }

	    /// <summary>
	    /// Reads the shared player on every access rather than caching it.
	    /// </summary>
	    private Telnenex.SailCraft.Game.ShipModels.PlayerModel LocalPlayer
	    {
		    get
		    {
			    return ShareData.Instance.LocalPlayer;
		    }
	    }

		/// <summary>
		/// True only while the dialog is active and one of the two battle message boxes is also
		/// active in the hierarchy.
		/// </summary>
		public static bool IsInviteBattleUIActive
		{
			get { 
				if( mInstance == null || !mInstance.gameObject.activeInHierarchy )
					return false;

				if( mInstance.messageBoxWaitFriendToBattle.gameObject.activeInHierarchy || mInstance.messageBoxBattleRequestCanceled.gameObject.activeInHierarchy )
					return true;

				return false;
			}
		}

		/// <summary>
		/// Registers the instance and hides every panel before the first frame, so no stale list
		/// shows until fresh data arrives.
		/// </summary>
		void Awake()
		{
			mInstance = this;
            ResetUI();
        }

		/// <summary>
		/// Wires the scroll-view delegates: the scroll views call InitXxxScrollItemContent per
		/// visible row index and OnXxxItemClick per tapped row.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			this.myFriendScrollViewImpl._onInitializeItemDelegate = InitFriendScrollItemContent;
			this.myFriendScrollViewImpl._onClickItemDelegate = OnMyFriendItemClick;
			this.applyFriendScrollviewImpl._onInitializeItemDelegate = InitApplyFriendScrollItemContent;
			this.applyFriendScrollviewImpl._onClickItemDelegate = OnApplyFriendItemClick;

            // The localized prefix is followed directly by the uin with no separator added here.
            labelPlayerID.text = String.Format("{0}{1}", MyLocalization.GetString("text_myguild_id"), LocalPlayer.Uin.ToString());
		}

		void OnDestroy()
		{
			mInstance = null;
		}

		/// <summary>
		/// Does nothing unless the dialog is fully open. Back first cancels a pending invite
		/// (sending the cancel request), then closes the canceled box, and only otherwise runs the
		/// default back handling.
		/// </summary>
		protected override void OnBackPressed( )
		{
			if( cycle != UICycle.Openned )
				return;

			if( messageBoxWaitFriendToBattle.gameObject.activeSelf )
				OnButtonCancelFriendBattleClick();
			else if( messageBoxBattleRequestCanceled.gameObject.activeSelf  )
				OnButtonRejectedBattleClick();
			else
				base.OnBackPressed();
		}

		/// <summary>
		/// Hides both battle boxes, the empty-state label and both list containers. The refresh
		/// callbacks turn the right ones back on once data arrives.
		/// </summary>
		private void ResetUI()
		{
            messageBoxWaitFriendToBattle.gameObject.SetActive(false);
            messageBoxBattleRequestCanceled.gameObject.SetActive(false);
            labelHasNoFriendContent.gameObject.SetActive(false);
			myFriendTransform.gameObject.SetActive(false);
			applyFriendTransform.gameObject.SetActive(false);
		}

		/// <summary>
		/// Counts friends whose online field equals OnlineType.Online. A null module shows "0/0".
		/// If the module exists but its Friends list is null, the label is left unchanged.
		/// </summary>
		private void RefreshFriendAmountLabel()
		{
			FriendModule friendModule = ShareData.Instance.LocalPlayer.MyFriend;
			int onlineCount = 0;
			if (null == friendModule)
			{
                labelOnlineCount.text = "0/0";
			}
			else if(null != friendModule.Friends)
			{
				foreach(Friend friend in friendModule.Friends)
				{
					if (friend.online == (int)Friend.OnlineType.Online)
						onlineCount++;
				}

                labelOnlineCount.text = String.Format("{0}/{1}", onlineCount, friendModule.Friends.Count);
			}
		}

        /// <summary>
        /// Reloading only happens once the dialog has started. On the friends tab, the reload is
        /// skipped when the friend.apply dot status is 1, leaving the call below to handle the tab.
        /// </summary>
        public override void OnDialogOpen()
        {
            base.OnDialogOpen();

            if (mIsStarted)
            {
                if (buttonMyFriend.value)
                {
                    if (ShareData.Instance.LocalPlayer.MyMessageDot.GetDotStatus("friend.apply") != 1)
                    {
                        this.ResetUI();
                        LocalPlayer.MyFriend.RequestFriendsList(RefreshMyFriendsList);
                    }
                }
                else if (buttonApplyFriend.value)
                {
                    this.ResetUI();
                    mFriendApplyDataCtl.RequestFriendsApplyList(RefreshApplyFriendsList);
                }

            }

            // Called once directly so the red notice and tab choice match the current status; the
            // observer added next only covers later changes.
            OnFriendsApplyDotStatusChanged();
			NotificationCenter.GetInstance().AddObsever("friend.apply", OnFriendsApplyDotStatusChanged);
            // Global NGUI events are added on each open and removed in OnDialogClose, so opens and
            // closes must stay paired or the handlers run more than once.
            UICamera.onClick += OnCustomClick;
            UICamera.onDragStart += OnCustomDrag;
        }

		/// <summary>
		/// Dismisses the blur if either battle box is the blurred background, so the blur does not
		/// outlive the dialog.
		/// </summary>
		public override bool OnExit(params object[] args)
		{
			if (UIMgr.Instance.IsBlurBackground(this.messageBoxBattleRequestCanceled.gameObject))
			{
				UIMgr.Instance.DismissBlur();
			}

            if (UIMgr.Instance.IsBlurBackground(this.messageBoxWaitFriendToBattle.gameObject))
            {
                UIMgr.Instance.DismissBlur();
            }
			return base.OnExit(args);
		}


        /// <summary>
        /// Undoes everything OnDialogOpen registered and closes the personal pop menu, which may
        /// still be open.
        /// </summary>
        public override void OnDialogClose()
        {
            mCurrentSelectedGameObject = null;
			NotificationCenter.GetInstance().RemoveObsever("friend.apply", OnFriendsApplyDotStatusChanged);
			UICamera.onClick -= OnCustomClick;
            UICamera.onDragStart -= OnCustomDrag;

            UIPopMenu_Personal.Close();
            base.OnDialogClose();
        }

		/// <summary>
		/// The args are ignored and the status is read again. When the dot shows and the apply tab
		/// is already selected, the dot is cleared and the notice is redrawn. Otherwise the toggles
		/// are flipped so the apply tab becomes selected. Any other status just hides the notice.
		/// </summary>
		private void OnFriendsApplyDotStatusChanged(params object[] args)
		{
			if (ShareData.Instance.LocalPlayer.MyMessageDot.GetDotStatus("friend.apply") == (int)DotStatus.DOT_SHOW)
			{
				this.applyFriendNotice.SetActive(true);
                if (buttonApplyFriend.value)
                {
                    DisableMessageDot("friend.apply");
                    RefreshFrindsApplyMessageDot();
                }
                else
                {
                    buttonMyFriend.value = false;
                    buttonApplyFriend.value = true;
                }
			}
			else
			{
				this.applyFriendNotice.SetActive(false);
			}
		}

        /// <summary>
        /// Notice visibility follows the current dot status, so after DisableMessageDot it normally
        /// hides.
        /// </summary>
        private void RefreshFrindsApplyMessageDot()
        {
            this.applyFriendNotice.SetActive(ShareData.Instance.LocalPlayer.MyMessageDot.GetDotStatus("friend.apply") == (int)DotStatus.DOT_SHOW);
        }

        /// <summary>
        /// Logs the key, then clears that dot on the local player.
        /// </summary>
        private void DisableMessageDot(string key)
        {
            AppLogger.Info("DisableMessageDot {0}", key);
            ShareData.Instance.LocalPlayer.DisableDotStatus(key);
        }

		/// <summary>
		/// Callback for the friends-list request. A non-empty list sizes the scroll view to its
		/// count. An empty list calls RefreshScrollView(0) so no old rows remain, and shows the
		/// no-friend text instead.
		/// </summary>
		private void RefreshMyFriendsList()
		{
			List<Friend> Friends = LocalPlayer.MyFriend.Friends;
			if (Friends.Count > 0)
			{
                myFriendTransform.gameObject.SetActive(true);
                myFriendScrollViewImpl.gameObject.SetActive(true);
                myFriendScrollViewImpl.RefreshScrollView(Friends.Count, true);
				labelHasNoFriendContent.gameObject.SetActive(false);
			}
			else
			{
				myFriendTransform.gameObject.SetActive(false);
                labelHasNoFriendContent.gameObject.SetActive(true);
                myFriendScrollViewImpl.gameObject.SetActive(false);
                myFriendScrollViewImpl.RefreshScrollView (0, true);
                labelHasNoFriendContent.text = MyLocalization.GetString("text_noFriend_des");
			}

			RefreshFriendAmountLabel();
		}

		/// <summary>
		/// Same pattern as RefreshMyFriendsList, but uses the apply list and the no-application
		/// text.
		/// </summary>
		private void RefreshApplyFriendsList()
		{
			List<FriendApplyData> friendApplyList = mFriendApplyDataCtl.FriendApplyList;
            AppLogger.Info("friendApplyList.Count: {0}",friendApplyList.Count);
            // list is not empty
			if (friendApplyList.Count > 0)
			{
				this.labelHasNoFriendContent.gameObject.SetActive(false);
                this.applyFriendTransform.gameObject.SetActive(true);
                applyFriendScrollviewImpl.gameObject.SetActive(true);
				this.applyFriendScrollviewImpl.RefreshScrollView(friendApplyList.Count, true);
			}
			else
			{
                this.applyFriendTransform.gameObject.SetActive(false);
                this.applyFriendScrollviewImpl.gameObject.SetActive(false);
				this.labelHasNoFriendContent.gameObject.SetActive(true);
                this.applyFriendScrollviewImpl.RefreshScrollView(0,true);
				this.labelHasNoFriendContent.text = MyLocalization.GetString("text_nofriendapply_des");
			}

			RefreshFriendAmountLabel();
		}

		// populate Item Content
		private void InitFriendScrollItemContent(GameObject go, int finalIndex)
		{
			List<Friend> Friends = LocalPlayer.MyFriend.Friends;
			if (finalIndex < 0 || finalIndex >= Friends.Count || null == Friends)
			{
				return;
			}
            UIMyFriendItemControl uiMyFriendItemCtl = go.transform.GetComponent<UIMyFriendItemControl>();
			if (null != uiMyFriendItemCtl)
			{
				uiMyFriendItemCtl.SetItemData(this ,Friends[finalIndex]);
			}
		}

		// populate Item Content
		private void InitApplyFriendScrollItemContent(GameObject go, int finalIndex)
		{
			List<FriendApplyData> friendApplyList = mFriendApplyDataCtl.FriendApplyList;
			if (finalIndex < 0 || finalIndex >= friendApplyList.Count || null == friendApplyList)
			{
				return;
			}

            UIApplyFriendItemControl uiItemCtl = go.transform.GetComponent<UIApplyFriendItemControl>();
			if (null != uiItemCtl)
			{
                uiItemCtl.SetFriendData(this, friendApplyList[finalIndex]);
			}
		}

		/// <summary>
		/// The entry is stored first because OnFriendApplyAcceptedResponse needs its uin after the
		/// reply.
		/// </summary>
		public void AcceptFriendRequest(FriendApplyData friendApplyData)
		{
			mSelectedFriendApplyData = friendApplyData;
			mFriendApplyDataCtl.RequestToAcceptFriendApply(mSelectedFriendApplyData, OnFriendApplyAcceptedResponse);
		}

		/// <summary>
		/// Drops the accepted entry locally instead of refetching. When the list becomes empty, the
		/// friend.apply dot is cleared so the red notice does not remain.
		/// </summary>
		private void OnFriendApplyAcceptedResponse()
		{
			mFriendApplyDataCtl.RemoveFriendApply(mSelectedFriendApplyData.uin);
			if (mFriendApplyDataCtl.FriendApplyList.Count == 0)
			{
				ShareData.Instance.LocalPlayer.DisableDotStatus("friend.apply");
			}
			RefreshApplyFriendsList();
		}

		public void RejectFriendRequest(FriendApplyData friendApplyData)
		{
			mSelectedFriendApplyData = friendApplyData;
            mFriendApplyDataCtl.RequestToRejectFriendApply(mSelectedFriendApplyData.uin, OnFriendApplyRejectedResponse);
		}

		/// <summary>
		/// Same local removal as the accept path, plus a red fading hint formatted with the
		/// rejected player's name.
		/// </summary>
		private void OnFriendApplyRejectedResponse()
		{
			mFriendApplyDataCtl.RemoveFriendApply(mSelectedFriendApplyData.uin);
			if (mFriendApplyDataCtl.FriendApplyList.Count == 0)
			{
				ShareData.Instance.LocalPlayer.DisableDotStatus("friend.apply");
			}
            // 拒绝成功文字提示
            string hintMsg = String.Format(MyLocalization.GetString("text_uifriend_friendinvite_clickreject"), mSelectedFriendApplyData.name);
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(hintMsg, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f);
			RefreshApplyFriendsList();
		}

        /// <summary>
        /// The friend is looked up by the uin the pop menu was opened for. OK deletes that friend,
        /// and Cancel closes this whole dialog.
        /// </summary>
        public void OnDeleteButtonClick()
        {
            Friend deleteFriend = LocalPlayer.MyFriend.GetFriend(UIPopMenu_Personal.Instance.Uin);

            UIMessageBox.Instance.Show(MyLocalization.GetString("text_notice_title")
                                , String.Format(MyLocalization.GetString("text_uifriend_deletefriend_content"), deleteFriend.name)
                                , UIMessageBox.Btn_Sure
                                , DeleteFriendClickOk
                                , DeleteFriendClickCancel);
        }

        private void DeleteFriendClickOk()
        {
            RemoveMyFriend(UIPopMenu_Personal.Instance.Uin);
        }

        private void DeleteFriendClickCancel()
        {
            Close();
        }

	    /// <summary>
	    /// Overload that forwards the friend's uin.
	    /// </summary>
	    public void RemoveMyFriend(Friend curSelectedFriend)
		{
            RemoveMyFriend(curSelectedFriend.uin);
		}

        /// <summary>
        /// Sends a friend message of type "del". The uin goes under "fuin", which
        /// OnFriendDelResponse reads back from the request payload.
        /// </summary>
        public void RemoveMyFriend(int friendUin)
        {
            Hashtable hashTable = NetonUtils.CreatePayloadWithCommonParams();
            hashTable.Add("type", "del");
            hashTable.Add("fuin", friendUin);

            NetonMsgFriend netonMsg = new NetonMsgFriend(hashTable);
            NetonUtils.SendNetonMsg(netonMsg, OnFriendDelResponse);
        }

		/// <summary>
		/// Returns on any non-success status and leaves the local list untouched. On success, the
		/// index is taken before Remove because the entry is gone afterwards.
		/// </summary>
		private void OnFriendDelResponse(NetonTalk talk)
		{
			int responseStatus = UIUtils.CheckResponseSucc(talk);
			if (responseStatus != (int)NetonServerStatusCode.SUCCESS)
			{
				return;
			}


			NetonMsg msg = talk.GetResponseMsg();
			Hashtable requestData = talk.GetRequestMsg().GetPayloadHashtable();
			var deletedFriendUin = Telnenex.SailCraft.Utils.Utils.LoadInt(requestData, "fuin");
            removeFriendIndex = LocalPlayer.MyFriend.Friends.IndexOf(LocalPlayer.MyFriend.GetFriend(deletedFriendUin));
			LocalPlayer.MyFriend.Remove(deletedFriendUin);
			// Reports the deletion to the SDK bridge with the deleted uin.
			SDKBridge.Instance.OnEventFriendDelete(deletedFriendUin);

			List<Friend> Friends = LocalPlayer.MyFriend.Friends;
			if (Friends.Count > 0)
			{
				myFriendTransform.gameObject.SetActive(true);
                myFriendScrollViewImpl.gameObject.SetActive(true);
				myFriendScrollViewImpl.RefreshScrollView(Friends.Count, true);
				labelHasNoFriendContent.gameObject.SetActive(false);

				// Example: deleting the friend at index 7 refreshes the view and then scrolls
				// toward index 7; indices up to 4 leave the view where RefreshScrollView places
				// it.
				if(removeFriendIndex > 4)
				{
					MoveToIndex(removeFriendIndex);
				}
			}
			else
			{
				myFriendTransform.gameObject.SetActive(false);
				labelHasNoFriendContent.gameObject.SetActive(true);
				myFriendScrollViewImpl.gameObject.SetActive(false);
				myFriendScrollViewImpl.RefreshScrollView(0,true);
                labelHasNoFriendContent.text = MyLocalization.GetString("text_noFriend_des");
			}
            RefreshFriendAmountLabel();
		}

		/// <summary>
		/// Target y is itemSize × index, clamped between 0 and itemSize × friend count − panel
		/// height. Example: itemSize 100, 10 friends, panel height 600 gives a clampRange of 400,
		/// so index 7 (700) scrolls to 400.
		/// </summary>
		private void MoveToIndex(int index)
		{
			UIPanel panel = myFriendScrollViewImpl.GetComponent<UIPanel>();
			UIScrollView uiScrollView = myFriendScrollViewImpl.ScrollView;

			int clampRange = Mathf.CeilToInt(myFriendScrollViewImpl.SuperWrapContent._itemSize * ShareData.Instance.LocalPlayer.MyFriend.Friends.Count - panel.height);
			float to =  Mathf.Clamp(myFriendScrollViewImpl.SuperWrapContent._itemSize * index, 0, clampRange);

			// Animates only if the panel is more than 0.001 away from the target; otherwise the
			// rows are rewrapped in place.
			if (Mathf.Abs(panel.transform.localPosition.y - to) > 0.001f)
			{
				// The spring panel is turned off so it does not pull the panel back while the
				// tween moves it.
				SpringPanel springPanel = panel.GetComponent<SpringPanel>();
				if (null != springPanel)
				{
					springPanel.enabled = false;
				}
				
                // Touch stays disabled until the tween completes. Kill(false) skips a killed
                // tween's OnComplete, so the new tween's OnComplete is the one that re-enables
                // touch.
                UIMgr.Instance.DisableTouch();

				if (null != mScrollTween && mScrollTween.IsComplete() == false)
				{
                    mScrollTween.Kill(false);
				}

                // Moves the panel and sets the clip offset to the negative of the same value over
                // 0.8 seconds; this scrolls the content while the visible clip area stays put.
                mScrollTween = DG.Tweening.DOTween.To((value) =>
                {
                    panel.transform.localPosition = new Vector3(panel.transform.localPosition.x, value, panel.transform.localPosition.z);
                    panel.clipOffset = new Vector2(panel.clipOffset.x, -value);
                }, panel.transform.localPosition.y, to, 0.8f)
                .OnComplete(() => {
                    UIMgr.Instance.EnableTouch();
                });
			}
			else
			{	
				// 如果未曾动过位置强制wrapContent
				myFriendScrollViewImpl.SuperWrapContent.ForceWrapContent();
			}
		}

		/// <summary>
		/// Checks the limit against the player's friend uin set. At or above the limit, an alert is
		/// shown and no input box opens; otherwise the entered text goes to AddFriend.
		/// </summary>
		public void OnButtonAddFriendClick()
		{
		    if (LocalPlayer.FriendUinHashSet.Count >= SailCraftGlobalConfig.Instance.friendsCountLimit)
			{
                string message = MyLocalization.GetString("text_friendnum_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
				return;
			}

			string topText = MyLocalization.GetString("text_inputplayerid");
			string okText = MyLocalization.GetString("text_button_add");
			string descText = MyLocalization.GetString("text_playergameId_des");
			UIInputBox.Instance.SetContent( topText
				, okText
				, descText
				, AddFriend
				, LayerUtils.LayerUIToppest
				, true);
		}

		/// <summary>
		/// Only digit strings pass the regex. Example: "12a" fails the regex, "0" passes it but
		/// fails ret &gt; 0, and a digit string too large for int fails TryParse; each case shows
		/// the input-error alert. When AddFriendsPre returns false, nothing is sent.
		/// </summary>
		private void AddFriend(string uin)
		{
			var rgex = new Regex(@"^\d+$");
			if (!rgex.IsMatch(uin)) {
				string message = MyLocalization.GetString("text_inputtexterror_des");
				UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
				return;
			} 

			int ret;
			if (int.TryParse(uin, out ret) && ret > 0)
			{
				if (LocalPlayer.MyFriend.AddFriendsPre(ret))
				{
					Hashtable hashTable = NetonUtils.CreatePayloadWithCommonParams();
					hashTable.Add("type", "invite");
					// The target uin goes under "bob"; AddFriendResponse reads the same key back
					// from the request to report the apply event.
					hashTable.Add("bob", ret);

					NetonMsgFriend netonMsg = new NetonMsgFriend(hashTable);
					NetonUtils.SendNetonMsg(netonMsg, AddFriendResponse);
				}
			}
			else
			{
				string message = MyLocalization.GetString("text_inputtexterror_des");
				UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
				return;
			}
		}

		/// <summary>
		/// Checks "ret" against four status codes in order, each with its own message. Any other
		/// ret falls through to the data.flag check. A missing data table, or a flag that is
		/// neither Succeed nor ApplyFlagPlayerNotFound, shows nothing.
		/// </summary>
		private void AddFriendResponse(NetonTalk talk)
		{
			NetonMsg msg = talk.GetResponseMsg();
			Hashtable respData = msg.GetPayloadHashtable();
			if (Telnenex.SailCraft.Utils.Utils.LoadInt(respData, "ret") == (int)FriendStatusType.FriendNoExist)
			{
			    string message = MyLocalization.GetString("text_nogameplayer_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
			}
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(respData, "ret") == (int)FriendStatusType.RequestExist)
		    {
		        string message = MyLocalization.GetString("text_youhavesendalready_des");
		        UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
            }
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(respData, "ret") == (int)FriendStatusType.FriendOthersLimit)
		    {
                string message = MyLocalization.GetString("text_addfriends_ohterfriends_limit");
		        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(message, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f);
            }
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(respData, "ret") == (int)FriendStatusType.SelfFriendsLimit)
		    {
                string message = MyLocalization.GetString("text_friendnum_des");
		        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(message, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f);
            }
			else
			{
				Hashtable data = respData[ "data" ] as Hashtable;
				if( data != null )
				{
					if( data.Contains("flag") )
					{
						if( Telnenex.SailCraft.Utils.Utils.LoadInt( data, "flag" ) == (int)FriendStatusType.Succeed  )
						{
                            string message = MyLocalization.GetString("text_requestbesent");
                            string title = MyLocalization.GetString("text_reminder");
                            UIMessageBox.Instance.Show(title, message, UIMessageBox.Btn_Sure);

                            Hashtable request = talk.GetRequestMsg().GetPayloadHashtable();
                            int friendUin = Telnenex.SailCraft.Utils.Utils.LoadInt(request, "bob");
                            SDKBridge.Instance.OnEventFriendApply(friendUin);
                        }
                        else if( Telnenex.SailCraft.Utils.Utils.LoadInt( data, "flag" ) == ApplyFlagPlayerNotFound )
                        {
                            string message = MyLocalization.GetString("text_nogameplayer_des");
						    UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
                        }
					}
					else
					{
                        string message = MyLocalization.GetString("text_nogameplayer_des");
						UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure);
					}
				}
			}
		}

        /// <summary>
        /// A null friend is ignored. Otherwise this dialog closes before the visit view opens for
        /// that uin.
        /// </summary>
        public void EnterMyFriendHownHud(Friend curSelectedFriend)
        {
			if(curSelectedFriend != null)
			{
				this.Close();
				UIVisit.OpenUIVisit( curSelectedFriend.uin );
			}
        }

	    /// <summary>
	    /// Sends the cancel only when a target is set, with auto_refuse false. The wait box closes
	    /// only after a successful reply.
	    /// </summary>
	    public void OnButtonCancelFriendBattleClick()
		{
			if( mCurrentSelectedFriend != null )
			{
				Hashtable hashTable = NetonUtils.CreatePayloadWithCommonParams();
				hashTable.Add("src", ShareData.Instance.LocalPlayer.Uin);
				hashTable.Add("rival", mCurrentSelectedFriend.uin);
				hashTable.Add("auto_refuse", false);

				NetonMsgCancelFriendBattle netonMsg = new NetonMsgCancelFriendBattle(hashTable);
				NetonUtils.SendNetonMsg(netonMsg, OnCancelFriendBattleResponse);
			}
		}

		private void OnCancelFriendBattleResponse(NetonTalk talk)
		{
			int responseStatus = UIUtils.CheckResponseSucc(talk);
			if (responseStatus == (int)NetonServerStatusCode.SUCCESS)
			{
				// {"msg_type":"duel","seq":173,"data":{},"ret":0,"setseq":564821335,"type":"cancel_battle","sign":1316}
				DismissWaitFriendBattleMessageBox();
			}
		}

		/// <summary>
		/// The target is stored even when null. A non-null target gets the wait box shown at once,
		/// before the request is even sent.
		/// </summary>
		public void RequestToBattleWith(Friend selectFriend)
		{
			mCurrentSelectedFriend = selectFriend;
			if( mCurrentSelectedFriend != null )
			{
				ShowWaitFriendToBattleMessageBox();
				SendFriendBattleRequestToServer();
			}
		}

		// {"cmd":"duel","seq":99,"payload":{"src":11024,"type":"recv_battle","pos":{"x":-34.64,"y":8,"z":27.76},"rival":11087}}
        private void SendFriendBattleRequestToServer()
		{
			Hashtable hashTable = NetonUtils.CreatePayloadWithCommonParams();
			hashTable.Add("src", ShareData.Instance.LocalPlayer.Uin);
			hashTable.Add("rival", mCurrentSelectedFriend.uin);

			NetonMsgInvateFriendBattle netonMsg = new NetonMsgInvateFriendBattle(hashTable);
			NetonUtils.SendNetonMsg(netonMsg, OnRequestFriendBattleResponse);
		}

		/// <summary>
		/// Success shows the wait box again, which replays its open tween. The in-battle and
		/// offline statuses show a red hint, and neither branch changes the wait box.
		/// </summary>
		private void OnRequestFriendBattleResponse(NetonTalk talk)
		{
			int responseStatus = UIUtils.CheckResponseSucc(talk);
			if (responseStatus == (int)NetonServerStatusCode.SUCCESS)
			{
				ShowWaitFriendToBattleMessageBox();
			}
			else if (responseStatus == (int)NetonServerStatusCode.RIVAL_IN_BATTLE)
			{
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_friendisbattle_des"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f);
			}
			else if (responseStatus == (int)NetonServerStatusCode.OPPONENT_IS_OFFLINE)
			{
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_friendoutlinedonotbattle_des"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f);
			}
		}

		public bool IsOpen
		{
			get { return mIsOpen; }
		}

		#region Tween Process

		/// <summary>
		/// Resets the scale to 1, then grows to 1.05 and shrinks back over 0.12 s each; touch stays
		/// blocked until the final callback of the sequence.
		/// </summary>
		private void TweenOnOpen(Transform tweenTarget)
		{
            mIsOpen = true;
		    UIMgr.Instance.DisableTouch();
            tweenTarget.localScale = Vector3.one;
			var seq = DG.Tweening.DOTween.Sequence();
			seq.Append(tweenTarget.DOScale(1.05f, 0.12f).SetEase(DG.Tweening.Ease.OutSine));
			seq.Append(tweenTarget.DOScale(1.0f, 0.12f).SetEase(DG.Tweening.Ease.OutCubic));
            seq.AppendCallback(() => { UIMgr.Instance.EnableTouch(); });
		    
		}

        
        /// <summary>
        /// Same 0.24 s pulse as TweenOnOpen with In eases. At the end, Closetype 1 hides the
        /// canceled box and Closetype 2 hides the wait box, each also dismissing the blur if that
        /// box owns it; any other value only re-enables touch.
        /// </summary>
        private void TweenOnClose(Transform tweenTarget, int Closetype)
		{
            mIsOpen = false;
            UIMgr.Instance.DisableTouch();
            tweenTarget.localScale = Vector3.one;
			var seq = DG.Tweening.DOTween.Sequence();
			seq.Append(tweenTarget.DOScale(1.05f, 0.12f).SetEase(DG.Tweening.Ease.InSine));
			seq.Append(tweenTarget.DOScale(1.0f, 0.12f).SetEase(DG.Tweening.Ease.InCubic));
            seq.AppendCallback(() => {
                mIsOpen = false;
                if (!mIsOpen)
                {
                    UIMgr.Instance.EnableTouch();
                    
                    if (Closetype == 1)
                    {
                        this.messageBoxBattleRequestCanceled.gameObject.SetActive(false);
                        if (UIMgr.Instance.IsBlurBackground(this.messageBoxBattleRequestCanceled.gameObject))
                        {
                            UIMgr.Instance.DismissBlur();
                        }
                    }
                    else if (Closetype == 2)
                    {
                        this.messageBoxWaitFriendToBattle.gameObject.SetActive(false);
                        if (UIMgr.Instance.IsBlurBackground(this.messageBoxWaitFriendToBattle.gameObject))
                        {
                            UIMgr.Instance.DismissBlur();
                        }
                    }
                }
            });

		    
		}


		#endregion Tween Process

		/// <summary>
		/// The box is activated before the tween starts, so the pulse is visible.
		/// </summary>
		private void ShowWaitFriendToBattleMessageBox()
		{
			messageBoxWaitFriendToBattle.gameObject.SetActive(true);
            labelWaitFriendToBattleContent.text = MyLocalization.GetString("text_challengefriends_target");
			TweenOnOpen( messageBoxWaitFriendToBattle );
		}

		/// <summary>
		/// Hides the wait box at once without a tween and drops its blur, then shows the canceled
		/// box. autoRefuse chooses between the please-wait text and the rejected text, both
		/// formatted with the invitee's name.
		/// </summary>
		public void HandleFriendBattleCanceledBy(string inviteePlayerName, bool autoRefuse)
		{
			messageBoxWaitFriendToBattle.gameObject.SetActive(false);
			if (UIMgr.Instance.IsBlurBackground(this.messageBoxWaitFriendToBattle.gameObject))
			{
				UIMgr.Instance.DismissBlur();
			}

			messageBoxBattleRequestCanceled.gameObject.SetActive(true);
			if (autoRefuse)
			{
                labelBattleRequestCanceledTitle.text = MyLocalization.GetString("text_reminder");
                labelBattleRequestCanceledContent.text = string.Format(MyLocalization.GetString("text_fighting_pleasewait_des"), inviteePlayerName);
			}
			else
			{
                labelBattleRequestCanceledTitle.text = MyLocalization.GetString("text_gathers_des");
                labelBattleRequestCanceledContent.text = string.Format(MyLocalization.GetString("text_challengefriends_targetreject"), inviteePlayerName);
			}
            AppLogger.Info(MyLocalization.GetString("text_challengefriends_targetreject"));
			TweenOnOpen( messageBoxBattleRequestCanceled );
		}

		/// <summary>
		/// Closetype 1 makes TweenOnClose hide the canceled box when the pulse ends.
		/// </summary>
		public void OnButtonRejectedBattleClick()
		{
            TweenOnClose(messageBoxBattleRequestCanceled, 1);
		}

		/// <summary>
		/// Closetype 2 makes TweenOnClose hide the wait box when the pulse ends.
		/// </summary>
		private void DismissWaitFriendBattleMessageBox()
		{
			TweenOnClose( messageBoxWaitFriendToBattle, 2);
		}

		/// <summary>
		/// True only when GuildUtils.IsNotNormalMemberInMyGuild returns true and the friend's
		/// guild_id is null or empty; this decides whether the Invite button appears.
		/// </summary>
		private bool IsEnoughInviteFriendToJoinGuild(Friend friend)
		{
			bool notMyNormalMemberInGuild = GuildUtils.IsNotNormalMemberInMyGuild();
			bool notSigners = string.IsNullOrEmpty(friend.guild_id);

			if (notMyNormalMemberInGuild && notSigners)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Clicking the row that is already selected only clears the selection. Any other row opens
		/// the pop menu 100 units to its left in row space, with Visit, Challenge and Delete, plus
		/// Invite when IsEnoughInviteFriendToJoinGuild allows it.
		/// </summary>
		public void OnMyFriendItemClick(GameObject go, int finalIndex)
		{
			if (null == go || finalIndex < 0 || finalIndex > ShareData.Instance.LocalPlayer.FriendUinHashSet.Count)
				return;

			Friend friend = ShareData.Instance.LocalPlayer.MyFriend.Friends[finalIndex];
			if (null != friend)
			{
				if (ReferenceEquals(mCurrentSelectedGameObject, go))
				{
					mCurrentSelectedGameObject = null;
					return;
				}
				else
				{
					bool enoughInviteFriendToJoinGuild = IsEnoughInviteFriendToJoinGuild(friend);

					mCurrentSelectedGameObject = go;
					// Set on every open so the menu's delete button routes back to
					// OnDeleteButtonClick on this dialog.
					UIPopMenu_Personal.Instance.onDeleteButtonClick = OnDeleteButtonClick;
					if (enoughInviteFriendToJoinGuild)
					{
						UIPopMenu_Personal.PopMenuHaveTitle(friend.uin, friend.name, (PopMenuPersonalButton.Visit | PopMenuPersonalButton.Challenge | PopMenuPersonalButton.Invite | PopMenuPersonalButton.Delete), go.transform.TransformPoint(-100, 0, 0));
					}
					else
					{
						UIPopMenu_Personal.PopMenuHaveTitle(friend.uin, friend.name, (PopMenuPersonalButton.Visit | PopMenuPersonalButton.Challenge | PopMenuPersonalButton.Delete), go.transform.TransformPoint(-100, 0, 0));
					}
				}
			}
		}

		/// <summary>
		/// Same select-or-clear rule as the friends list; application rows get Accept, Reject and
		/// Visit.
		/// </summary>
		public void OnApplyFriendItemClick(GameObject go, int finalIndex)
		{
			if (null == go || finalIndex < 0 || finalIndex > mFriendApplyDataCtl.FriendApplyList.Count)
				return;

			FriendApplyData friendApply = mFriendApplyDataCtl.FriendApplyList[finalIndex];
			if (null != friendApply)
			{
				if (ReferenceEquals(mCurrentSelectedGameObject, go))
				{
					mCurrentSelectedGameObject = null;
					return;
				}
				else
				{
					mCurrentSelectedGameObject = go;
					UIPopMenu_Personal.PopMenuHaveTitle(friendApply.uin, friendApply.name, (PopMenuPersonalButton.AcceptApply | PopMenuPersonalButton.RejectApply | PopMenuPersonalButton.Visit), go.transform.TransformPoint(-100, 0, 0));
				}
			}
		}

		public void OnButtonCancelClick()
		{
			Close();
		}

		/// <summary>
		/// UIToggle.current limits this to the friends toggle's own event. Deselecting only hides
		/// the container. Selecting runs ResetUI, which hides it again until RefreshMyFriendsList
		/// reshows it for a non-empty list.
		/// </summary>
		public void OnMyFriendsToggledValueChange()
		{
			if (UIToggle.current != null && UIToggle.current == buttonMyFriend)
			{
				myFriendTransform.gameObject.SetActive(UIToggle.current.value);
				if (UIToggle.current.value)
				{
                    this.ResetUI();
                    LocalPlayer.MyFriend.RequestFriendsList(RefreshMyFriendsList);
				}
			}
		}

		/// <summary>
		/// Apply-tab counterpart of the friends handler. It also clears the friend.apply dot and
		/// redraws the notice before requesting the list.
		/// </summary>
		public void OApplyFriendsToggledValueChange()
		{
			if (UIToggle.current != null && UIToggle.current == buttonApplyFriend)
			{
				applyFriendTransform.gameObject.SetActive(UIToggle.current.value);
				if (UIToggle.current.value)
				{
                    DisableMessageDot("friend.apply");
                    RefreshFrindsApplyMessageDot();
                    this.ResetUI();
					mFriendApplyDataCtl.RequestFriendsApplyList(RefreshApplyFriendsList);
				}
			}
		}

        /// <summary>
        /// Keeps the selection for clicks on a child of a scroll-view row (its grandparent is a
        /// scroll view) or anywhere inside the pop menu. Any other click, including a null or
        /// parentless object, clears it so the next row click opens the menu again.
        /// </summary>
        void OnCustomClick(GameObject go)
        {
            if (null == go)
            {
                mCurrentSelectedGameObject = null;
                return;
            }
            Transform parentT = go.transform.parent;
            if (null == parentT)
            {
                mCurrentSelectedGameObject = null;
                return;
            }
            Transform grandT = parentT.parent;

            if (null != grandT)
            {
                if ((grandT == applyFriendScrollviewImpl.transform) || grandT == myFriendScrollViewImpl.transform)
                    return;
            }

            if (NGUITools.IsChild(UIPopMenu_Personal.Instance.transform, go.transform))
            {
                return;
            }

            mCurrentSelectedGameObject = null;
        }

        /// <summary>
        /// Any drag start anywhere closes the personal pop menu.
        /// </summary>
        void OnCustomDrag(GameObject go)
        {
            UIPopMenu_Personal.Close();
        }
    }
}
