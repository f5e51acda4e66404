/*
 * Runs the guild screen. It shows the local player's guild details, a scrolling guild chat list, a
 * donation request button with a countdown, and a grid of guild action buttons. OnOpenNode hooks
 * the player's events and the chat push callback, then calls Refresh. Refresh fills the labels and
 * starts a coroutine that rebuilds the chat list and fades it in; Close removes those hooks again.
 * Typed chat text is shown locally at once, then queued and sent in batches of up to 20 items. The
 * regular send path waits at least 5 seconds between batches, while the forced send used when the
 * app goes to the background skips that wait.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using BrainTechLLC.ThreadSafeObjects;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Only one live instance is kept in mInstance. A second copy created later destroys its own
    /// GameObject in Awake.
    /// </summary>
    public class UIGuild : UINode
    {
        /// <summary>
        /// 消除敏感词后,使用的替换字符..
        /// </summary>
        public const char SENSITIVE_REPLACE_STRING = '*';
        /// <summary>
        /// Holds sensitive-word-filtered chat text that has not been sent yet. OnGuildUIInputSubmit
        /// fills it, and the two batch send methods drain it. Dequeue reports success through its
        /// return value.
        /// </summary>
        private ThreadSafeQueue<string> mPendingToSendGuidChatContentQueue = new ThreadSafeQueue<string>();
        /// <summary>
        /// The most items taken from the pending queue in one send. Anything left waits for a later
        /// round.
        /// </summary>
        public const int BATCH_SEND_CHAT_ITEM_COUNT_MAX = 20;
        /// <summary>
        /// Used in seconds, both as the period of the batch send clock and as the minimum gap
        /// between throttled batches.
        /// </summary>
        public const float BATCH_SEND_GUILD_CHAT_INTERVAL = 5.0f;

        public UILabel labelGuildName;
        public UILabel labelGuildId;
        public UISprite spriteGuildIconBg;
        public UISprite spriteGuildIconShade;
        public UISprite spriteGuildIconPattern;
        public UILabel labelGuildMedalCount;
        public UILabel labelGuildDonation;
        public UILabel labelGuildType;
        public UILabel labelGuildNeedMedalCount;
        public UILabel labelGuildNotice;
        public UILabel labelOnlineCount;

        public UIInput inputGuild;
        public Transform guildChatScrollview;
        public GameObject tableGuildChat;

        public UIGrid gridGuildRelateButton;
        public GameObject gameObjectGuildRelateButton;
        /// <summary>
        /// These ids are passed to UIGuildRelateButton.SetData in the order RefreshGuildInfo builds
        /// them: member, optional setting, search, exit.
        /// </summary>
        public const string GUILD_MEMBER_BUTTON = "btn_guild_member";
        public const string GUILD_SETTING_BUTTON = "btn_guild_setting";
        public const string GUILD_SEARCH_BUTTON = "btn_search_guild";
        public const string GUILD_EXIT_BUTTON = "btn_exit_guild";
        
        private UIScrollView mGuildChatScrollView;

        private List<string> mGuildRelateButtonList = new List<string>();
        /// <summary>
        /// Set only by RefreshDonationTime. It is true once the donation request cooldown has
        /// reached zero, and it gates OnRequestDonationButtonClick.
        /// </summary>
        private bool canDonation;

        //捐
        public UIButton buttonDonation;
        public UILabel labelDespt;
        public UILabel labelLeftDonationTime;
        public Transform transformDonationTime;

        #region 属性
        /// <summary>
        /// Reads ShareData on every access, so it always reflects whatever local player object is
        /// current.
        /// </summary>
        private PlayerModel mLocalPlayer
        {
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// Also resolved on each access. The guild can therefore change under this screen, for
        /// example after mMyGuild.Clear in the exit flow.
        /// </summary>
        private Guild mMyGuild
        {
            get { return ShareData.Instance.LocalPlayer.MyGuild; }
        }
        #endregion


        private static UIGuild mInstance;
        public static UIGuild Instance
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// True only when an instance exists and its GameObject is active in the hierarchy, not
        /// merely enabled.
        /// </summary>
        public static bool IsActive()
        {
            return null != mInstance && mInstance.gameObject.activeInHierarchy;
        }

        #region 相关变量
        /// <summary>
        /// Static, so it is shared by the static OnGuildClick and the instance click hook.
        /// OnGuildClick sets it, and OnCustomClick clears it.
        /// </summary>
        private static GameObject mSelectedGuildGameobject;

        private UIInfiniteListPopulator _mInfiniteListPopulator;
        /// <summary>
        /// Set by Init. ReceiveGuildChatPush drops pushes until this is true.
        /// </summary>
        private bool mInited;
        #endregion

        /// <summary>
        /// Zero means no batch has been sent yet, which lets the first message go out without
        /// throttling. It uses real time, so time scaling does not affect it.
        /// </summary>
        private float mLastSendRealtimeSinceStartup;
        /// <summary>
        /// Built in Awake but only registered with TimeMgr on the first submitted message. It is
        /// removed by id in OnDestroy.
        /// </summary>
        private Clock mHandleBatchSendChatClock;

        #region 初始化
        // Use this for initialization
        void Awake()
        {
            // Init runs before the singleton check, so the drag handler is hooked even on an
            // instance that is about to be destroyed.
            Init();                       //当游戏一开始时初始化此处的UI界面一次

            //初始化UI界面时，将此脚本保存为单利，传递到其他可互相调用
            if (null == mInstance)
            {
                mInstance = this;
            }
            else if (mInstance != this)
            {
                //Immediate destroy pls, unity is so bad, 1 frame later will 
                //make DontDestroy in other object has issue
                
                //针对unity5.4
                 DestroyImmediate(this.gameObject);
            }

            // The clock calls HandleBatchSendGuildChatClockTick each interval once it is
            // registered. Creating it here does not start it.
            mHandleBatchSendChatClock = new Clock(BATCH_SEND_GUILD_CHAT_INTERVAL, -1, HandleBatchSendGuildChatClockTick);

            // Both components are cached from the same scroll view transform. Other methods use
            // _mInfiniteListPopulator to add, remove and rebuild chat rows.
            mGuildChatScrollView = this.guildChatScrollview.GetComponent<UIScrollView>();
            _mInfiniteListPopulator = this.guildChatScrollview.GetComponent<UIInfiniteListPopulator>();
        }

        public void Init()
        {
            // The guard keeps the drag handler from being added twice if Init is called again.
            if (!mInited)
            {
                guildChatScrollview.GetComponent<UIScrollView>().onDragStarted += OnDragStarted;
                mInited = true;
            }
        }

        /*------------------------针对某些手机会摧毁原遗留单例物体--------*/
        void OnDestroy()
        {
            // Both objects are checked, because TimeMgr may already be gone during teardown and
            // the clock exists only if Awake got that far.
            if (TimeMgr.Instance != null && this.mHandleBatchSendChatClock != null)
            {
                TimeMgr.Instance.RemoveClock(this.mHandleBatchSendChatClock.ClockId);
            }
            // Only the live instance clears the static field, so destroying a duplicate leaves the
            // real instance reachable.
            if (this == mInstance)
            {
                mInstance = null;
            }
        }
        #endregion

        #region 滑动关闭popmenu
        /// <summary>
        /// Pop menus are placed at a chat row's world position in OnGuildClick. Closing them when a
        /// drag starts stops them staying behind while the rows move.
        /// </summary>
        private void OnDragStarted()
        {
            UIPopMenu_Personal.Close();
            UIPopDonationShipItemInfo.Instance.Close();
        }
        #endregion

        #region 关闭
        /// <summary>
        /// 关闭现在UI界面对象
        /// </summary>
        public override void Close()
        {
            // This undoes what OnOpenNode added: the donation timer, the global click hook, and
            // the guild membership, level-up and reconnect handlers.
            if (TimeMgr.Instance != null)
                TimeMgr.Instance.RemoveTimer(RefreshDonationTime);
            UIMgr.Instance.RestoreLayerDepth(gameObject);

            UICamera.onClick -= OnCustomClick;
            mLocalPlayer.OnGuildMemberEnterOrExitGuildChange -= RequestGuildInfo;
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= PlayerLevelUpgrade;
            UnRegisterOnReconnectEvent();
            base.Close();
        }
        #endregion

        #region 打开
        /// <summary>
        /// 当UI界面被打开的时候执行!!!
        /// </summary>
        public override void OnOpenNode()
        {
            base.OnOpenNode();
            // This assigns rather than adds, so it replaces any earlier push handler on the chat
            // model with this screen's handler.
            mLocalPlayer.MyChat.onReceiveGuildChat = ReceiveGuildChatPush;
            // Removing before adding keeps exactly one subscription, even when the node is opened
            // repeatedly without being closed.
            ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange -= RequestGuildInfo;
            ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange += RequestGuildInfo;
            // Same remove-then-add pattern for level-up, so only one level-up dialog opens per
            // event.
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= PlayerLevelUpgrade;
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp += PlayerLevelUpgrade;

            // After the panel's anchors are applied, the scroll view is reset to its start
            // position. A new lambda is added on every open.
            guildChatScrollview.GetComponent<UIPanel>().onAnchored += () =>
            {
                guildChatScrollview.GetComponent<UIScrollView>().ResetPosition();
            };

            UICamera.onClick += OnCustomClick;
            RegisterOnReconnectEvent();

            SDKBridge.Instance.OnEventEnterChatGuildChannel();
            // Clears the "guild.notify" status dot, since the player is now viewing the guild.
            ShareData.Instance.LocalPlayer.DisableDotStatus("guild.notify");
            Refresh();

     
        }

        public void PlayerLevelUpgrade(int level, int beforeLevel)
        {
            UIDialogManager.Instance.OpenDialog("UIPlayerLevelUp", true);
        }

        public override void OnCloseNode()
        {
            UIPopMenu_Personal.Close();
            UIPopDonationShipItemInfo.Instance.Close();
            UIPopMessage.Close();
            base.OnCloseNode();
        }
        #endregion

        #region 刷新
        /// <summary>
        /// 主要刷新Module
        /// </summary>
        public void Refresh()
        {
            // Setting alpha to 0 hides the chat list while it is rebuilt. ShowChatTable fades it
            // back in.
            guildChatScrollview.GetComponent<UIPanel>().alpha = 0;
            transformDonationTime.gameObject.SetActive(false);
            this.labelDespt.gameObject.SetActive(true);
            RefreshGuildInfo();
            StartCoroutine(ShowChatTable());
        }

        /// <summary>
        /// Rebuilds the chat table from a snapshot array of GuildChatItemList and starts the
        /// donation countdown. It then waits 0.25 s and tweens the panel alpha to 1 over 0.1 s, so
        /// the list becomes fully visible about 0.35 s after Refresh.
        /// </summary>
        IEnumerator ShowChatTable()
        {
            _mInfiniteListPopulator.Clean();
            _mInfiniteListPopulator.InitTableView(mLocalPlayer.MyChat.GuildChatItemList.ToArray(), -1);

            //纪录捐赠时间
            RefreshDonationTime();
            // RefreshDonationTime then runs on each timer tick and removes itself once the rest
            // time reaches zero.
            TimeMgr.Instance.AddTimer(RefreshDonationTime);
            yield return new WaitForSeconds(0.25f);
            DG.Tweening.DOTween.To(
                    () => guildChatScrollview.GetComponent<UIPanel>().alpha,
                    x => guildChatScrollview.GetComponent<UIPanel>().alpha = x,
                    1,   //目标值
                    0.1f //花费时间
                );
        }

        /// <summary>
        /// 请求刷新公会信息
        /// </summary>
        private void RequestGuildInfo()
        {
            LoggerSingleton<AppLogger>.Info("UIGuild 执行有人退出或者进入公会的回掉！！");
            // Fetches fresh guild data when a member joins or leaves, and passes RefreshGuildInfo
            // as the callback so the labels redraw once the data arrives.
            GuildUtils.RequesetGuildInfo(ShareData.Instance.LocalPlayer.MyGuild.GuildId, RefreshGuildInfo);
        }

        /// <summary>
        /// Copies the guild model into the labels. Symbol sprites are set only when a symbol
        /// exists. The online count and action buttons are set only when guildId is non-null.
        /// </summary>
        public void RefreshGuildInfo()
        {
            labelGuildName.text = mMyGuild.guildName;
            labelGuildId.text = MyLocalization.GetString("text_myguild_id") + mMyGuild.guildId;
            if (mMyGuild.guildSymbol != null)
            {
                spriteGuildIconBg.spriteName = mMyGuild.guildSymbol.background;
                spriteGuildIconShade.spriteName = mMyGuild.guildSymbol.shade;
                spriteGuildIconPattern.spriteName = mMyGuild.guildSymbol.pattern;
            }
            labelGuildMedalCount.text = mMyGuild.guildMedalNum.ToString();
            labelGuildDonation.text = mMyGuild.guildDonationShipTotalExp.ToString();
            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(mMyGuild.guildType);
            labelGuildNotice.text = mMyGuild.guildDesc;
            labelGuildNeedMedalCount.text = mMyGuild.medalLimit.ToString();
            if (mMyGuild.guildId != null)
            {
                // Uses NGUI color markup: the online count is drawn green, and the slash and total
                // are white. For example, 3 online of 20 shows as 3/20.
                labelOnlineCount.text = string.Format("[2AB55E]{0}[-][FFFFFF]/{1}[-]", mMyGuild.GetGuildMemberOnLineCount(), mMyGuild.GetGuildMemberCount());
                mGuildRelateButtonList.Clear();
                mGuildRelateButtonList.Add(GUILD_MEMBER_BUTTON);
                // The setting button appears only when GuildUtils.CanSetGuildInfo allows it, so
                // the list has either 3 or 4 entries.
                if (GuildUtils.CanSetGuildInfo(mMyGuild))
                {
                    mGuildRelateButtonList.Add(GUILD_SETTING_BUTTON);
                }
                mGuildRelateButtonList.Add(GUILD_SEARCH_BUTTON);
                mGuildRelateButtonList.Add(GUILD_EXIT_BUTTON);
                // Grid children are matched to the list length. Extra children are removed from
                // the front, and missing ones are cloned from gameObjectGuildRelateButton. For
                // example, 4 children with a 3-entry list removes one.
                if (gridGuildRelateButton.transform.childCount > mGuildRelateButtonList.Count)
                {
                    while (gridGuildRelateButton.transform.childCount > mGuildRelateButtonList.Count)
                    {
                        NGUITools.Destroy(gridGuildRelateButton.transform.GetChild(0));
                    }
                }
                else
                {
                    while (gridGuildRelateButton.transform.childCount < mGuildRelateButtonList.Count)
                    {
                        NGUITools.AddChild(gridGuildRelateButton.gameObject, gameObjectGuildRelateButton);
                    }
                }
                // Binds each button id to the child at the same index. Children without a
                // UIGuildRelateButton are skipped.
                for (int i = 0; i < mGuildRelateButtonList.Count; ++i)
                {
                    UIGuildRelateButton button = gridGuildRelateButton.transform.GetChild(i).GetComponent<UIGuildRelateButton>();
                    if (button != null)
                    {
                        button.SetData(mGuildRelateButtonList[i]);
                    }
                }
                // Lays the grid out again after its children were added or removed.
                gridGuildRelateButton.Reposition();
            }
        }

        /// <summary>
        /// 刷新公部分会Module
        /// </summary>
        public void RefreshGuildChatTable()
        {
            // Does the same rebuild as ShowChatTable but with false as the third argument, and
            // without hiding the panel or fading it in. It is used after reconnect.
            _mInfiniteListPopulator.Clean();
            _mInfiniteListPopulator.InitTableView(mLocalPlayer.MyChat.GuildChatItemList.ToArray(), -1,false);

            //纪录捐赠时间
            RefreshDonationTime();
            TimeMgr.Instance.AddTimer(RefreshDonationTime);
            
        }

        /// <summary>
        /// 刷新玩家勋章数量
        /// </summary>
        public void RefreshGuildMdedalCount()
        {
            // Reads the medal count from the chat model's guildMedal, not from the guild object
            // that RefreshGuildInfo uses.
            labelGuildMedalCount.text = ShareData.Instance.LocalPlayer.MyChat.guildMedal.ToString();
        }

        /// <summary>
        /// 打开界面时,更新捐赠时间
        /// </summary>
        public void UpdateDonationTime()
        {
            // Paints the countdown immediately, then keeps it ticking through the timer.
            RefreshDonationTime();
            TimeMgr.Instance.AddTimer(RefreshDonationTime);
        }

        private void RefreshDonationTime()
        {
            // At zero or below, the timer stops itself and the button turns green and enabled,
            // with the description shown. Otherwise the button is grey and disabled, and the
            // countdown is shown instead.
            if (mLocalPlayer.MyGuild.RequestDonationShipRestTime <= 0)
            {
                TimeMgr.Instance.RemoveTimer(RefreshDonationTime);
                buttonDonation.normalSprite = "btn_green";
                canDonation = true;
                transformDonationTime.gameObject.SetActive(false);
                this.labelDespt.gameObject.SetActive(true);
            }
            else
            {
                canDonation = false;
                buttonDonation.normalSprite = "btn_grey";
                transformDonationTime.gameObject.SetActive(true);
                this.labelDespt.gameObject.SetActive(false);
                // The rest time is truncated to int before formatting, so 90.7 is shown as the
                // string for 90.
                labelLeftDonationTime.text = Telnenex.SailCraft.Common.TimeUtils.GetTimeString((int)mLocalPlayer.MyGuild.RequestDonationShipRestTime);
            }
        }


        /// <summary>
        /// 单层消去某数据
        /// </summary>
        public void RemoveGuildChatItem(int dataIndex)
        {
            // Removal runs as a populator coroutine, so the row disappears over later frames
            // rather than at once.
            StartCoroutine(this._mInfiniteListPopulator.RemoveData(dataIndex));
        }

        public void UpdateGuildChatItem(int dataIndex, GuildChatBase chatBase)
        {
            this._mInfiniteListPopulator.UpdateData(dataIndex, chatBase);
        }
        #endregion

        #region 事件

        #region 点击事件
        /// <summary>
        /// Plays a click sound and records the row. For another player's row, it opens the personal
        /// pop menu half the collider's height below the row's pivot, or closes it if it is already
        /// open for that same player. Rows from the local player only get the sound.
        /// </summary>
        public static void OnGuildClick(GameObject go)
        {
            SoundManager.Instance.PlaySoundEffect("sfx_button_selected_once");
            mSelectedGuildGameobject = go;

            var guildChat = go.GetComponent<UIGuildChatContentCtrl>();
            if (guildChat.GuildChatBase.uin != ShareData.Instance.LocalPlayer.Uin)
            {
                // The menu opens when it is closed or belongs to a different player. A repeat
                // click on the same player's row falls through to the else branch, which acts as a
                // toggle.
                if (UIPopMenu_Personal.Instance.Uin != guildChat.GuildChatBase.uin || !UIPopMenu_Personal.Instance.IsOpen)
                {
                    float yoffsetWorld = 0.0f;
                    if (mSelectedGuildGameobject.transform.GetComponent<BoxCollider>() != null)
                    {
                        // The box collider's local height sets the offset. Without a collider the
                        // menu anchors at the row's pivot. For example, a height of 40 gives a
                        // local offset of (0, -20, 0).
                        yoffsetWorld = mSelectedGuildGameobject.transform.GetComponent<BoxCollider>().size.y;
                    }
                    Vector3 offsetLocal = new Vector3(0, -yoffsetWorld / 2, 0);
                    Vector3 offsetWorld = mSelectedGuildGameobject.transform.TransformPoint(offsetLocal);

                    // Friends get Look and Friend_Chat entries. Everyone else gets Look and
                    // AddFriend.
                    if (ShareData.Instance.LocalPlayer.MyFriend.IsMyFriend(guildChat.GuildChatBase.uin))
                    {
                        UIPopMenu_Personal.PopMenuHaveTitle(guildChat.GuildChatBase.uin, guildChat.GuildChatBase.userName
                            , PopMenuPersonalButton.Look | PopMenuPersonalButton.Friend_Chat
                            , offsetWorld, Vector3.zero, RelativePivot.Left);
                    }
                    else
                    {
                        UIPopMenu_Personal.PopMenuHaveTitle(guildChat.GuildChatBase.uin, guildChat.GuildChatBase.userName
                            , PopMenuPersonalButton.Look | PopMenuPersonalButton.AddFriend
                            , offsetWorld, Vector3.zero, RelativePivot.Left);
                    }
                }
                else
                {//点击自身跳过,并且关闭菜单
                    // Clearing the stored uin before closing means the next click on any row opens
                    // the menu fresh.
                    UIPopMenu_Personal.ClearUin();
                    UIPopMenu_Personal.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Sorts newest first, because b is compared with a. For example, a with timestamp 100 and
        /// b with 200 gives 1, so a is placed after b.
        /// </summary>
        private int SortByTimestamp(UnityEngine.Transform a, UnityEngine.Transform b)
        {
            UIGuildChatPrefabBaseCtrl aScript = a.GetComponent<UIGuildChatPrefabBaseCtrl>();
            UIGuildChatPrefabBaseCtrl bScript = b.GetComponent<UIGuildChatPrefabBaseCtrl>();
            return bScript.timestamp.CompareTo(aScript.timestamp);
        }

        private void RegisterOnReconnectEvent()
        {
            // Remove-then-add keeps a single reconnect subscription across repeated opens.
            ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
            ShareData.Instance.LocalPlayer.OnReconnect += OnReconnect;//重连事件，重新向服务器请求消息
        }

        private void UnRegisterOnReconnectEvent()
        {
            ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;     //注销重连事件
        }

        //重新连接
        public void OnReconnect()
        {
            // After a reconnect, guild chat history is requested again. On success, both the guild
            // info and the chat table are rebuilt.
            ShareData.Instance.LocalPlayer.MyChat.RequestGuildChatHistory(OnRequestGuildChatHistorySucceed);  //发消息
        }

        //获得公会聊天记录
        private void OnRequestGuildChatHistorySucceed()
        {
            RefreshGuildInfo();                     //刷新场景
            RefreshGuildChatTable();                //刷新场景
        }
        #endregion

        #region 自定义点击
        /// <summary>
        /// A global NGUI click hook that decides whether to drop the selected row. The selection is
        /// cleared for a null target or a target with no parent. It is kept for objects whose
        /// parent has a parent, and for clicks inside the personal pop menu.
        /// </summary>
        private void OnCustomClick(GameObject go)
        {
            //1.判断物体是否为空
            if (go == null)
            {
                mSelectedGuildGameobject = null;
                return;
            }

            //2.判断物体父类是否为空
            UnityEngine.Transform strip = go.transform.parent;
            if (strip == null)
            {
                mSelectedGuildGameobject = null;
                return;
            }

            //3.判断物体子类是否为空
            UnityEngine.Transform content = strip.parent;
            // This early return means steps 4 and 5 only run for objects whose parent sits at the
            // root of the hierarchy.
            if (content != null)
            {
                return;
            }

            //4.判断物体是否为选中物体(排除UIPopMenu_Personal)
            if (NGUITools.IsChild(UIPopMenu_Personal.Instance.transform, go.transform))
            {
                return;
            }

            //5.关闭选中括号,将已选中物体置空
            mSelectedGuildGameobject = null;
        }

        #endregion

        #region Bridge回调
        /// <summary>
        /// 当服务器有推送时,会在ShareData.Instance.LocalPlayer.MyChat.GuildChatItemList中增加新的数据项,
        /// 并且调用此函数加入MODULE中
        /// </summary>
        private void ReceiveGuildChatPush(GuildChatBase guildChatBase)
        {
            // A push that arrives before Init is not drawn now. The item is already in
            // GuildChatItemList, though, so it appears on the next table rebuild.
            if (!mInited)
            {
                LoggerSingleton<AppLogger>.Info("Has not init the UI, so skip this guild chat push");
                return;
            }
            // Pop menus are closed because adding a row moves the rows the menus were placed
            // against.
            UIPopMenu_Personal.Close();
            UIPopDonationShipItemInfo.Instance.Close();
            StartCoroutine(this._mInfiniteListPopulator.AddData(guildChatBase));
        }

        public void SendDonationShipMessage(BattleShipModel shipModel)
        {
            // The donation item is added to the local list and shown right away. It is not
            // enqueued, so the batch call below only flushes text that is already pending.
            GuildChatDonation guildChatDonation = GuildChatDonation.CreatGuildChatDonation(shipModel, ShareData.Instance.LocalPlayer);
            ShareData.Instance.LocalPlayer.MyChat.GuildChatItemList.Add(guildChatDonation);
            ReceiveGuildChatPush(guildChatDonation);
            HandleBatchSendGuildChat();
        }

        private void HandleBatchSendGuildChatClockTick(params object[] args)
        {
            // Logs the real time and the gap since the last batch, then applies the same throttled
            // send as a submit would.
            LoggerSingleton<AppLogger>.Debug("HandleBatchSendGuildChatClockTick at {0}, past {1} since last batch send", Time.realtimeSinceStartup, Time.realtimeSinceStartup - this.mLastSendRealtimeSinceStartup);
            HandleBatchSendGuildChat();
        }

        private void HandleBatchSendGuildChat()
        {
            // Sends only when nothing has been sent yet or 5 s have passed. For example, with the
            // last send at 12.0, a call at 15.5 is skipped (gap 3.5) and a call at 17.0 sends.
            if (mLastSendRealtimeSinceStartup == 0 || Time.realtimeSinceStartup - mLastSendRealtimeSinceStartup >= BATCH_SEND_GUILD_CHAT_INTERVAL)
            {
                ArrayList guildChatContentList = new ArrayList();
                // Takes at most 20 items per batch. With 25 queued, 20 go now and 5 go on a later
                // allowed tick.
                while (mPendingToSendGuidChatContentQueue.Count > 0 && guildChatContentList.Count < BATCH_SEND_CHAT_ITEM_COUNT_MAX)
                {
                    string content = null;
                    // A failed Dequeue adds nothing, and the loop checks Count again before trying
                    // once more.
                    if (mPendingToSendGuidChatContentQueue.Dequeue(out content))
                    {
                        guildChatContentList.Add(content);
                    }
                }
                if (guildChatContentList.Count > 0)
                {
                    LoggerSingleton<AppLogger>.Debug("Batch send {0} guild content items at {1}.", guildChatContentList.Count, Time.realtimeSinceStartup);
                    ShareData.Instance.LocalPlayer.MyChat.SendGuildChat(guildChatContentList);
                    // The timestamp only moves when something was actually sent, so empty clock
                    // ticks do not delay the next message.
                    mLastSendRealtimeSinceStartup = Time.realtimeSinceStartup;
                    if (this.mPendingToSendGuidChatContentQueue.Count > 0)
                    {
                        LoggerSingleton<AppLogger>.Debug("After batch send, left {0} guild content items pending to send in next batch send round.", mPendingToSendGuidChatContentQueue.Count);
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Debug("mPendingToSendGuidChatContentQueue has no pending chat to send");
                    }
                }
                else
                {
                    LoggerSingleton<AppLogger>.Debug("Has no pending chat to send");
                }
            }
            else
            {
                //上次发送至今还没过去指定时长，所以这次就跳过不发了
                float past = Time.realtimeSinceStartup - mLastSendRealtimeSinceStartup;
                LoggerSingleton<AppLogger>.Debug("Time past {0} after last batch send, less then the interval: {1}, just skip it.", past, BATCH_SEND_GUILD_CHAT_INTERVAL);
            }
        }

        public void ForceBatchSendGuildChatOnAppBecameBackground()
        {
            // Uses the same drain as HandleBatchSendGuildChat but with no interval check and
            // without updating mLastSendRealtimeSinceStartup. Items beyond the first 20 stay
            // queued.
            ArrayList guildChatContentList = new ArrayList();
            while (mPendingToSendGuidChatContentQueue.Count > 0 && guildChatContentList.Count < BATCH_SEND_CHAT_ITEM_COUNT_MAX)
            {
                string content = null;
                if (mPendingToSendGuidChatContentQueue.Dequeue(out content))
                {
                    guildChatContentList.Add(content);
                }
            }
            if (guildChatContentList.Count > 0)
            {
                LoggerSingleton<AppLogger>.Debug("ForceBatchSendGuildChatOnAppBecameBackground send {0} guild content items at {1}.", guildChatContentList.Count, Time.realtimeSinceStartup);
                ShareData.Instance.LocalPlayer.MyChat.SendGuildChat(guildChatContentList);
            }
        }
        #endregion

        #region 按钮/输入框 回调
        public void OnButtonGuildSendClick()
        {
            // Focuses the chat input so that submitting it triggers OnGuildUIInputSubmit.
            inputGuild.isSelected = true;
        }

        public void OnGuildUIInputSubmit()
        {
            if (inputGuild.value != null)
            {
                string inputMsg = inputGuild.value;
                // Empty text and the localized placeholder text are not sent. In every case the
                // input is then cleared and deselected.
                if (inputMsg != string.Empty && inputMsg != MyLocalization.GetString("text_chat_presstochat"))
                {
                    // Sensitive words are replaced with '*'. The filtered text is what is
                    // displayed locally and what is queued for sending.
                    inputMsg = SensitiveWordMgr.Instance.Replace(inputMsg, SENSITIVE_REPLACE_STRING, SensitiveWordMgr.SensitiveWordLibraryType.General);
                    GuildChatContent guildChatContent = GuildChatContent.CreateGuildChatContent(ShareData.Instance.LocalPlayer, inputMsg);
                    ShareData.Instance.LocalPlayer.MyChat.GuildChatItemList.Add(guildChatContent);
                    ReceiveGuildChatPush(guildChatContent);
                    // 如果时间管理单例不为空，并且还没有注册“聊天请求发送批处理”时钟的话
                    if (TimeMgr.Instance != null && !TimeMgr.Instance.HasClockBeenRegistered(mHandleBatchSendChatClock))
                    {
                        TimeMgr.Instance.RegisterClock(mHandleBatchSendChatClock);
                    }
                    mPendingToSendGuidChatContentQueue.Enqueue(inputMsg);
                    // Tries to send straight away. Within 5 s of the last batch, the message
                    // instead waits for the clock tick.
                    HandleBatchSendGuildChat();
                }
                inputGuild.value = string.Empty;
                inputGuild.isSelected = false;
            }
        }

        /// <summary>
        /// 请求捐赠按钮点击
        /// </summary>
        public void OnRequestDonationButtonClick()
        {
            // The request dialog only opens after RefreshDonationTime has seen the cooldown reach
            // zero.
            if (canDonation)
            {
                UIDialogManager.Instance.OpenDialog("UIRequestDonation", true, null, true);
            }
        }

        /// <summary>
        /// 关闭自身按钮被点击
        /// </summary>
        public void OnCloseButtonClick() {
            // The chat rows are cleared before Close, so the list starts empty when the screen
            // next opens.
            _mInfiniteListPopulator.Clean();
            Close();
        }

        /// <summary>
        /// 打开公会信息界面
        /// </summary>
        public void OnLookGuildMemberButtonClick()
        {
            //请求公会信息
            GuildUtils.RequesetGuildInfo(ShareData.Instance.LocalPlayer.MyGuild.GuildId
                , CallbackGuildInfoResponse);
        }

        private void CallbackGuildInfoResponse()
        {
            UIDialogManager.Instance.OpenDialog("UIGuildMembers", true);
            RefreshGuildInfo();
        }

        /// <summary>
        /// 打开设置公会信息界面
        /// </summary>
        public void OnSetGuildInfoButtonClick()
        {
            UIDialogManager.Instance.OpenDialog("UIGuildSetting", true);
        }

        public void OnSearchGuildButtonClick()
        {
            // Opens the main guild dialog, then fetches it and switches it to its search-only
            // view.
            UIDialogManager.Instance.OpenDialog("UIGuildMain", true);
            UIGuildMain guildmain = UIDialogManager.Instance.GetDialog("UIGuildMain") as UIGuildMain;
            guildmain.OnShowOnlySearchGuild();
        }

        /// <summary>
        /// 退出公会按钮被点击
        /// </summary>
        public void OnExitGuildButtonClick() {
            // Leaving needs confirmation. OK sends the exit request, and its response clears the
            // local guild and chat data before closing this screen.
            UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, MyLocalization.GetString("text_message_rellay_leave"),
                UIMessageBox.Btn_Sure, OnMessageBoxOKButtonClick);
        }

        private void OnMessageBoxOKButtonClick() {
            GuildUtils.RequestExitGuild(mMyGuild.GuildId, OnRequestExitGuildResponse);
        }

        private void OnRequestExitGuildResponse() {
            // Local guild and chat state are cleared before the screen closes, because both come
            // from the shared player model.
            mMyGuild.Clear();
            mLocalPlayer.MyChat.ClearGuildChat();
            OnCloseButtonClick();
        }

        public void OnBackgroundClick() {
        }

        /// <summary>
        /// 舰船战开启界面
        /// </summary>
        public void OnFriendShipWarButtonClick() {
            // Only shows the localized not-open hint in red. No other action is started.
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_no_open_text"), 
                Vector3.zero, Telnenex.SailCraft.Common.ColorUtils.red,
                true,
                50,
                UILabel.Effect.Shadow, 0.5f, 3f, 1.0f, 300f, true);
        }

        #endregion

        /// <summary>
        /// Maps each grid button to a handler through OnGuildRelateButtonClick. None and any
        /// unknown value do nothing.
        /// </summary>
        public enum GuildRelateButtonType { 
            None,
            Member,
            Setting,
            Search,
            Exit
        }

        /// <summary>
        /// Routes each button type to the matching click handler. For example, Member starts the
        /// guild info request that opens the member dialog.
        /// </summary>
        public void OnGuildRelateButtonClick(GuildRelateButtonType buttonType) {
            switch (buttonType)
            {
                case GuildRelateButtonType.None:
                    break;
                case GuildRelateButtonType.Member:
                    OnLookGuildMemberButtonClick();
                    break;
                case GuildRelateButtonType.Setting:
                OnSetGuildInfoButtonClick();
                break;
                case GuildRelateButtonType.Search:
                OnSearchGuildButtonClick();
                break;
                case GuildRelateButtonType.Exit:
                OnExitGuildButtonClick();
                break;
                default:
                    break;

            }
        }
    }
}
