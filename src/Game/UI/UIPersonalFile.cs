/*
 * Shows a player profile dialog for either the local player or another player, with level and
 * experience progress, best league results, guild badge, battle statistics and actions such as
 * adding a friend, inviting to a guild, visiting a fleet, renaming and opening guild screens. The
 * static ViewPlayer methods open the dialog, and OnInit takes the viewed PlayerModel from the open
 * parameters. OnDialogOpen then subscribes to player and guild events and builds the whole view
 * through RefreshUserInfoUI, which first runs OnShowPerson to pick the self or other-player
 * layout. Each of those events later re-runs that same refresh, and OnDialogClose removes the
 * handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// The dialog reads the viewed player through ViewedPlayer, while guild, friend and rename
    /// permissions are always checked against ShareData.Instance.LocalPlayer.
    /// </summary>
    public class UIPersonalFile : Dialog.UIDialog
    {
        #region Inspector Variables
        [Space(5)]
        [SerializeField]
        private UILabel labelPlayerName;

        [SerializeField]
        private UILabel labelPlayerId;

        [Space(5)]
        [SerializeField]
        private UILabel labelPlayerLevel;

        [SerializeField]
        private UILabel labelNextLevelExp;

        [SerializeField]
        private UILabel labelExpText;

        [SerializeField]
        private UISlider sliderExp;

		[SerializeField]
		private UITrophyCtrl trophyCtrl;

        //Guild
        [Space(5)]
        public UISprite spriteGuildIconBg;
        public UISprite spriteGuildIconShade;
        public UISprite spriteGuildIconPattern;

        [SerializeField]
        private UILabel labelGuildName;

        [SerializeField]
        private UILabel labelGuildPosition;

        [Space(5)]
        [SerializeField]
        private UILabel labelOnlineVictoryCount;

        [SerializeField]
        private UILabel labelMaxComboCount;

        [SerializeField]
        private UILabel labelTrophyCount;


        [Space(5)]
        [SerializeField]
        private GameObject guild;

        [SerializeField]
        private UISprite spriteChangeName;

        [SerializeField]
        private GameObject personContenr;

        [SerializeField]
        private UISprite spriteVisit;

        [SerializeField]
        private GameObject expContenr;

        [SerializeField]
        private Transform buttonAddFriend;

        [SerializeField]
        private UISprite buttonInviteGuild;

        [SerializeField]
        private Transform spriteFriend;

        public GameObject containerTop;

        public GameObject containerCenter;

        public GameObject containerBottom;
        #endregion

        #region UI Stats
        public UILabel labelWinningStreak;

        public UILabel labelCollectBattleShip;

        public UILabel LabelHeroHonour;

        public UILabel labelDonateCount;

        public GameObject buttonLengendLeagueInfo;

        #region league info
        public UISprite spriteBestLeagueLevelIcon;
        public UILabel labelBestLeagueLevel;

        public UILabel labelEnterLegendaryCount;

        public UILabel labelBestLegendaryRank;

        public UILabel labelNone;
        #endregion

		public UISprite spriteBestMedalIcon;

		public UILabel labelNoneBestLeague;

		/// <summary>
		/// Background sprite for the guild badge when the viewed player has no guild; the shade and
		/// pattern layers are hidden in that case.
		/// </summary>
		private string guildBackgroundSpriteName = "background_none_guild_solid";
        #endregion

        #region None Inspector Variable
        /// <summary>
        /// 是否显示改名按钮
        /// </summary>
        private bool mDisplayChangeName;

		/// <summary>
		/// Sprite names for the best medal icon: the league medal when the player has entered the
		/// legend league at least once, the plain medal otherwise.
		/// </summary>
		private const string leagueTrophy = "img_league_medal";
		private const string defaultTrophy = "img_medal";
        #endregion

        #region None Iinspector Property
        /// <summary>
        /// 被浏览的Player
        /// </summary>
        PlayerModel ViewedPlayer
        {
            get
            {
                return mViewedPlayer;
            }
        }
        #endregion

        #region Mono Life Time
        PlayerModel mViewedPlayer;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so other UI can reach the live dialog; it is null
        /// whenever no instance exists.
        /// </summary>
        private static UIPersonalFile mInstance;
        public static UIPersonalFile Instance
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// True only when an instance exists and its GameObject is active in the scene hierarchy,
        /// so a loaded but hidden dialog counts as not active.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return mInstance != null && mInstance.gameObject.activeInHierarchy;
            }
        }

        // Use this for initialization
        void Awake()
        {
            mInstance = this;
        }

        void OnDestroy()
        {
            mInstance = null;
        }

        /// <summary>
        /// The first open parameter must be the PlayerModel to show, and the cast throws if it is
        /// something else. With no parameters the dialog reports failure and base.OnInit is never
        /// called.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param.Length > 0) {
                mViewedPlayer = (PlayerModel)param [0];
                return base.OnInit();
            }
            return false;
        }

        public override void OnDialogOpen ()
        {
            // Listeners are registered before the first refresh, so any info change fired after
            // this point re-runs RefreshUserInfoUI.
            base.OnDialogOpen ();
            RegisterPlayerInfoChangedDelegate ();
            RefreshUserInfoUI ();
            RegisterGuildPositionChanged();
            RegisterQuitGuild();
            RefreshButtonChangeNamePlayDoTween ();
			// Every UI click reaches OnCustomClick while the dialog is open, and OnDialogClose
			// removes the subscription again.
			UICamera.onClick += this.OnCustomClick;
        }

		public void RefreshButtonChangeNamePlayDoTween()
		{
			// The price comes from the local player even when someone else is viewed. A price of 0
			// plays the arrow animation on the rename button, and any other value stops it.
			int changeNamePrice = ShareData.Instance.LocalPlayer.ChangeNamePrice;
			if(changeNamePrice==0)
			{
				ShipUtils.PlayDoTweenShipUpgradeArrowAnimation(spriteChangeName.gameObject);
			}
			else
			{
				StopButtonChangeNamePlayDoTween();
			}
		}
		public void StopButtonChangeNamePlayDoTween()
		{
			ShipUtils.StopDoTweenShipUpgradeArrowAnimation(spriteChangeName.gameObject);
		}

        /// <summary>
        /// 监听工会成员的职位变化事件，并注册事件处理函数
        /// </summary>
        void RegisterGuildPositionChanged()
        {
            PlayerModel localPlayer = ShareData.Instance.LocalPlayer;
            // Removing before adding keeps exactly one subscription, so opening the dialog twice
            // does not make each guild event refresh the view twice.
            localPlayer.OnGuildMemberTypeChanged -= RefreshUIInfo;
            localPlayer.OnGuildMemberTypeChanged += RefreshUIInfo;
            localPlayer.OnGuildMemberEnterOrExitGuildChange-=RefreshUserInfoUI;
            localPlayer.OnGuildMemberEnterOrExitGuildChange+=RefreshUserInfoUI;
        }

        void UnRegisterGuildPositionChanged()
        {
            PlayerModel localPlayer = ShareData.Instance.LocalPlayer;
            localPlayer.OnGuildMemberTypeChanged -= RefreshUIInfo;
              localPlayer.OnGuildMemberEnterOrExitGuildChange-=RefreshUserInfoUI;
        }

        void RegisterQuitGuild()
        {

        }

        /// <summary>
        /// Adapter that lets the guild member type event, which carries a notification, trigger the
        /// parameterless full refresh; the notification itself is ignored.
        /// </summary>
        void RefreshUIInfo(Game.GuildChat.GuildChatNotification guildChatNotification)
        {
            RefreshUserInfoUI();
        }

        public override void OnDialogClose ()
        {
            base.OnDialogClose ();
            UnregisterPlayerInfoChangedDelegate ();
            UnRegisterGuildPositionChanged();
			UICamera.onClick -= this.OnCustomClick;
			// Closing any open pop message here keeps a tooltip opened from this dialog from
			// outliving it.
			UIPopMessage.Close ();
        }
		//如果UIPopMessage已打开，则点击关闭UIPopMessage
		void OnCustomClick(GameObject go)
		{
			// Any click while the pop message is open closes it, so the legend league tooltip goes
			// away on the next tap anywhere.
			if(UIPopMessage.Instance.IsOpen)
			{
				UIPopMessage.Close ();
			}
		}
        #endregion

        /// <summary>
        /// 注监听被浏览的Player的 OnUserInfoChanged 事件
        /// </summary>
        void RegisterPlayerInfoChangedDelegate()
        {
            // Same remove-then-add pattern as the guild events. Because the handler is attached to
            // the viewed player, UnregisterPlayerInfoChangedDelegate must run while mViewedPlayer
            // still refers to the same model.
            ViewedPlayer.OnUserInfoChanged -= OnPlayerInfoChanged;
            ViewedPlayer.OnUserInfoChanged += OnPlayerInfoChanged;
        }

        /// <summary>
        /// 反注监听被浏览的Player的 OnUserInfoChanged 事件
        /// </summary>
        void UnregisterPlayerInfoChangedDelegate()
        {
            ViewedPlayer.OnUserInfoChanged -= OnPlayerInfoChanged;
        }

        /// <summary>
        /// 被浏览的Player的 OnUserInfoChanged 事件处理函数
        /// </summary>
        void OnPlayerInfoChanged()
        {
            RefreshUserInfoUI();
        }

        /// <summary>
        /// 显示个人UI
        /// </summary>
        void OnShowPerson()
        {
            // Both containers are hidden first, so each branch below only has to switch on the
            // parts it needs.
            personContenr.gameObject.SetActive(false);
            expContenr.gameObject.SetActive(false);
            if (ViewedPlayer != null)
            {
                if (ViewedPlayer.Uin != ShareData.Instance.LocalPlayer.Uin)
                {
                    personContenr.gameObject.SetActive(true);
                    //is not local onself
                    if (this.spriteChangeName.gameObject.activeSelf)
                    {
                        this.spriteChangeName.gameObject.SetActive(false);
                    }
                    // The visit button is hidden when the visit screen is already open, which
                    // keeps a visit from being launched from inside a visit.
                    if(UIVisit .IsOpen )
                    {
                        this.spriteVisit .gameObject.SetActive(false);
                    }
                    else
                    {
                        this.spriteVisit.gameObject.SetActive(true);
                    }
                    expContenr.gameObject.SetActive(false);

                    
                }
                else
                {
                    //is self ,show the user info
                    if (!this.spriteChangeName.gameObject.activeSelf)
                    {
                        this.spriteChangeName.gameObject.SetActive(true);
                    }
                    personContenr.gameObject.SetActive(false);
                    expContenr.gameObject.SetActive(true);
                  
                }
                //绑定或者解除绑定
                if (ShareData.Instance.LocalPlayer.MyFriend.IsMyFriend(ViewedPlayer.Uin))
                {
                    // A player who is already a friend gets the friend mark instead of the add
                    // button; for example, viewing your own profile still goes through this check
                    // with your own Uin.
                    this.buttonAddFriend.gameObject.SetActive(false);
                    this.spriteFriend.gameObject.SetActive(true);
                }
                else
                {
                    this.buttonAddFriend.gameObject.SetActive(true);
                    this.spriteFriend.gameObject.SetActive(false);
                }
                //邀请入会
                if (ShareData.Instance.LocalPlayer.MyGuild.guildId == null || ShareData.Instance.LocalPlayer.FleetModel.GuildShipModel.IsLock)
                {
                    // No invite button when the local player has no guild id or their guild ship
                    // is still locked.
                    this.buttonInviteGuild.gameObject.SetActive(false);
                }
                else
                {
                    // An officer gets an active invite button, while a normal member sees it
                    // greyed. In both cases it appears only when CanInvitePlayerToJoinMyGuild
                    // allows this player.
                    if (GuildUtils.IsNotNormalMemberInMyGuild())
                    {
                        if (GuildUtils.CanInvitePlayerToJoinMyGuild(mViewedPlayer))
                        {
                            buttonInviteGuild.gameObject.SetActive(true);
                            buttonInviteGuild.grey = false;
                        }
                        else
                        {
                            this.buttonInviteGuild.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (GuildUtils.CanInvitePlayerToJoinMyGuild(mViewedPlayer))
                        {
                            this.buttonInviteGuild.gameObject.SetActive(true);
                            buttonInviteGuild.grey = true;
                        }
                        else
                        {
                            this.buttonInviteGuild.gameObject.SetActive(false);
                        }
                    }
                }
            
           
            }
        }

        public void OnButtonInviteGuildClick()
        {
            // The rank check is repeated on click because the greyed button can still be pressed;
            // normal members get a hint text and no request is sent.
            if (GuildUtils.IsNotNormalMemberInMyGuild())
            {
                GuildUtils.RequestPlayerJoinMyGuild(mViewedPlayer.Uin, CallbackInviteResponse);
                return;
            }
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_popmessage_onlyeldercaninvite", true));
        }

        private void CallbackInviteResponse()
        {
           string informmessage = MyLocalization.GetString("text_requestbesent", true);
           string tocttitle = MyLocalization.GetString("text_reminder", true);
                            UIMessageBox.Instance.Show (tocttitle, informmessage, UIMessageBox.Btn_Sure);
        }

        /// <summary>
        /// 按钮加入我的好友
        /// </summary>
        public void OnButtonAddFriendClick()
        {
            // The count is compared with >=, so with a limit of 50 and 50 friends the request is
            // blocked and only the friend-count message is shown.
            if(ShareData.Instance.LocalPlayer.FriendUinHashSet .Count >= SailCraftGlobalConfig.Instance .friendsCountLimit)
            {
                string content=MyLocalization .GetString ("text_friendnum_des",true);
				UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure);
            }
            else
            {
                // The request carries the common params plus the invite type and the target Uin
                // under "bob", and AddFriendResponse handles the reply.
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("type", "invite");
                payload.Add("bob", ViewedPlayer.Uin);
                NetonMsgFriend netonMsg = new NetonMsgFriend(payload);
                NetonUtils.SendNetonMsg(netonMsg, AddFriendResponse);
            }
            
        }

        private void AddFriendResponse(NetonTalk talk)
        {
			NetonMsg netonMsg = talk.GetResponseMsg();
			Hashtable payload = netonMsg.GetPayloadHashtable();
			// Each listed negative "ret" code shows its own localized message, three as alert
			// boxes and two as fading hints. Any other code falls through to the "data" block.
			if (Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -501) 
			{
                string content=MyLocalization .GetString ("text_nogameplayer_des",true);
				UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure);
            }
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -503)
            {
                string content = MyLocalization.GetString("text_youarefriend_des",true);
				UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure);
            }
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -505)
            {
                string content = MyLocalization.GetString("text_youhavesendalready_des",true);
				UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure);
            }
            else if (Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -507)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_friendapply_otherfriends_limit",true),ViewedPlayer .Name));
            }
            else if(Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "ret") == -506)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_friendnum_des",true));
            }
			else 
			{
				// With a "data" table, flag 0 shows the request-sent notice, and both flag -1 and
				// a missing flag show the player-not-found alert. Other flag values or a missing
				// table show nothing.
				Hashtable data = payload ["data"] as Hashtable;
				if (data != null)
				{
					
					if (data.Contains ("flag"))
					{
						if (Telnenex.SailCraft.Utils.Utils.LoadInt (data, "flag")==0)
						{
						
							string informmessage = MyLocalization .GetString ("text_requestbesent",true);
							string tocktitle= MyLocalization .GetString ("text_reminder",true);
							UIMessageBox.Instance.Show (tocktitle, informmessage, UIMessageBox.Btn_Sure);
						}
						else if (Telnenex.SailCraft.Utils.Utils.LoadInt (data, "flag")== -1) //未找到玩家
						{
							string informmessage =MyLocalization .GetString ("text_nogameplayer_des",true);
							UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, informmessage, UIMessageBox.Btn_Sure);
						}
					}
					else 
					{
						string informmessage =MyLocalization .GetString ("text_nogameplayer_des",true);
						UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, informmessage, UIMessageBox.Btn_Sure);
					}
					
					
				
				}
				
			}
        }



        /// <summary>
        /// 按钮浏览好友船队出现在UIPersonalFile和UIvisit中
        /// </summary>
        public void OnButtonVisitClick()
        {
	        // All dialogs, this one included, are closed before the visit screen opens. A Uin of 0
	        // skips the visit and leaves nothing open.
	        UIDialogManager.Instance.CloseAllDialog ();
	        if (ViewedPlayer.Uin != 0) {
		        UIVisit.OpenUIVisit (ViewedPlayer.Uin);
	        }
        }

        /// <summary>
        /// 刷新User Info UI
        /// </summary>
        public void RefreshUserInfoUI()
        {
            // The layout is chosen before any field is filled in, so the self or other-player
            // containers are already right when the labels below get their values.
            OnShowPerson();
            PlayerModel playerInfo = ViewedPlayer;
            //Legendary League
			if(playerInfo.BestLeagueLevel!=0)
			{
				// When BestLeagueLevel is nonzero but GetLeagueData returns null, none of the
				// league widgets are touched and they keep their previous state.
				Telnenex.SailCraft.Game.League.LeagueModel bestleagueModel=playerInfo.MyLeagueAndChestModelMgr.GetLeagueData(playerInfo.BestLeagueLevel);
				if(bestleagueModel!=null)
				{
					spriteBestLeagueLevelIcon.spriteName=bestleagueModel.Protype.IconSmall;
					spriteBestLeagueLevelIcon.gameObject.SetActive(true);
					labelNoneBestLeague.gameObject.SetActive(false);
					// From best league level 22 upward the grade number is hidden and only the
					// icon is shown.
					if(playerInfo.BestLeagueLevel>=22)
					{
						labelBestLeagueLevel.gameObject.SetActive(false);
					}
					else
					{
						labelBestLeagueLevel.gameObject.SetActive(true);
						labelBestLeagueLevel.text=bestleagueModel.Protype.LeagueDisplayGrade.ToString();
					}
				}
			}

			else
			{
				spriteBestLeagueLevelIcon.gameObject.SetActive(false);
				labelNoneBestLeague.gameObject.SetActive(true);
			}
			
            labelEnterLegendaryCount.text = playerInfo.EnterLegendLeagueTimes.ToString();
            labelBestLegendaryRank.text = playerInfo.BestLegendLeagueRank.ToString();
			// The medal icon is shown only after at least one legend league entry; with zero
			// entries it is hidden and its sprite is reset to the plain medal.
			if(playerInfo.EnterLegendLeagueTimes>0)
			{
				spriteBestMedalIcon.gameObject.SetActive(true);
				spriteBestMedalIcon.spriteName=leagueTrophy;
			}
			else
			{
				spriteBestMedalIcon.gameObject.SetActive(false);
				spriteBestMedalIcon.spriteName=defaultTrophy;
			}


            labelPlayerName.text = playerInfo.Name;
            labelPlayerId.text = playerInfo.Uin.ToString();
            labelPlayerLevel.text = playerInfo.Level.ToString();

            //set Exp
            int highetLevel = Db.DataBase.Instance.GetHighestLevel();
            if (playerInfo.Level < highetLevel)
            {
                labelExpText.text = MyLocalization.GetString("text_upgradenextleve_des", true);
                labelExpText.color = new Color(0.6705882f, 0.7607843f, 0.772549f, 1);
                // Progress is the experience gained since the start of the current level over the
                // experience that level needs. With a level-start total of 100, a level cost of 50
                // and Exp 125, the bar is 0.5 and the label reads "25/50". The 1.0f factor keeps
                // integer inputs from truncating to 0.
                sliderExp.value = (playerInfo.Exp - Db.DataBase.Instance.GetExpSumAtLevel(playerInfo.Level)) * 1.0f / Db.DataBase.Instance.GetExpDelta(playerInfo.Level, playerInfo.Level + 1);
                labelNextLevelExp.gameObject.SetActive(true);
                labelNextLevelExp.text = playerInfo.Exp - Db.DataBase.Instance.GetExpSumAtLevel(playerInfo.Level) + "/" + Db.DataBase.Instance.GetExpDelta(playerInfo.Level, playerInfo.Level + 1);
            }
            else
            {
                // At or above the highest level in the database the bar is pinned full and the
                // next-level label is hidden.
                labelExpText.text = string.Format(MyLocalization.GetString("text_max_level", true));
                sliderExp.value = 1;
                labelNextLevelExp.gameObject.SetActive(false);
            }

            //Guild
            if (!string.IsNullOrEmpty(playerInfo.MyGuild.GuildId))
            {
                // With a guild id, all three badge layers come from the guild symbol and the
                // member position is shown as text.
                spriteGuildIconShade.gameObject.SetActive(true);
                spriteGuildIconPattern.gameObject.SetActive(true);
                spriteGuildIconBg.spriteName = playerInfo.MyGuild.guildSymbol.background;
                spriteGuildIconShade.spriteName = playerInfo.MyGuild.guildSymbol.shade;
                spriteGuildIconPattern.spriteName = playerInfo.MyGuild.guildSymbol.pattern;
                labelGuildName.text = playerInfo.MyGuild.guildName;
                labelGuildPosition.gameObject.SetActive(true);
                labelGuildPosition.text = GuildUtils.GetGuildMemberStrPosition(playerInfo.MyGuild.guildPositionType);
            }
            else
            {
                // Without a guild, the fallback background replaces the badge and the shade,
                // pattern and position are hidden, so values from an earlier view don't linger.
                spriteGuildIconBg.spriteName = this.guildBackgroundSpriteName;
                spriteGuildIconShade.gameObject.SetActive(false);
                spriteGuildIconPattern.gameObject.SetActive(false);
                labelGuildPosition.gameObject.SetActive(false);
                labelGuildName.text = MyLocalization.GetString("text_no_guild", true);
            }

           
            //Statistics
            labelOnlineVictoryCount.text = playerInfo.WinPvpTimes.ToString();
            labelWinningStreak.text = playerInfo.MaxWinningStreak.ToString();
            // For the local player the count comes from the live fleet list; for anyone else it
            // uses the stored CollectBattleShip value from the fetched profile.
            if (playerInfo.Uin == ShareData.Instance.LocalPlayer.Uin)
            {
                this.labelCollectBattleShip.text = playerInfo.FleetModel.BattleShipModelList.Count.ToString();
            }
            else
            {
                this.labelCollectBattleShip.text = playerInfo.CollectBattleShip.ToString();
            }
            LabelHeroHonour.text=  playerInfo.TotalHonor.ToString();
            labelDonateCount.text = playerInfo.MaxDonation.ToString();
            labelMaxComboCount.text = playerInfo.MaxCombo + "";
            labelTrophyCount.text = playerInfo.MaxMedal + "";

			// The trophy control is updated only when current league data exists; otherwise it
			// keeps whatever it showed before.
			if(playerInfo.MyLeagueAndChestModelMgr.GetCurrentLeagueData()!=null)
			{
				trophyCtrl.SetData(playerInfo.LeagueLevel,playerInfo.MedalNum);
			}
            
        }

        public void OnLengendLeagueButttonClick()
        {
            // Opens a normal pop message anchored below the legend league info button;
            // OnCustomClick closes it on a later click.
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Normal,MyLocalization .GetString("text_lengend_league_settlement",true),this.buttonLengendLeagueInfo .GetComponent <UIWidget >(),Vector3 .zero ,RelativePivot .Bottom );
        }
        /// <summary>
        /// 按钮关闭
        /// </summary>
        public void OnButtonCloseClick()
        {
            this.Close();
        }

        /// <summary>
        /// 点击通往公会
        ///1. 若是自己，判断船只状态，若锁标记不可进入。
        ///    1.1 判断是否有工会，若无则提示无公会，若有则进入公会。
        ///2. 若为其他人，判断其是否有公会，有就进入查看公会，无则不处理。
        /// </summary>
        public void OnButtonGuildInfoClick()
        {
            // Your own profile needs an unlocked guild ship and a guild id before guild info is
            // requested. For another player the request runs only when they have a guild id, and
            // opens their guild view.
            if (ShareData.Instance.LocalPlayer.Uin == ViewedPlayer.Uin)
            {
                if (ViewedPlayer.FleetModel.GuildShipModel.IsLock)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_youneedguildship", true));
                    return;
                }
                if (this.mViewedPlayer.MyGuild.guildId == null)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_uiranking_nownoguild", true));
                    return;
                }
                else
                {
                    // The own-guild request uses the local player's guild id, which matches the
                    // viewed one in this branch, and then goes on to CallbackGuildInfoResponse.
                    GuildUtils.RequesetGuildInfo(ShareData.Instance.LocalPlayer.MyGuild.GuildId, CallbackGuildInfoResponse);
                }
            }
            else
            {
                if (this.ViewedPlayer.MyGuild.guildId == null)
                    return;
                GuildUtils.RequestGuild(ViewedPlayer.MyGuild.guildId, OnRequestGuildResponse);
            }
        }

        private void CallbackGuildInfoResponse()
        {
            // Chat history is requested first when it was never loaded or has timed out, and the
            // guild screen is pushed from that success callback. If the history is still fresh,
            // the screen is pushed at once.
            if (!string.IsNullOrEmpty(ShareData.Instance.LocalPlayer.MyGuild.GuildId))
            {
                //需要读取聊天室的聊天信息
                if (!ShareData.Instance.LocalPlayer.MyChat.HasLoadGuildChatHistory)
                {
                    ShareData.Instance.LocalPlayer.MyChat.RequestGuildChatHistory(OnRequestGuildChatHistorySucceed);
                }
                else if (ShareData.Instance.LocalPlayer.MyChat.GuildChatHistoryTimedout)
                {
                    ShareData.Instance.LocalPlayer.MyChat.RequestGuildChatHistory(OnRequestGuildChatHistorySucceed);
                }
                else
                {
                    UIMgr.Instance.Push("UIGuild", null);
                }
            }
        }

        private void OnRequestGuildChatHistorySucceed()
        {
            // This dialog is closed before the guild screen is pushed in this path, while the
            // fresh-history path pushes it with this dialog still open.
            OnButtonCloseClick();
            UIMgr.Instance.Push("UIGuild", null);
        }

        private void OnRequestGuildResponse(Game.Logic.Guild guildData)
        {
            if (guildData == null)
            {
                return;
            }
            // The guild info dialog opens from the close callback, so this dialog is fully closed
            // before the guild view is created; a null guild opens nothing.
            UIDialogManager.Instance.CloseDialog(dialogName, false, () => UIDialogManager.Instance.OpenDialog("UIPersonGuildInfo", true, null, guildData));
        }

        /// <summary>
        /// 进入改名
        /// </summary>
        public void OnButtonChangeNameClick()
        {
            UIDialogManager.Instance.OpenDialog("UIChangePlayerName", true, null);
        }

        /// <summary>
        /// 浏览玩家信息
        /// </summary>
        /// <param name="viewPlayer"></param>
        public static void ViewPlayer(PlayerModel viewPlayer)
        {
            // The model is passed as the open parameter that OnInit reads as the viewed player.
            if (viewPlayer == null) return;

            UIDialogManager.Instance.OpenDialog("UIPersonalFile",true,null,viewPlayer);
        }

        /// <summary>
        /// 浏览玩家信息 - 指定玩家Uin
        /// </summary>
        /// <param name="viewPlayerUin"></param>
        public static void ViewPlayer(int viewPlayerUin)
        {
            // The player's data is fetched by Uin first. On success it goes through the
            // PlayerModel overload, and on failure only a hint text is shown.
            Game.ViewPlayer.ViewPlayerMgr.Instance.RequestPlayerInfo(viewPlayerUin,
                (PlayerModel viewedPlayer) => { ViewPlayer(viewedPlayer); },
                () => { UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_query_player_info_failed", true)); });
        }
    }
}
