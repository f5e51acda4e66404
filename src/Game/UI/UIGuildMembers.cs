/*
 * Guild member dialog that lists the local player's guild members in a recycling scroll view and
 * pops up a per-member action menu. Awake wires the item init and click delegates. OnDialogOpen
 * subscribes to click and member-type events, rebuilds the list and checks that the player is
 * still a member; OnDialogClose removes those subscriptions. Clicking a member records its index.
 * After a kick, the guild is requested again, the view is rebuilt and the list is tweened back to
 * that index. All data is read live through ShareData's local player and its MyGuild.
 */
using System;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 公会成员界面
    /// </summary>
    public class UIGuildMembers : UIDialog
    {
        /// <summary>
        /// 显示公会成员个数的Label
        /// </summary>
        public UILabel labelMemberNum;

        /// <summary>
        /// 公会成员的ScrollView
        /// </summary>
        public UISuperScrollView scrollviewMyGuild;

        /// <summary>
        /// 公会成员初始化赋值
        /// </summary>
        public UISuperScrollViewImpl  superScrollviewImplMyGuild;

        /// <summary>
        /// 循环容器
        /// </summary>
        public UISuperWrapContent superWrapContent;

        /// <summary>
        /// 当前角色信息
        /// </summary>
        private PlayerModel mLocalPlayer
        {
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// 当前角色的公会信息
        /// </summary>
        private Guild mLocalPlayerGuild
        {
            get { return mLocalPlayer.MyGuild; }
        }

        /// <summary>
        /// Awake
        /// </summary>
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// 初始化各种事件
        /// </summary>
        private void Init()
        {
            //可点击循环控件的回调
            superScrollviewImplMyGuild._onInitializeItemDelegate = InitMyGuildtItem;
            // Both delegates receive the row object and an index that is used directly as the
            // position in GuildMembersList.
            superScrollviewImplMyGuild._onClickItemDelegate = ClickMyGuildtItem;

            //公会成员的界面拖动
            scrollviewMyGuild.onDragStarted += OnDragStarted;
        }

        /// <summary>
        /// 打开处理
        /// </summary>
        public override void OnDialogOpen()
        {
            // Subscribed on every open and removed in OnDialogClose, so each open must be paired
            // with a close, or the click handler is added more than once.
            UICamera.onClick += OnCustomClick;
            // Removing before adding leaves exactly one subscription, even if open runs twice
            // without a close.
            mLocalPlayer.OnGuildMemberTypeChanged -= UpdateGuildMemberType;
            mLocalPlayer.OnGuildMemberTypeChanged += UpdateGuildMemberType;
            // The list is rebuilt here and again inside RefreshGuildInfo, which also handles the
            // case where the player is no longer in the guild.
            UpdateScrollView();
            RefreshGuildInfo();
            base.OnDialogOpen();
        }

        /// <summary>
        /// 刷新界面
        /// </summary>
        private void UpdateScrollView()
        {
            superScrollviewImplMyGuild.RefreshScrollView(mLocalPlayerGuild.GetGuildMemberCount(), true);
        }

        /// <summary>
        /// 关闭处理
        /// </summary>
        public override void OnDialogClose()
        {
            UICamera.onClick -= OnCustomClick;
            mLocalPlayer.OnGuildMemberTypeChanged -= UpdateGuildMemberType;

            //关闭菜单
            UIPopMenu_Personal.Close();
            base.OnDialogClose();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void OnButtonCloseClick()
        {
            Close();
        }

        /// <summary>
        /// Applies a member-type change to the list. It finds the member whose uin matches, updates
        /// its position type and redraws its row if the scroll view has a live item at that index.
        /// When the new type is 1, the member named by powerPlayerUin is set to type 2 as well. If
        /// that member is the local player, the guild's own position type also becomes 2.
        /// </summary>
        public void UpdateGuildMemberType(GuildChatNotification guildChatNotification)
        {
            for (int i = 0; i < mLocalPlayerGuild.GetGuildMemberCount(); i++)
            {
                GuildMemberData data = mLocalPlayerGuild.GuildMembersList[i];
                // A null notification ends the method. Because the check sits inside the loop, an
                // empty member list returns before reaching it.
                if (guildChatNotification == null)
                {
                    return;
                }
                if (data.uin == guildChatNotification.uin)
                {
                    data.GuildTypeChange(guildChatNotification.guildPositionType);
                    // GetItem can be null for an index with no live row. That member is then
                    // updated in data only and shows the new type when InitMyGuildtItem next draws
                    // it.
                    if (superScrollviewImplMyGuild.GetItem(i) != null)
                    {
                        UIGuildMemberItemControl member = superScrollviewImplMyGuild.GetItem(i).gameObject.GetComponent <UIGuildMemberItemControl>();
                        if (member != null)
                        {
                            member.Refresh(data);
                        }
                    }
                    //变更他人权限为协议者
                    if (guildChatNotification.guildPositionType == 1)
                    {
                        // With type 1, a second member, the one matching powerPlayerUin, is moved
                        // to type 2 in the same pass.
                        for (int j = 0; j < mLocalPlayerGuild.GetGuildMemberCount(); j++)
                        {
                            if (mLocalPlayerGuild.GuildMembersList[j].uin == guildChatNotification.powerPlayerUin)
                            {
                                mLocalPlayerGuild.GuildMembersList[j].GuildTypeChange(2);
                                if (mLocalPlayerGuild.GuildMembersList[j].uin == mLocalPlayer.Uin)
                                {
                                    // Keeps the guild-level position type of the local player in
                                    // step with its member entry.
                                    mLocalPlayerGuild.guildPositionType = 2;
                                }

                                if (superScrollviewImplMyGuild.GetItem(j) != null)
                                {
                                    UIGuildMemberItemControl member = superScrollviewImplMyGuild.GetItem(j).gameObject.GetComponent<UIGuildMemberItemControl>();
                                    if (member != null)
                                    {
                                        member.Refresh(mLocalPlayerGuild.GuildMembersList[j]);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Only the first matching uin is updated; any later duplicates in the list are
                    // left as they are.
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the header and the list from MyGuild after first checking that the local player
        /// still appears among the members. If the player is missing, it shows the kicked hint,
        /// clears the guild, closes this dialog and pops the current UI. A null or empty member
        /// list skips the check and shows zero members.
        /// </summary>
        public void RefreshGuildInfo()
        {
            //当公会成员列表中找不到自己，则弹出消息：您已被T出公会，board。 关闭公会界面，弹出创建公会界面
            if (mLocalPlayerGuild.GuildMembersList != null && mLocalPlayerGuild.GuildMembersList.Count > 0)
            {
                bool isMeFlag = false;
                for (int i = 0; i < mLocalPlayerGuild.GuildMembersList.Count; i++)
                {
                    if (mLocalPlayerGuild.GuildMembersList[i].uin.Equals(mLocalPlayer.Uin))
                    {
                        isMeFlag = true;
                        break;
                    }
                }
                if (!isMeFlag)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_kick"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f);
                    mLocalPlayerGuild.Clear();
                    Close();

                    UIMgr.Instance.PopCurrent();
                    return;
                }
            }

            // From here on the view is rebuilt. The label shows the member count over
            // maxMemebersCount, for example 12/30, wrapped in nested NGUI colour tags that each
            // close with [-].
            LoggerSingleton<AppLogger>.Info("刷新UIGuildMember ScrollView!!");

            //公会成员数
            labelMemberNum.text = string.Format("[FFFFFF][47B7FF]{0}[-]/{1}[-]", mLocalPlayerGuild.GetGuildMemberCount(), mLocalPlayerGuild.maxMemebersCount);

            //刷新界面
            superScrollviewImplMyGuild.RefreshScrollView(mLocalPlayerGuild.GetGuildMemberCount(), true);

            // Pulls the wrapped content back inside the panel so the visible rows stay in bounds
            // when the row count has shrunk.
            superWrapContent.ConstrainWithinPanel();

            //关闭菜单
            UIPopMenu_Personal.Close();
        }

        /// <summary>
        /// 初始化公会成员列表项
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void InitMyGuildtItem(GameObject go, int finalIndex)
        {
            // Returns without drawing when there is no guild data or the index lies outside 0 to
            // count-1; the row then keeps whatever it showed before.
            if (mLocalPlayerGuild == null ||
                mLocalPlayerGuild.GuildMembersList == null)
            {
                return;
            }
            if (finalIndex < 0 || finalIndex >= mLocalPlayerGuild.GetGuildMemberCount())
            {
                return;
            }

            GuildMemberData member = mLocalPlayerGuild.GuildMembersList[finalIndex];
            // Rows without a UIGuildMemberItemControl are left unchanged.
            UIGuildMemberItemControl myGuildMemberCtrl = go.GetComponent<UIGuildMemberItemControl>();
            if (myGuildMemberCtrl != null)
            {
                myGuildMemberCtrl.Refresh(member);
            }
        }

        /// <summary>
        /// 显示弹出菜单
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void ClickMyGuildtItem(GameObject go, int finalIndex)
        {
            //获取当前选择公会玩家数据
            GuildMemberData data = go.GetComponent<UIGuildMemberItemControl>().GuildMemberData;

            if (go == null)
            {
                return;
            }
            // Clicking the local player's own row opens no menu.
            if (data.uin == mLocalPlayer.Uin)
            {
                return;
            }

            // Clicking the member whose menu is already open closes that menu instead of reopening
            // it.
            if (UIPopMenu_Personal.Instance.Uin == data.uin && UIPopMenu_Personal.Instance.IsOpen == true)
            {
                UIPopMenu_Personal.ClearUin();
                UIPopMenu_Personal.Close();
                return;
            }

            //菜单类型
            PopMenuPersonalButton type;

            // Menu buttons follow the local player's rights over this member: Demote with Kick
            // when both are allowed, Kick alone, Vest when only promote and demote are allowed,
            // otherwise IM.
            if (GuildUtils.CanKick(mLocalPlayer, mLocalPlayerGuild, data))
            {
                if (GuildUtils.CanPromoteAndDemote(mLocalPlayerGuild, data))
                {
                    type = PopMenuPersonalButton.Demote | PopMenuPersonalButton.Kick;
                }
                else
                {
                    type = PopMenuPersonalButton.Kick;
                }
            }
            else if (GuildUtils.CanPromoteAndDemote(mLocalPlayerGuild, data))
            {
                type = PopMenuPersonalButton.Vest;
            }
            else
            {
                type = PopMenuPersonalButton.IM;
            }

            // AddFriend is combined with whichever set was chosen when the member is not yet a
            // friend, for example Kick | AddFriend.
            if (!mLocalPlayer.MyFriend.IsMyFriend(data.uin))
            {
                type |= PopMenuPersonalButton.AddFriend;
            }

            // The menu is anchored at the point 150 units to the left of the row, measured in the
            // row's local space.
            UIPopMenu_Personal.PopMenuHaveTitle(data.uin, data.userName, type, go.transform.TransformPoint(-150, 0, 0), Vector3.zero, RelativePivot.Left);

            // The index is stored only for a member still present in the list; otherwise
            // SelectItemIndex keeps its previous value.
            if (mLocalPlayerGuild.GuildMembersList != null && mLocalPlayerGuild.GuildMembersList.Contains(data))
            {
                SelectItemIndex = mLocalPlayerGuild.GuildMembersList.IndexOf(data);
            }

            // A kick made from this menu calls back into this dialog, which then reloads the guild
            // through RequestGuildInfo.
            UIPopMenu_Personal.Instance.onKickButtonCallBack = OnButtonKickCallBack;
        }

        /// <summary>
        /// 请求公会数据回掉
        /// </summary>
        public void OnButtonKickCallBack()
        {
            RequestGuildInfo();
        }

        /// <summary>
        /// 请求公会数据
        /// </summary>
        public void RequestGuildInfo()
        {
            LoggerSingleton<AppLogger>.Info("UIGuildMembers 执行有人退出或者进入公会的回掉！！");
            // With no guild id, nothing is requested and the view is not refreshed.
            if (!string.IsNullOrEmpty(mLocalPlayerGuild.GuildId))
            {
                GuildUtils.RequesetGuildInfo(mLocalPlayerGuild.GuildId, CallbackGuildInfoResponse);
            }
        }

        private void CallbackGuildInfoResponse()
        {
            RefreshGuildInfo();

            // Scrolls back only when the chosen row was beyond index 4; rows 0 to 4 stay where
            // RefreshGuildInfo placed the list.
            if (SelectItemIndex > 4)
            {
                MoveToIndex(SelectItemIndex);
            }
        }

        /// <summary>
        /// 界面点击处理
        /// </summary>
        /// <param name="go">Go.</param>
        private void OnCustomClick(GameObject go)
        {
            if (null == go)
            {
                return;
            }

            Transform parentTranform = go.transform.parent;
            if (null == parentTranform)
            {
                return;
            }

            Transform grandParentTransform = parentTranform.parent;
            // A click on a member row, whose grandparent is the scroll view, returns here.
            if (null != grandParentTransform && grandParentTransform == superScrollviewImplMyGuild.transform)
            {
                return;
            }

            if (NGUITools.IsChild(UIPopMenu_Personal.Instance.transform, go.transform))
            {
                return;
            }
        }

        /// <summary>
        /// 界面开始拖动，菜单关闭
        /// </summary>
        private void OnDragStarted()
        {
            UIPopMenu_Personal.Close();
        }

        /// <summary>
        /// Tweens the panel to itemSize × index, clamped to the scrollable range. Example: with an
        /// item size of 100, 20 members and a panel height of 600, the maximum is 1400. Index 8
        /// then targets 800, and index 18 clamps to 1400. Position and clip offset move together
        /// over 0.8 seconds, with touch disabled until the tween completes. If the panel is already
        /// in place, the wrap content is only re-laid.
        /// </summary>
        private void MoveToIndex(int index)
        {
            UIPanel panel = superScrollviewImplMyGuild.GetComponent<UIPanel>();

            UIScrollView sv = superScrollviewImplMyGuild.ScrollView;

            int contentDataSize = Mathf.CeilToInt(superScrollviewImplMyGuild.SuperWrapContent._itemSize * mLocalPlayerGuild.GetGuildMemberCount() - panel.height);
            float endPosition = Mathf.Clamp(superScrollviewImplMyGuild.SuperWrapContent._itemSize * index, 0, contentDataSize);

            if (Mathf.Abs(panel.transform.localPosition.y - endPosition) > 0.001f)
            {
                // The spring is disabled so it does not pull the panel while the tween drives it.
                SpringPanel sp = panel.GetComponent<SpringPanel>();
                if (sp != null)
                {
                    sp.enabled = false;
                }
                UIMgr.Instance.DisableTouch();
                // Any earlier scroll tween that is still running is killed before a new one
                // starts.
                if (null != mScrollTween && !mScrollTween.IsComplete())
                {
                    mScrollTween.Kill();
                }

                mScrollTween = DOTween.To((value) =>
                {
                    panel.transform.localPosition = new Vector3(panel.transform.localPosition.x, value, panel.transform.localPosition.z);
                    // The clip offset moves opposite to the position, so the clipping window stays
                    // fixed while the content scrolls.
                    panel.clipOffset = new Vector2(panel.clipOffset.x, -value);
                }, panel.transform.localPosition.y, endPosition, 0.8f).OnComplete(() =>
                {
                    UIMgr.Instance.EnableTouch();
                });
            }
            else
            {
                superScrollviewImplMyGuild.SuperWrapContent.ForceWrapContent();
            }
        }

        /// <summary>
        /// Index of the last member clicked. It starts at 0 and is read only after a kick reload.
        /// </summary>
        private int SelectItemIndex;
        /// <summary>
        /// The running scroll tween, kept so that a later MoveToIndex can kill it.
        /// </summary>
        private Tween mScrollTween;
    }
}
