/*
 * Runs a singleton ranking dialog with two tabs, league players and top guilds, both fed from the
 * TopRankData cache. When the dialog opens it shows a loading indicator, selects the league tab
 * and hooks UICamera click and drag events. When the open animation completes it loads the league
 * tab. Each tab shows cached data at once if its list is non-empty; otherwise it starts a request
 * coroutine whose callback fills the view. Clicking a guild row fetches that guild and opens a
 * guild info dialog on top. Closing unhooks events, clears the cached rank data, stops the
 * countdown timer and coroutines, and hides the loading indicator.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft;
    using Telnenex.SailCraft.Bridge;
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.Logic;
    using Telnenex.SailCraft.Game.Rank;
    using Telnenex.SailCraft.Game.ShipModels;
    using Telnenex.SailCraft.Game.UI.Dialog;
    using Telnenex.SailCraft.Localization;
    using Telnenex.SailCraft.Structs;
    using Telnenex.SailCraft.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class UIRanking : UIDialog
    {
        /// <summary>
        /// Records which tab is current; the toggle handlers and tab openers set it, and only
        /// EnterPlayerRank sets ePlayer.
        /// </summary>
        private Ranking_Type rank_type;
        /// <summary>
        /// The same key is passed to UILoading Show and Hide, so the indicator this dialog shows
        /// can later be hidden by the same key.
        /// </summary>
        public const string UIRANK_LOADING = "uirank_loading";

        private System.Collections.Generic.List<LeagueRankLegendPlayerInfo> mRankingLeagueItemList;
        public UIToggle toggleTabButtonLeague;
        public UIToggle toggleTabButtonGuild;
        public Transform topPlayersTabContent;
        public Transform topGuildsTabContent;
        public GameObject scrollViewTopPlayersGO;
        public GameObject scrollViewTopGuildsGO;
        public UISuperScrollViewImpl topGuildsScrollViewImpl;

        public GameObject nowNoGuildText;
        public GameObject nowNoLeagueRank;

        /// <summary>
        /// Stays true until league data has been applied, and Exit refuses to close while it is
        /// true; OnDialogClose sets it back to true so each opening waits for data again.
        /// </summary>
        private bool IsinAnimation = true;

        #region static
        private static UIRanking mInstance;

        public static UIRanking Instance
        {
            get
            {
                return mInstance;
            }
        }

        public static bool IsActive
        {
            get
            {
                // Checks both that an instance exists and that its object is active in the
                // hierarchy, so a destroyed or hidden dialog reports false.
                return mInstance != null && mInstance.gameObject.activeInHierarchy;
            }
        }
        #endregion

        private PlayerModel LocalPlayer
        {
            get
            {
                return ShareData.Instance.LocalPlayer;
            }
        }

        void Awake()
        {
            // The league panel starts fully transparent; it only becomes visible after the delayed
            // fade in RefreshTopPlayersScrollViewRoutine.
            SetleagueContentAlpha(0);

            // Guild scroll delegates are wired before ResetContentState, which calls
            // RefreshScrollView on the same scroll view.
            InitGuild();

            ResetContentState();

            // The static instance is set here and cleared in OnDestroy, so Instance is null before
            // Awake and after destruction.
            mInstance = this;
        }

        void OnDestroy()
        {
            mInstance = null;
        }

        private void SetleagueContentAlpha(int alpha)
        {
            scrollViewTopPlayersGO.GetComponent<UIPanel>().alpha = alpha;
        }

        public override void OnDialogOpen()
        {
            // The indicator is hidden once league rows fade in, once guild data arrives, or on
            // close.
            UILoading.Instance.Show(UIRanking.UIRANK_LOADING);

            base.OnDialogOpen();

            toggleTabButtonLeague.value = true;
            rank_type = Ranking_Type.eLeague;

            // These subscriptions are removed in OnDialogClose and are also dropped while the
            // guild info dialog is open.
            UICamera.onClick += OnCustomClick;
            UICamera.onDragStart += OnCustomDrag;
        }

        protected override void OnBackPressed()
        {
            // Back is ignored until the dialog has reached the opened state.
            if (cycle != UICycle.Openned)
                return;

            Exit();
        }

        public override void OnOpenAnimation(VoidDelegate onOpenAnimationCompleted)
        {
            // League content stays hidden during the animation; the data loads only in the
            // completion callback, and the caller's callback runs after that.
            SetleagueContentAlpha(0);

            base.OnOpenAnimation(() =>
            {
                ReloadTabTopPlayersContent();

                if (onOpenAnimationCompleted != null)
                {
                    onOpenAnimationCompleted();
                }
            });
        }

        public override void OnDialogClose()
        {
            UICamera.onClick -= OnCustomClick;
            UICamera.onDragStart -= OnCustomDrag;
            IsinAnimation = true;
            // Closes the personal pop menu on close, as drag starts also do while the dialog is
            // open.
            UIPopMenu_Personal.Close();

            // Clearing the cache makes the next opening request fresh lists instead of reusing
            // these.
            ResetData();

            SetleagueContentAlpha(0);

            // Stops the legend countdown that RefreshTopPlayersRankList added.
            TimeMgr.Instance.RemoveTimer(this.CountDownLegendaryLeagueDuration);
            UILoading.Instance.Hide(UIRanking.UIRANK_LOADING);
            UIPopMessage.Close();
            // Stops request and fade coroutines started on this component, so their refresh
            // callbacks cannot run after closing.
            StopAllCoroutines();

            base.OnDialogClose();
        }

        private void ResetContentState()
        {
            // A count of 0 empties the guild list, and both tab roots are hidden; the tab that
            // opens next turns its own root back on.
            topGuildsScrollViewImpl.RefreshScrollView(0, true);
            topPlayersTabContent.gameObject.SetActive(false);
            topGuildsTabContent.gameObject.SetActive(false);
        }

        private void ReloadTabTopPlayersContent()
        {
            SetleagueContentAlpha(0);
            ResetContentState();
            OpenTopPlayersTab();
        }

        private void ReloadTabTopGuildsContent()
        {
            ResetContentState();
            OpenTopGuildsTab();
        }

        public void OnTabLeagueToggled()
        {
            rank_type = Ranking_Type.eLeague;
            // Toggle callbacks fire both when a tab turns on and when it turns off; only the
            // toggle that raised the event and is now on reloads content.
            if (UIToggle.current != null &&
              UIToggle.current == toggleTabButtonLeague &&
              toggleTabButtonLeague.value)
            {
                ReloadTabTopPlayersContent();
            }
        }

        public void OnTabGuildToggled()
        {
            AppLogger.Info("Enter Guild Toggled");
            rank_type = Ranking_Type.eGuild;
            if (UIToggle.current != null &&
               UIToggle.current == toggleTabButtonGuild &&
               toggleTabButtonGuild.value)
            {
                ReloadTabTopGuildsContent();
            }
        }

        private void GetMyFriendslist()
        {
            // Requests the friend list only when it has not been loaded yet, with no callback.
            if (LocalPlayer.MyFriend.Friends == null)
            {
                LocalPlayer.MyFriend.RequestFriendsList(null);
            }

        }

        public void SetTabState(Transform tran, bool flag)
        {
            var toggle = tran.GetComponent<UIToggle>();
            toggle.value = flag;
        }

        public bool GetTabState(Transform tran)
        {
            var toggle = tran.GetComponent<UIToggle>();
            return toggle.value;
        }

        private void EnterPlayerRank()
        {
            rank_type = Ranking_Type.ePlayer;
        }

        private TopRankData RankData
        {
            get
            {
                return TopRankData.Instance;
            }
        }

        public static void SetitembgFormyself(Transform item, bool Ismyself = false)
        {
            if (item != null)
            {
                UISprite sprite = item.GetComponent<UISprite>();
                if (sprite != null)
                {
                    // UIUtils chooses the background sprite name from whether the row belongs to
                    // the local player.
                    string selfBgSpriteName = UIUtils.GetIsSelectSelfBgSpriteName(Ismyself);
                    sprite.spriteName = selfBgSpriteName;
                }
            }
        }

        public const string GuildBackgroundSpriteName = "background_none_guild";

        public const string Sprite_First = "img_gold";
        public const string Sprite_Second = "img_silver";
        public const string Sprite_Thirdly = "img_copper";
        public static void SetrankSprite(UISprite rankSprite, int rankNum)
        {
            rankSprite.gameObject.SetActive(true);
            if (rankNum == 1)
            {
                rankSprite.spriteName = Sprite_First;
            }
            else if (rankNum == 2)
            {
                rankSprite.spriteName = Sprite_Second;
            }
            else if (rankNum == 3)
            {
                rankSprite.spriteName = Sprite_Thirdly;
            }
            else
            {
                rankSprite.gameObject.SetActive(false);
            }

        }

        private void ResetTopRankData()
        {
            RankData.ClearData();
        }

        private void OpenTopPlayersTab()
        {
            // Both this and OnTabLeagueToggled set the league type, so it is correct even when the
            // tab is loaded from the open animation.
            rank_type = Ranking_Type.eLeague;
            StartCoroutine(OpenTopPlayersTabRoutine());
        }

        public IEnumerator OpenTopPlayersTabRoutine()
        {
            // A non-empty cached list is shown directly; a null or empty one triggers the request,
            // which calls RefreshTopPlayersRankList when done while this routine waits on it.
            if (RankData.GetLeagueRankPlayerList() != null &&
                RankData.GetLeagueRankPlayerList().Count != 0)
            {
                RefreshTopPlayersRankList();
            }
            else
            {
                yield return StartCoroutine(RankData.RequestLeagueRankInfo(RefreshTopPlayersRankList));
            }
        }

        IEnumerator RefreshTopPlayersScrollViewRoutine()
        {
            List<InfiniteListDataBase> mInsLeagueList = RankData.GetInsLeagueRankItemInfo();

            scrollViewTopPlayersGO.SetActive(true);

            SetleagueContentAlpha(0);

            // Only the first refresh after a reset turns the tab root on and hides the
            // no-league-rank object; later refreshes leave them as they are.
            if (!topPlayersTabContent.gameObject.activeSelf)
            {
                topPlayersTabContent.gameObject.SetActive(true);
                nowNoLeagueRank.gameObject.SetActive(false);
            }

            // An empty or null list leaves the populator untouched rather than initialising it
            // with no rows.
            if (mInsLeagueList != null && mInsLeagueList.Count > 0)
            {
                scrollViewTopPlayersGO.GetComponent<UIInfiniteListPopulator>().InitTableView(mInsLeagueList.ToArray(), 0, false);
            }

            scrollViewTopPlayersGO.GetComponent<UIPanel>().Refresh();

            // Content stays at alpha 0 for 0.3 seconds after the panel refresh, then becomes
            // visible and the loading indicator is hidden.
            yield return new WaitForSeconds(0.3f);

            SetleagueContentAlpha(1);

            UILoading.Instance.Hide(UIRanking.UIRANK_LOADING);
        }

        private void RefreshTopPlayersRankList()
        {
            // From here on Exit is allowed to close the dialog.
            IsinAnimation = false;
            StartCoroutine(RefreshTopPlayersScrollViewRoutine());

            // Each call registers the countdown with TimeMgr; OnDialogClose removes it.
            TimeMgr.Instance.AddTimer(CountDownLegendaryLeagueDuration);
        }

        private void CountDownLegendaryLeagueDuration()
        {
            // Each timer tick lowers the static legendTime by one; the tick interval comes from
            // TimeMgr.
            LeagueRankInfo.legendTime--;
        }

        private void InitGuild()
        {
            topGuildsScrollViewImpl._onInitializeItemDelegate = this.InitTopGuildScrollItem;
            topGuildsScrollViewImpl._onClickItemDelegate = this.OnClickGuildScrollItem;
        }

        public void OpenTopGuildsTab()
        {
            rank_type = Ranking_Type.eGuild;
            // Same cache-or-request pattern as the league tab, except that the loading indicator
            // is shown only on the request path and hidden by RefreshTopGuildsScrollView.
            if (RankData.GetTopGuildList() != null &&
                RankData.GetTopGuildList().Count != 0)
            {
                RefreshTopGuildsScrollView();
            }
            else
            {
                UILoading.Instance.Show(UIRanking.UIRANK_LOADING);
                StartCoroutine(RankData.RequestTopGuildList(RefreshTopGuildsScrollView));
            }
        }

        void RefreshTopGuildsScrollView()
        {
            UILoading.Instance.Hide(UIRanking.UIRANK_LOADING);

            List<TopGuild> topGuilds = RankData.GetTopGuildList();

            // A non-empty list shows the scroll view with one row per guild; an empty list shows
            // nowNoGuildText and deactivates the scroll view and its panel.
            if (topGuilds.Count > 0)
            {
                if (nowNoGuildText.activeSelf)
                {
                    nowNoGuildText.SetActive(false);
                }

                if (!topGuildsTabContent.gameObject.activeSelf)
                {
                    topGuildsTabContent.gameObject.SetActive(true);
                }

                if (!scrollViewTopGuildsGO.activeSelf)
                {
                    scrollViewTopGuildsGO.SetActive(true);
                    // The panel is re-enabled because the empty-list branch disables it.
                    scrollViewTopGuildsGO.GetComponent<UIPanel>().enabled = true;
                }

                // The scroll view then asks InitTopGuildScrollItem to fill each visible row by
                // index.
                topGuildsScrollViewImpl.RefreshScrollView(topGuilds.Count, true);
            }
            else
            {
                if (!topGuildsTabContent.gameObject.activeSelf)
                {
                    topGuildsTabContent.gameObject.SetActive(true);
                }

                if (!nowNoGuildText.activeSelf)
                {
                    nowNoGuildText.SetActive(true);
                }

                if (scrollViewTopGuildsGO.activeSelf)
                {
                    scrollViewTopGuildsGO.SetActive(false);
                    scrollViewTopGuildsGO.GetComponent<UIPanel>().enabled = false;
                }
            }
        }

        private void InitTopGuildScrollItem(GameObject go, int finalIndex)
        {
            List<TopGuild> topGuilds = RankData.GetTopGuildList();
            // Indices outside the current list are ignored, so a row whose index no longer matches
            // the list stays unchanged.
            if (finalIndex < 0 || finalIndex >= topGuilds.Count)
            {
                return;
            }

            this.UpdateTopGuildScrollItem(go.transform, topGuilds[finalIndex]);
        }

        private void UpdateTopGuildScrollItem(Transform item, TopGuild guildInfo)
        {
            var rankingGuildItem = item.GetComponent<UIRankingGuildItem>();
            rankingGuildItem.rankLevel.text = guildInfo.rank.ToString();
            // The same rank value drives both the label and the medal sprite, so only ranks 1 to 3
            // show a medal.
            SetrankSprite(rankingGuildItem.rankLevelBG, guildInfo.rank);
            rankingGuildItem.guildName.text = guildInfo.guildName;
            rankingGuildItem.medalCount.text = guildInfo.guildMedal.ToString();
            // Shows members as current over capacity, for example 12 and 30 give 12/30.
            rankingGuildItem.memberCount.text = guildInfo.num.ToString() + "/" + guildInfo.totalNum.ToString();

            // The guild emblem is built from three stacked sprites named by the guild symbol.
            rankingGuildItem.spriteGuildIconBg.spriteName = guildInfo.guildSymbol.background;
            rankingGuildItem.spriteGuildIconShade.spriteName = guildInfo.guildSymbol.shade;
            rankingGuildItem.spriteGuildIconPattern.spriteName = guildInfo.guildSymbol.pattern;

            // The local player's own guild is shown in green; both branches set the colour so a
            // row never keeps a colour from earlier data.
            if (LocalPlayer != null && LocalPlayer.MyGuild.GuildId == guildInfo.guildId)
            {
                rankingGuildItem.guildName.color = ColorUtils.green;
            }
            else
            {
                rankingGuildItem.guildName.color = Color.white;
            }
        }

        private void OnClickGuildScrollItem(GameObject go, int finalIndex)
        {
            List<TopGuild> topGuilds = RankData.GetTopGuildList();
            if (finalIndex < 0 || finalIndex >= topGuilds.Count)
            {
                return;
            }

            TopGuild topguild = topGuilds[finalIndex];

            // The request is asynchronous; OnRequestGuildResponse handles the result.
            GuildUtils.RequestGuild(topguild.guildId, OnRequestGuildResponse);
        }

        private void OnRequestGuildResponse(Guild guild)
        {
            // A null guild result opens nothing and keeps the click and drag hooks in place.
            if (guild != null)
            {
                // Click and drag hooks are removed while the guild info dialog is on top;
                // OnPersonGuildClosed restores them.
                UICamera.onClick -= OnCustomClick;
                UICamera.onDragStart -= OnCustomDrag;
                UIDialogManager.Instance.OpenDialog("UIPersonGuildInfo", true, null, new object[] { guild });
                var dialog = UIDialogManager.Instance.GetDialog("UIPersonGuildInfo");
                dialog.onDialogClosed += OnPersonGuildClosed;
            }
        }

        private void OnPersonGuildClosed()
        {
            // Hooks are restored only if this dialog is still active; if it closed meanwhile,
            // OnDialogClose has already removed them.
            if (gameObject.activeSelf)
            {
                UICamera.onClick += OnCustomClick;
                UICamera.onDragStart += OnCustomDrag;
            }

            var dialog = UIDialogManager.Instance.GetDialog("UIPersonGuildInfo");
            // The handler detaches itself, so opening guild info again does not stack handlers.
            dialog.onDialogClosed -= OnPersonGuildClosed;
        }

        private void AddFriendResponse(MELVITIA.Neton.NetonTalk talk)
        {
            // Reads the server reply to a friend request: ret -505 shows the already-sent message,
            // and a data flag of 0 shows the sent message and reports the request's bob value to
            // SDKBridge.
            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();
            System.Collections.Hashtable payload = responseMsg.GetPayloadHashtable();

            if (Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -505)
            {
                string str = MyLocalization.GetString("text_youhavesendalready_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, str, UIMessageBox.Btn_Sure);
                return;
            }

            var data = payload["data"] as Hashtable;
            // A reply without a data table or without a flag shows nothing.
            if (data != null && data.Contains("flag"))
            {
                var flag = Telnenex.SailCraft.Utils.Utils.LoadInt(data, "flag");

                if (flag == 0)
                {
                    string str = MyLocalization.GetString("text_requestbesent");
                    UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, str, UIMessageBox.Btn_Sure);

                    var requestPara = talk.GetRequestMsg().GetPayloadHashtable();
                    var bob = Telnenex.SailCraft.Utils.Utils.LoadInt(requestPara, "bob");
                    SDKBridge.Instance.OnEventFriendApply(bob);
                }
            }
        }

        private void ResetData()
        {
            ResetTopRankData();
        }

        void Exit()
        {
            // Back is ignored until league data has arrived; the cache is also cleared again in
            // OnDialogClose.
            if (!IsinAnimation)
            {
                Close();
                ResetData();
            }
        }

        public void Back()
        {
            Exit();
        }

        private void OnCustomClick(GameObject go)
        {
            if (go == null) return;
            Transform pNode = go.transform.parent;
            if (pNode == null)
                return;

            if (NGUITools.IsChild(UIPopMenu_Personal.Instance.transform, go.transform))
                return;
        }

        private void OnCustomDrag(GameObject go)
        {
            // Any drag start closes the personal pop menu.
            UIPopMenu_Personal.Close();
        }
    }

}
