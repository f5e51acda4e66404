/*
 * Dialog that shows one guild's details and member list to the local player, together with
 * controls to enter or apply. OnInit takes the guild from the first parameter, fills the header
 * labels and icon layers, and chooses between the enter button and the apply panel. OnDialogOpen
 * registers a global click handler and refreshes the member scroll view, whose rows are filled by
 * InitMyGuildtItem. Clicking another member opens a personal menu, which dragging the list or
 * closing the dialog dismisses. Entering sends an enterGuild request; on success the reply updates
 * the player's guild, and once chat history arrives every dialog closes and the guild screen
 * opens.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Common;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIPersonGuildInfo : UIDialog
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so other code can reach the open dialog.
		/// </summary>
		private static UIPersonGuildInfo		mInstance;
		public UISprite									spriteGuildIconBg;					//公会图标分层
		public UISprite									spriteGuildIconShade;
		public UISprite									spriteGuildIconPattern;
		public UILabel									lableGuildName;						//公会名
		public UILabel									labelGuildID;						//公会ID
		public UILabel									labelTotalTrophy;						//总奖杯数
		public UILabel									labelLimitMemberAmount;				//成员上限
		public UILabel									labelGuildLimitType;				//公会类型
		public UILabel									labelRequireTrophy;					//要求奖杯数
		public UILabel									labelGuildDescribe;					//公会描述
		public UISprite									buttonEnter;						//公会加入按钮
		public UILabel									labelDonationCount;					//捐献总点数
		public Transform								transApplyEnterGuild;				//申請公會
		public UISuperScrollViewImpl	uiSuperScrollViewImplMyGuild;
		public UISuperScrollView		uiScrollViewMyGuild;
		public UISuperWrapContent		uiSuperWrapContent;

		public Transform 					transformGrid;



		/// <summary>
		/// Set by OnInit or SetViewedGuild. OnDialogOpen and the button handlers read it directly,
		/// so a guild must be supplied before the dialog opens.
		/// </summary>
		private Guild				mViewedGuild;
		/// <summary>
		/// Reads the shared local player each time instead of caching it.
		/// </summary>
		private ShipModels.PlayerModel 	mLocalPlayer{ get{ return Common.ShareData.Instance.LocalPlayer;} }

		/// <summary>
		/// The member row whose menu was last opened; it is cleared when a click lands elsewhere.
		/// </summary>
		private GameObject					selectedGameobject;

		public static UIPersonGuildInfo Instance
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
				// False when the dialog was never created, has been destroyed, or is inactive in
				// the hierarchy.
				return mInstance != null && mInstance.gameObject.activeInHierarchy;
			}
		}

		public Logic.Guild ViewedGuild
		{
			get
			{
				return mViewedGuild;
			}
		}

		/// <summary>
		/// Only the first parameter is read, and the base class receives an empty array instead of
		/// the guild. With no parameters, nothing is refreshed.
		/// </summary>
		public override bool OnInit (params object[] param)
		{
			if (param.Length > 0)
			{
				mViewedGuild 	= param[0] as Guild;
				RefreshGuildInfo ();
				SetButtonsShow (mViewedGuild.guildId);
			}

			return base.OnInit(new object[0]);
		}

		void Awake()
		{
			// The scroll callbacks are hooked here, before any refresh can request rows.
			uiSuperScrollViewImplMyGuild._onInitializeItemDelegate = InitMyGuildtItem;
			uiSuperScrollViewImplMyGuild._onClickItemDelegate = ClickMyGuildtItem;
			uiScrollViewMyGuild.onDragStarted += OnDragStarted;
			mInstance = this;
			// The apply panel starts active; SetButtonsShow later decides whether it stays
			// visible.
			transApplyEnterGuild.gameObject.SetActive(true);
		}

		public void OnButtonCloseClick()
		{
			Close();
		}

		public override void OnDialogOpen ()
		{
			// Removing before adding keeps a reopened dialog from registering the handler twice.
			UICamera.onClick -= OnCustomClick;
			UICamera.onClick += OnCustomClick;
			base.OnDialogOpen ();
			uiSuperScrollViewImplMyGuild.RefreshScrollView(mViewedGuild.GetGuildMemberCount (), true);	
		}

		public override void OnDialogClose()
		{
			base.OnDialogClose();
			UICamera.onClick -= OnCustomClick;
			// Resetting every field means the next guild opened never briefly shows this one's
			// data. The limit-type label is reset to the text for type 1, not to empty.
			transApplyEnterGuild.gameObject.SetActive(false);
			labelTotalTrophy.text = string.Empty;
			lableGuildName.text = string.Empty;
			labelGuildID.text = string.Empty;
			labelLimitMemberAmount.text = string.Empty;
			labelRequireTrophy.text = string.Empty;
			labelDonationCount.text = string.Empty;
			labelGuildDescribe.text = string.Empty;
			labelGuildLimitType.text = GuildUtils.GetGuildLimitTypeStr (1);
			spriteGuildIconBg.spriteName = string.Empty;
			spriteGuildIconShade.spriteName = string.Empty;
			spriteGuildIconPattern.spriteName = string.Empty;
			uiSuperScrollViewImplMyGuild.RefreshScrollView (0, true);	
			UIPopMenu_Personal.Close ();
		}

		void OnDestroy()
		{
			// Unsubscribes from the static event so it does not keep calling into a destroyed
			// dialog.
			UICamera.onClick -= OnCustomClick;
			mInstance = null;
		}

		public void RefreshGuildTitleInfo(Guild guild)
		{
			labelTotalTrophy.text 				= guild.guildMedalNum.ToString ();
			lableGuildName.text 				= guild.guildName;
			labelGuildID.text = guild.GuildId.ToString ();
			// For example, 23 members with a cap of 30 shows "23/30".
			labelLimitMemberAmount.text 		= string.Format("{0}/{1}", guild.GetGuildMemberCount(), guild.maxMemebersCount);
			labelRequireTrophy.text 			= guild.medalLimit.ToString();
			labelGuildDescribe.text 			= guild.guildDesc;
			labelGuildLimitType.text 			= GuildUtils.GetGuildLimitTypeStr (guild.guildType);
			spriteGuildIconBg.spriteName 		= guild.guildSymbol.background;
			spriteGuildIconShade.spriteName 	= guild.guildSymbol.shade;
			spriteGuildIconPattern.spriteName 	= guild.guildSymbol.pattern;
			labelDonationCount.text 			= guild.guildDonationShipTotalExp.ToString();
		}

		public void SetViewedGuild(Guild guild)
		{
			mViewedGuild = guild;
			RefreshGuildInfo ();
		}

		/// <summary>
		/// Also closes any open member menu, because the rows it pointed at are rebuilt.
		/// </summary>
		public void RefreshGuildInfo()
		{
			RefreshGuildTitleInfo (mViewedGuild);
			UIPopMenu_Personal.Close ();
			uiSuperScrollViewImplMyGuild.RefreshScrollView (mViewedGuild.GetGuildMemberCount (), true);	
		}

		/// <summary>
		/// Called for each visible row, where finalIndex is the index into the member list. Indices
		/// outside 0 to count-1 are ignored.
		/// </summary>
		void InitMyGuildtItem(GameObject go, int finalIndex)
		{
			if (mViewedGuild == null || mViewedGuild.GuildMembersList == null)
				return;

			if (finalIndex < 0 || finalIndex >= mViewedGuild.GetGuildMemberCount ())
				return;

			Logic.GuildMemberData guildMemberData = mViewedGuild.GuildMembersList [finalIndex];
			UIGuildMemberItemControl itemControl = go.GetComponent<UIGuildMemberItemControl> ();
			if (itemControl != null)
			{
				itemControl.Refresh (guildMemberData);
			}
		}

		/// <summary>
		/// Clicking your own row does nothing. Clicking another member opens the menu, or closes it
		/// if it is already open for that member, so a second click toggles it off. Friends get the
		/// byAccpet button set and others get AddFriend, and the menu is anchored 150 local units
		/// to the left of the row.
		/// </summary>
		void ClickMyGuildtItem(GameObject go, int finalIndex)
		{
			if ( go == null)
			{
				selectedGameobject = null;
				return;
			}

			GuildMemberData data = go.GetComponent<UIGuildMemberItemControl>().GuildMemberData;
			if (data.uin != mLocalPlayer.Uin)
			{
				if(UIPopMenu_Personal.Instance.Uin != data.uin || !UIPopMenu_Personal.Instance.IsOpen)
				{
					selectedGameobject = go;

					if (mLocalPlayer.MyFriend.IsMyFriend (data.uin))
					{
						UIPopMenu_Personal.PopMenuHaveTitle (data.uin, data.userName, PopMenuPersonalButton.byAccpet,go.transform.TransformPoint(-150,0,0), Vector3.zero, RelativePivot.Left);
					}
					else
					{
						UIPopMenu_Personal.PopMenuHaveTitle (data.uin, data.userName, PopMenuPersonalButton.AddFriend, go.transform.TransformPoint (-150, 0, 0), Vector3.zero, RelativePivot.Left);
					}
				}
				else
				{
					UIPopMenu_Personal.ClearUin ();
					UIPopMenu_Personal.Close ();
				}
			}
		}

		/// <summary>
		/// Keeps the selection when the click lands on a member row, meaning the clicked object's
		/// grandparent is the scroll view's transform, or inside the personal menu. Any other click
		/// clears it.
		/// </summary>
		void OnCustomClick(GameObject go)
		{
			if (go == null)
			{
				selectedGameobject = null;  
				return;
			}
			
			//check if click items
			Transform tmp_goP = go.transform.parent;
			if (tmp_goP == null)
			{
				selectedGameobject = null;
				return;
			}
			
			Transform tmp_goPP = tmp_goP.parent;
			if (tmp_goPP != null && tmp_goPP == uiSuperScrollViewImplMyGuild.transform)
			{
				return;
			}
			
			if (NGUITools.IsChild (UIPopMenu_Personal.Instance.transform, go.transform))
				return;
			
			selectedGameobject = null;
		}

		void OnDragStarted()
		{
			UIPopMenu_Personal.Close ();
		}

		/// <summary>
		/// Returns true only when direct entry is possible. A missing or locked guild ship fails at
		/// once, before the guild id is read.
		/// </summary>
		bool CanEnterGuild( Guild guildData )
		{
			ShipModels.PlayerModel tmp_player = ShareData.Instance.LocalPlayer;
			if (guildData == null)
				return false;
			if (tmp_player.FleetModel.GuildShipModel == null || tmp_player.FleetModel.GuildShipModel.IsLock)
				return false;

			string tmp_myGuildId = ShareData.Instance.LocalPlayer.MyGuild.guildId;
			int tmp_medalNum = tmp_player.MedalNum;

			int tmp_medalLimit = guildData.medalLimit;
			int tmp_type = guildData.guildType;

			// Direct entry needs no current guild, guild type 1, enough medals to meet the limit,
			// an unlocked guild ship, and a guild that is not full.
			bool tmp_hasNoGuild = string.IsNullOrEmpty (tmp_myGuildId) ? true : false;
			bool tmp_isAutoJoin = tmp_type == 1 ? true : false;

			bool tmp_medalEnough = tmp_medalLimit <= tmp_medalNum ? true : false;
			bool tmp_shipUnlocked = tmp_player.FleetModel.GuildShipModel.IsLock ? false : true;
			// A guild with 30 of 30 members counts as full.
			bool tmp_isFull = mViewedGuild.GetGuildMemberCount () >= mViewedGuild.maxMemebersCount ? true : false;

			//check guildType  is type limit is over and check is me in other guild and check if player have guild ship or is lock
			if (tmp_hasNoGuild && tmp_isAutoJoin && tmp_medalEnough && tmp_shipUnlocked && !tmp_isFull)
				return true;
			return false;
		}

		/// <summary>
		/// Outcomes: already in a guild, or no unlocked guild ship, gives a grey enter button. If
		/// CanEnterGuild passes, an active enter button is shown. A type 2 guild shows the apply
		/// panel, unless it is full or the player has too few medals, in which case a grey enter
		/// button replaces it. Any other case gives a grey enter button. The grey state is what
		/// later decides whether OnEnterButtonClick sends the request.
		/// </summary>
		void SetButtonsShow(string viewedGuildId)
		{
			string tmp_myGuildId = Common.ShareData.Instance.LocalPlayer.MyGuild.GuildId;
			ShipModels.PlayerModel tmp_player = Common.ShareData.Instance.LocalPlayer;
			if (!string.IsNullOrEmpty (tmp_myGuildId))//imHaveGuild
			{
				buttonEnter.gameObject.SetActive (true);
				buttonEnter.grey = true;
				transApplyEnterGuild.gameObject.SetActive (false);
			}
			else//9.20 若搭上船但還沒拆 進去為NULL
			{
				if (tmp_player.FleetModel.GuildShipModel == null || tmp_player.FleetModel.GuildShipModel.IsLock)//iHaveNoOtherGuild + notHaveGShip
				{
					buttonEnter.gameObject.SetActive (true);
					buttonEnter.grey = true;
					transApplyEnterGuild.gameObject.SetActive (false);
					return;
				}

				if (CanEnterGuild (mViewedGuild))
				{
					buttonEnter.gameObject.SetActive (true);
					buttonEnter.grey = false;
					transApplyEnterGuild.gameObject.SetActive (false);
				}
				//this guild is other's guild's type is 2-> apply
				else if (mViewedGuild.guildType == 2)
				{
					transApplyEnterGuild.gameObject.SetActive (true);
					buttonEnter.gameObject.SetActive (false);
					buttonEnter.grey = false;
					if (mViewedGuild.GetGuildMemberCount () >= mViewedGuild.maxMemebersCount || mViewedGuild.medalLimit > tmp_player.MedalNum)
					{
						transApplyEnterGuild.gameObject.SetActive (false);
						buttonEnter.gameObject.SetActive (true);
						buttonEnter.grey = true;
					}
				}
				else
				{
					buttonEnter.gameObject.SetActive (true);
					buttonEnter.grey = true;
					transApplyEnterGuild.gameObject.SetActive (false);
				}
			}
		}

		/// <summary>
		/// Shows a hint for the first failing condition. Only the locked-ship case returns, and the
		/// request is sent based solely on the grey state that SetButtonsShow set earlier.
		/// </summary>
		public void OnEnterButtonClick()
		{
			ShipModels.PlayerModel tmpPlayer = ShareData.Instance.LocalPlayer;
			if (tmpPlayer.FleetModel.GuildShipModel == null)
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_guild_enter_condition_guildship"), Vector3.zero, ColorUtils.red);
			}
			//this guild is other's guild
			else if (tmpPlayer.MyGuild != null && !string.IsNullOrEmpty(tmpPlayer.MyGuild.GuildId) || mViewedGuild.GuildId.Equals(tmpPlayer.MyGuild.GuildId))
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_guild_enter_condition_haveotherguild"), Vector3.zero, ColorUtils.red);
			}
			else
			{
				if (tmpPlayer.FleetModel.GuildShipModel.IsLock)
				{
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_youneedguildship"), Vector3.zero, ColorUtils.red);
					return;
				}

				if (mViewedGuild.guildType == 3)
				{
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_guild_enter_condition_close"), Vector3.zero, ColorUtils.red);
				}
				else if (mViewedGuild.GetGuildMemberCount () >= mViewedGuild.maxMemebersCount)
				{
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_guild_enter_condition_full"), Vector3.zero, ColorUtils.red);
				}
				else if (mViewedGuild.medalLimit > tmpPlayer.MedalNum)
				{
					// The localized text is formatted with the required medal count.
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (string.Format(MyLocalization.GetString ("text_guild_enter_condition_cup"), mViewedGuild.medalLimit), Vector3.zero, ColorUtils.red);
				}
			}
			if (!buttonEnter.grey)
			{	
				// The request carries the common parameters, the enterGuild op code and the viewed
				// guild's id.
				Hashtable 				tmp_data	= NetonUtils.CreatePayloadWithCommonParams();								//数据整合
				tmp_data.Add 			("op",			(int)NetonMsgGuild.NetonGuildOp.enterGuild );						//请求加入公会
				tmp_data.Add 			("guild_id", 	mViewedGuild.GuildId );
				NetonMsgGuild 			tmpMsg		= new NetonMsgGuild( tmp_data );
				NetonUtils.SendNetonMsg (tmpMsg,		new NetonTalk.OnResponseDelegateExternal( EnterGuildResponse )	);
			}
		}

		/// <summary>
		/// A negative check result shows a hint and stops. Otherwise the reply's "data" table
		/// updates both the player's guild and the viewed guild. The ranking screen switches to its
		/// top-guilds tab if it is open, chat history is requested, and the membership-change
		/// callback runs.
		/// </summary>
		private void EnterGuildResponse( NetonTalk talk )
		{
			if (UIUtils.CheckResponseSucc( talk ) < 0)
			{
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_enter_guild_change"), Vector3.zero, ColorUtils.red);
				return;
			}

			NetonMsgGuild 	tmp_dataRecv 		= talk.GetResponseMsg() as NetonMsgGuild;
			Hashtable 		tmp_ht 				= tmp_dataRecv.GetPayloadHashtable();
			Hashtable 		tmp_data 			= tmp_ht ["data"] as Hashtable;

			Common.ShareData.Instance.LocalPlayer.MyGuild.LoadBaseInfo(tmp_data);
			mViewedGuild.LoadBaseInfo (tmp_data);

			if (UIRanking.Instance != null && UIRanking.Instance.gameObject.activeInHierarchy)
			{
				UIRanking.Instance.OpenTopGuildsTab ();
			}

			Common.ShareData.Instance.LocalPlayer.MyChat.RequestGuildChatHistory(OnRequestGuildChatHistorySucceed);

			if (mLocalPlayer.OnGuildMemberEnterOrExitGuildChange != null)
			{
				mLocalPlayer.OnGuildMemberEnterOrExitGuildChange ();
			}
		}

		/// <summary>
		/// Runs only after the guild chat history request succeeds, so the guild screen opens with
		/// chat already loaded.
		/// </summary>
		private void OnRequestGuildChatHistorySucceed()
		{
			OnButtonCloseClick ();
			UIDialogManager.Instance.CloseAllDialog ();
			UIMgr.Instance.Push ("UIGuild");	
		}

		//============================application============================
		public void OnButtonGuildApplyClick()
		{
			// Opens the application dialog, passing the viewed guild as its only parameter.
			UIDialogManager.Instance.OpenDialog ("UIApplyEnterGuild",true,null,new object[]{mViewedGuild});
		}
	}
}
