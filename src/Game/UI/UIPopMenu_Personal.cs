/*
 * A pop-up action menu, either for one player or for the guild screen. The static PopMenuHaveTitle
 * and PopMenuNoTitle calls fill the shared instance and pick the visible buttons from a bit mask.
 * They then lay out the buttons, size the background, place the arrow and play an open tween. Each
 * button handler does nothing unless the menu is open. Several handlers confirm through
 * UIMessageBox, send a guild or friend request through NetonUtils and handle the reply in a
 * matching callback. The target player's uin and name are kept in fields set on open. Closing
 * clears the open flag at once but deactivates the object only when the close tween ends.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Social;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

using DG.Tweening;
namespace Telnenex.SailCraft.Game.UI {

    public class UIPopMenu_Personal : MonoBehaviour {

        static UIPopMenu_Personal mInstance;
        public UILabel labelUserName;
        public UIWidget widgetPopMenu;
        public UISprite spriteBackground;
        public UISprite spriteArrow;
        public UIGrid gridButton;
        public UIButton buttonInfo;    // 查看信息
        public UIButton buttonVisit;    // 拜访
        public UIButton buttonDeleteFriend;  // 删除好友
        public UIButton buttonAddFriend;  // 增加好友
        public UIButton buttonInviteGuild;  // 邀请加入帮会
        public UIButton buttonDemote;      // 降级
        public UIButton buttonPromote;     // 升级
        public UIButton buttonKick;          // 剔除军团成员
        public UIButton buttonMember;     // 军团成员
        public UIButton buttonSet;       // 设置
        public UIButton buttonSearch;   // 搜索
        public UIButton buttonExit;       // 退出


        /// <summary>
        /// Target player's uin, or 0 for no player. PopMenuNoTitle and ClearUin set it to 0, and
        /// AddFriendIsSucceed does nothing while it is 0.
        /// </summary>
        int mUin;
        string mPlayerName;
        /// <summary>
        /// True from the end of a PopMenu call until Close. Every button handler checks it, so
        /// clicks that land during the close tween are ignored.
        /// </summary>
        bool mIsOpen;
        RelativePivot relativePivot;
        /// <summary>
        /// Frame in which the menu was last opened. BeforTouch ignores touches until a later frame.
        /// </summary>
        int mFrame;
        UIPanel mPanel;

        /// <summary>
        /// Bit mask of PopMenuPersonalButton values. The default 15 sets the four lowest bits, and
        /// every PopMenu call replaces it.
        /// </summary>
        [SerializeField]
        int mButtonState = 15;

        public VoidDelegate onDeleteButtonClick;

        /// <summary>
        /// Runs only after a successful kick reply, then is cleared, so each assignment fires at
        /// most once.
        /// </summary>
        public Action onKickButtonCallBack;
        /// <summary>
        /// Lazily loads the prefab and adds it under the first UIRoot. It stays inactive until a
        /// PopMenu call activates it.
        /// </summary>
        public static UIPopMenu_Personal Instance {
            get {
                if(mInstance == null) {
                    GameObject go = (GameObject)Resources.Load("UIPrefabs/menu/UIPopMenu_Personal");
                    var add = NGUITools.AddChild(UIRoot.list[0].gameObject, go);
                    mInstance = add.GetComponent<UIPopMenu_Personal>();
                    add.SetActive(false);
                }
                return mInstance;
            }
        }

        public bool IsOpen {
            get {
                return mIsOpen;
            }
        }

        public int Uin {
            get {
                return mUin;
            }
        }

        public string PlayerName {
            get {
                return mPlayerName;
            }
        }

        void Awake() {
            mPanel = GetComponent<UIPanel>();
        }

        void OnEnable() {
            UIMgr.Instance.SetLayerDepth(gameObject);
            // Subscribed only while the menu is enabled. OnDisable removes it, so a hidden menu
            // does not react to touches.
            UICamera.onCustomInput += BeforTouch;
        }

        void OnDisable() {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            UICamera.onCustomInput -= BeforTouch;
        }

        void BeforTouch() {
            // Any touch on finger 0 ending in a later frame than the opening one closes the menu.
            // The frame check keeps the opening tap from closing it straight away.
            if(Input.touchCount > 0 && mFrame < Time.frameCount) {
                if(Input.GetTouch(0).phase == TouchPhase.Ended) {
                    Close();
                }
            }
        }

        [ContextMenu("Refresh")]
        void Refresh(RelativePivot relativePivot) {
            RefreshButton();
            AdjustSize(relativePivot);
            spriteBackground.RestrictInScreen(10, -10, -10, 10);
        }

        void RefreshButton() {
            // After the shift, bit starts at 2048 and halves down to 1, giving 12 checks. Each set
            // bit shows the button whose enum value equals it, and each clear bit hides it. With
            // mask 15, only buttons whose values are 8, 4, 2 or 1 stay visible. Bits matching no
            // case are skipped.
            int bit = 1 << 12;
            bit >>= 1;
            while(bit != 0) {
                bool isActive = (bit & mButtonState) != 0;
                switch((PopMenuPersonalButton)bit) {
                    case PopMenuPersonalButton.Info:
                        buttonInfo.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.DeleteFriend:
                        buttonDeleteFriend.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Visit:
                        buttonVisit.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.AddFriend:
                        buttonAddFriend.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.InviteGuild:
                        buttonInviteGuild.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Promote:
                        buttonPromote.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Demote:
                        buttonDemote.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Kick:
                        buttonKick.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Member:
                        buttonMember.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Set:
                        buttonSet.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Search:
                        buttonSearch.gameObject.SetActive(isActive);
                        break;
                    case PopMenuPersonalButton.Exit:
                        buttonExit.gameObject.SetActive(isActive);
                        break;
                    default:
                        break;
                }
                bit >>= 1;
            }
            // Repositions after the visibility changes, so the grid packs only the active buttons.
            gridButton.Reposition();
        }

        /// <summary>
        /// Checks buttons in a fixed order from Exit back to Info and returns the first one that is
        /// active. AdjustSize treats that button as the bottom edge. Returns null when none are
        /// active.
        /// </summary>
        UIButton GetBottomActivedButton() {
            if(buttonExit.gameObject.activeSelf)
                return buttonExit;
            else if(buttonSearch.gameObject.activeSelf)
                return buttonSearch;
            else if(buttonSet.gameObject.activeSelf)
                return buttonSet;
            else if(buttonMember.gameObject.activeSelf)
                return buttonMember;
            else if(buttonKick.gameObject.activeSelf)
                return buttonKick;
            else if(buttonDemote.gameObject.activeSelf)
                return buttonDemote;
            else if(buttonPromote.gameObject.activeSelf)
                return buttonPromote;
            else if(buttonInviteGuild.gameObject.activeSelf)
                return buttonInviteGuild;
            else if(buttonAddFriend.gameObject.activeSelf)
                return buttonAddFriend;
            else if(buttonDeleteFriend.gameObject.activeSelf)
                return buttonDeleteFriend;
            else if(buttonVisit.gameObject.activeSelf)
                return buttonVisit;
            else if(buttonInfo.gameObject.activeSelf)
                return buttonInfo;
            else
                return null;

        }

        void AdjustSize(RelativePivot pivot) {
            relativePivot = pivot;

            // worldCorners[1] is the label's top-left corner. Both edges are converted into the
            // menu widget's local space, so their Y values can be subtracted.
            float topY = widgetPopMenu.transform.InverseTransformPoint(labelUserName.worldCorners[1]).y;
            UIButton bottomButton = GetBottomActivedButton();
            UIWidget bottomWidget = null;
            // With no active button, the label's own bottom edge is used, and the menu is just the
            // label plus padding.
            if(bottomButton == null) {
                bottomWidget = labelUserName;
            } else {
                bottomWidget = bottomButton.GetComponent<UIWidget>();
            }
            float bottomY = widgetPopMenu.transform.InverseTransformPoint(bottomWidget.worldCorners[0]).y;

            // Example: topY 10 and bottomY -260.3 give 270.3 + 40 = 310.3, which rounds up to a
            // height of 311.
            widgetPopMenu.height = Mathf.CeilToInt(Mathf.Abs(topY - bottomY) + 40);
            spriteBackground.height = widgetPopMenu.height;

            Vector3 pos = spriteBackground.transform.localPosition;
            // Centers the background at half the height, for example 155.5 for a height of 311.
            pos.y = widgetPopMenu.height * 0.5f;
            spriteBackground.transform.localPosition = pos;

            // For Left and Right, -height / 2 uses integer division, so a height of 311 puts the
            // arrow at y = -155. Right flips the arrow around Y, and Top uses a fixed spot rotated
            // -90 degrees. Any other pivot leaves the arrow where it was.
            switch(relativePivot) {
                case RelativePivot.Left:
                    spriteArrow.transform.localPosition = new Vector3(-9, -widgetPopMenu.height / 2, 0);
                    spriteArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
                case RelativePivot.Top:
                    spriteArrow.transform.localPosition = new Vector3(164, 9, 0);
                    spriteArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                    break;
                case RelativePivot.Right:
                    spriteArrow.transform.localPosition = new Vector3(337, -widgetPopMenu.height / 2, 0);
                    spriteArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    break;
                default:
                    break;
            }

        }

        public void OnButtonDemoteClick() {
            if(!mIsOpen) {
                return;
            }
            // The demote target is the current position index plus one, for example 2 becomes 3.
            // That position's name goes into the confirm text. The request is sent only from the
            // confirm callback.
            int nextPosition = GuildUtils.GetGuildMembersPosition(ShareData.Instance.LocalPlayer.MyGuild, mUin) + 1;
            string strPosition = GuildUtils.GetGuildMemberStrPosition(nextPosition);
            string format = MyLocalization.GetString("text_message_rellay_demote");
            string des = string.Format(format, PlayerName, strPosition);
            UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, des, UIMessageBox.Btn_Sure, DeomoteOK);
        }

        void DeomoteOK() {
            // The payload carries the common parameters, an op code, a subcmd and the target uin
            // as opuin.
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", 18);
            payload.Add("subcmd", "demotion");
            payload.Add("opuin", Uin);
            NetonMsgGuild msg = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(msg, DemoteResponse);
        }

        void DemoteResponse(NetonTalk talk) {
            // A nonzero error stops here. On success nothing further is done.
            int error = UIUtils.CheckResponseSucc(talk);
            if(error != 0)
                return;
        }

        public void OnButtonPromoteClick() {
            if(!mIsOpen) {
                return;
            }
            // Mirror of demote: the target index is the current one minus one, for example 3
            // becomes 2.
            int nextPosition = GuildUtils.GetGuildMembersPosition(ShareData.Instance.LocalPlayer.MyGuild, mUin) - 1;
            string strPosition = GuildUtils.GetGuildMemberStrPosition(nextPosition);
            string format = MyLocalization.GetString("text_message_rellay_promote");
            string des = string.Format(format, PlayerName, strPosition);
            UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, des, UIMessageBox.Btn_Sure, PromoteOK);
        }

        void PromoteOK() {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", 17);
            payload.Add("subcmd", "promotion");
            payload.Add("opuin", Uin);
            NetonMsgGuild msg = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(msg, PromoteResponse);
        }

        void PromoteResponse(NetonTalk talk) {

        }

        public void OnButtonKickClick() {
            if(!mIsOpen) {
                return;
            }
            // Asks for confirmation first. KickOK sends the removal only if the player confirms.
            string des = string.Format(MyLocalization.GetString("text_message_rellay_kick"), PlayerName);
            UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, des, UIMessageBox.Btn_Sure, KickOK);
        }

        void KickOK() {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", 16);
            payload.Add("subcmd", "remove");
            payload.Add("opuin", Uin);
            NetonMsgGuild msg = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(msg, KickResponse);
        }

        void KickResponse(NetonTalk talk) {
            int error = UIUtils.CheckResponseSucc(talk);
            if(error != 0)
                return;
            // The kick callback runs only when the reply checks out as successful.
            if(onKickButtonCallBack != null) {
                onKickButtonCallBack();
                onKickButtonCallBack = null;
            }
        }

        void SendIniteToSever() {
            // The reply is handled by CallbackInviteResponse, which shows a request-sent message
            // box.
            GuildUtils.RequestPlayerJoinMyGuild(Uin, CallbackInviteResponse);
        }

        void CallbackInviteResponse() {
            string context = MyLocalization.GetString("text_requestbesent");
            string title = MyLocalization.GetString("text_reminder");
            UIMessageBox.Instance.Show(title, context, UIMessageBox.Btn_Sure);
        }

        // 邀请入会
        public void OnButtonInviteGuildClick() {
            if(!mIsOpen) {
                return;
            }
            // Sends and closes without waiting, so the reply message appears after the menu is
            // gone.
            SendIniteToSever();
            Close();
        }

        public void OnButtonInfoClick() {
            if(!mIsOpen) {
                return;
            }
            // Opens the player's file, then closes the menu.
            UIPersonalFile.ViewPlayer(Uin);
            Close();
        }
        public void OnButtonVisitClick() {
            if(!mIsOpen) {
                return;
            }
            UIVisit.OpenUIVisit(Uin);
            Close();
        }

        public void OnButtonDeleteFriendClick() {
            if(!mIsOpen) {
                return;
            }
            // Does not close the menu. Whoever set onDeleteButtonClick decides what happens next.
            if(onDeleteButtonClick != null) {
                onDeleteButtonClick();
            }
        }

        public void OnButtonMemberClick() {
            if(!mIsOpen) {
                return;
            }
            // This and the Set, Search and Exit handlers forward to UIGuild and leave the menu
            // open.
            UIGuild.Instance.OnLookGuildMemberButtonClick();
        }

        public void OnButtonSetClick() {
            if(!mIsOpen) {
                return;
            }
            UIGuild.Instance.OnSetGuildInfoButtonClick();
        }

        public void OnButtonSearchClick() {
            if(!mIsOpen) {
                return;
            }
            UIGuild.Instance.OnSearchGuildButtonClick();
        }

        public void OnButtonExitClick() {
            if(!mIsOpen) {
                return;
            }
            UIGuild.Instance.OnExitGuildButtonClick();
        }

        public void OnButtonAddFriendClick() {
            if(!mIsOpen) {
                return;
            }
            // Makes sure the friend list has been fetched before the duplicate check.
            // AddFriendIsSucceed then runs either as the fetch callback or directly.
            if(!ShareData.Instance.LocalPlayer.MyFriend.AlreadyRequestFriendsList) {
                ShareData.Instance.LocalPlayer.MyFriend.RequestFriendsList(AddFriendIsSucceed);
            } else {
                AddFriendIsSucceed();
            }
        }
        void AddFriendIsSucceed() {
            // Checks run in order: friend limit, adding yourself, already a friend. Each failure
            // shows an alert and stops. Only when all pass is an invite sent, with the target uin
            // as "bob".
            if(mUin != 0 && ShareData.Instance.LocalPlayer != null) {
                if(ShareData.Instance.LocalPlayer.MyFriend.Friends != null) {
                    // The limit check counts FriendUinHashSet. With a limit of 50, a set of 50
                    // entries blocks the request.
                    if(ShareData.Instance.LocalPlayer.FriendUinHashSet.Count >= SailCraftGlobalConfig.Instance.friendsCountLimit) {
                        string str = MyLocalization.GetString("text_friendnum_des");
                        UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, str, UIMessageBox.Btn_Sure);
                        return;
                    }
                    if(ShareData.Instance.LocalPlayer.Uin == mUin) {
                        string b = MyLocalization.GetString("text_cannotaddyourselfbefriend_des");
                        UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, b, UIMessageBox.Btn_Sure);
                        return;
                    }
                    foreach(Friend current in ShareData.Instance.LocalPlayer.MyFriend.Friends) {
                        if(current.uin == mUin) {
                            string b = MyLocalization.GetString("text_youarefriend_des");
                            UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, b, UIMessageBox.Btn_Sure);
                            return;
                        }
                    }
                    Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                    payload.Add("type", "invite");
                    payload.Add("bob", mUin);
                    NetonMsgFriend msg = new NetonMsgFriend(payload);
                    NetonUtils.SendNetonMsg(msg, AddFriendResponse);
                } else {
                    // A null Friends list only logs, and nothing is sent.
                    AppLogger.Info("LocalPlayer.MyFriend.Friends为null", new object[0]);
                }
            }
        }

        void AddFriendResponse(NetonTalk talk) {
            NetonMsg msg = talk.GetResponseMsg();
            Hashtable payload = msg.GetPayloadHashtable();
            // Each known negative ret gets its own text. -505 uses a modal box, while -507, -506
            // and -503 show a red fading hint at Vector3.zero.
            if(Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -505) {
                string str = MyLocalization.GetString("text_youhavesendalready_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, str, UIMessageBox.Btn_Sure);
                return;
            }
            if(Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -507) {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_friendapply_otherfriends_limit"), mPlayerName), Vector3.zero, ColorUtils.red);
                return;
            }
            if(Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -506) {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_friendnum_des"), Vector3.zero, ColorUtils.red);
                return;
            }
            if(Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -503) {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_youarefriend_des"), Vector3.zero, ColorUtils.red);
                return;
            }
            // Otherwise the request-sent box appears only when data exists and its flag is 0. A
            // missing data table, a missing flag or any other flag shows nothing.
            Hashtable hashtable2 = payload["data"] as Hashtable;
            if(hashtable2 != null && hashtable2.Contains("flag") && Telnenex.SailCraft.Utils.Utils.LoadInt(hashtable2, "flag") == 0) {
                string str = MyLocalization.GetString("text_requestbesent");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, str, UIMessageBox.Btn_Sure);
            }
        }

        void KillCurrentTween() {
            // Kill(true) completes a running tween before removing it, so scale and alpha jump to
            // their end values before the next tween starts from its own values.
            if(sequence != null && !sequence.IsComplete()) {
                sequence.Kill(true);
            }
            if(tweenAlpha != null && !tweenAlpha.IsComplete()) {
                tweenAlpha.Kill(true);
            }
        }

        DG.Tweening.Sequence sequence;
        DG.Tweening.Tweener tweenAlpha;


        void TweenOnOpen() {
            KillCurrentTween();

            // Opens from 0.8 scale, overshoots to 1.05 in 0.1s, then settles at 1 in 0.1s. The
            // 0.2s alpha fade from 0 to 1 matches that total length.
            transform.localScale = Vector3.one * 0.8f;

            sequence = DOTween.Sequence();
            sequence.Append(transform.DOScale(1.05f, 0.1f).SetEase(Ease.OutSine));
            sequence.Append(transform.DOScale(1f, 0.1f).SetEase(Ease.OutCubic));
            tweenAlpha = DOTween.To((value) => {
                mPanel.alpha = value;
            }, 0, 1, 0.2f).SetEase(Ease.OutCubic);
        }

        void TweenOnClose() {
            KillCurrentTween();
            sequence = DOTween.Sequence();
            // The close scale bounce also ends at 1, while alpha fades from 1 to 0 over the same
            // 0.2s. The appended callback fires after both 0.1s steps, when the panel is fully
            // faded.
            sequence.Append(transform.DOScale(1.05f, 0.1f).SetEase(Ease.InCubic));
            sequence.Append(transform.DOScale(1f, 0.1f).SetEase(Ease.InSine));
            sequence.AppendCallback(OnTweenCloseCompleted);

            tweenAlpha = DOTween.To((value) => {
                mPanel.alpha = value;
            }, 1, 0, 0.2f).SetEase(Ease.InCubic);
        }


        void OnTweenCloseCompleted() {
            transform.localScale = Vector3.one;
            // Uses mIsOpen rather than false, so a menu opened again before this runs stays
            // active.
            gameObject.SetActive(mIsOpen);
        }

        public static void ClearUin() {
            // Goes through Instance, so this creates the menu if it does not exist yet.
            if(Instance != null)
                Instance.mUin = 0;
        }

        public static void Close() {
            if(mInstance != null) {
                // Repeated Close calls do nothing. The flag is cleared before the tween, so button
                // handlers stop responding immediately.
                if(!mInstance.IsOpen)
                    return;
                mInstance.mIsOpen = false;
                mInstance.TweenOnClose();
            }

        }

        public static void PopMenuNoTitle(PopMenuPersonalButton showButton, Vector3 worldPosition, Vector3 offset, RelativePivot pivot = RelativePivot.Left) {
            UIPopMenu_Personal mInstance = UIPopMenu_Personal.Instance;

            // No target player: add-friend does nothing and the name label is hidden.
            mInstance.mUin = 0;
            mInstance.labelUserName.gameObject.SetActive(false);
            mInstance.mButtonState = (int)showButton;
            // Activated before Refresh, so OnEnable sets the layer depth and hooks touch input
            // before layout runs.
            mInstance.gameObject.SetActive(true);

            // Converts the world point into the first UIRoot's local space, adds the offset and
            // places the menu widget there.
            Vector3 offsetV3 = UIRoot.list[0].transform.InverseTransformPoint(worldPosition) + offset;
            mInstance.widgetPopMenu.transform.localPosition = offsetV3;
            // With no title, the grid sits at y -65 instead of -113, so the buttons start higher.
            mInstance.gridButton.transform.localPosition = new Vector3(166.8f, -65, 0);
            mInstance.Refresh(pivot);

            // Records the opening frame so BeforTouch ignores this frame's touch. The open flag is
            // set only after layout is done.
            mInstance.mFrame = Time.frameCount;
            mInstance.mIsOpen = true;
            mInstance.TweenOnOpen();
        }

        public static void PopMenuHaveTitle(int uin, string playerName, PopMenuPersonalButton showButton, Vector3 worldPosition, Vector3 offsetInScreen = default(Vector3), RelativePivot pivot = RelativePivot.Left) {
            UIPopMenu_Personal mInstance = UIPopMenu_Personal.Instance;
            // The uin becomes opuin or bob in requests, and the name fills the confirm and hint
            // texts.
            mInstance.mUin = uin;
            mInstance.mPlayerName = playerName;
            mInstance.labelUserName.gameObject.SetActive(true);
            mInstance.labelUserName.text = playerName;
            mInstance.mButtonState = (int)showButton;
            mInstance.gameObject.SetActive(true);
            Vector3 offsetV3 = UIRoot.list[0].transform.InverseTransformPoint(worldPosition) + offsetInScreen;
            mInstance.widgetPopMenu.transform.localPosition = offsetV3;
            mInstance.gridButton.transform.localPosition = new Vector3(166.8f, -113, 0);
            mInstance.Refresh(pivot);

            mInstance.mFrame = Time.frameCount;
            mInstance.mIsOpen = true;
            mInstance.TweenOnOpen();
        }

    }
}
