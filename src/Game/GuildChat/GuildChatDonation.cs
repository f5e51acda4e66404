/*
 * Holds one guild-chat donation entry. Load reads the server table, totals the donations, checks
 * whether the local fleet owns the requested ship, sets the status from the subtype, and finally
 * flags whether the local player has reached the donation cap for that ship's quality.
 * CreatGuildChatDonation builds a request from a local ship, UpdateDonationShipData copies one
 * entry's state onto another, and ParseHashtable fills a notify entry from a smaller table. Local
 * player data is read through ShareData each time it is needed.
 */
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Game.GuildChat 
{
	public class GuildChatDonation : GuildChatBase 
	{	
		/// <summary>
		/// Chosen in Load from the subtype string; an unmatched subtype keeps the previous value,
		/// which is RequestDonation on a new object.
		/// </summary>
		public enum DonationStatus{
			RequestDonation=0,		//捐赠请求
			CompleteDonation=1,		//捐赠完成
			UpdateDonation=2,
			DonationNotify=3
		}

		public int requestDonationShipCount{get;private set;}			//被捐赠船的数量
		public int donatorUin;
		public string donatorName;
		public int donationShipNum;			//捐赠船的数量
		public int myDonationShipCount{get;private set;}					//我已经捐赠的船的数
		public int donationShipTotalCount{get;private set;}				//捐赠船只总数
		public  SailCraft.Structs.BattleShipProtype donationShipProtype{get;private set;}
		public  BattleShipModel donationBattleShip {get;private set;}			//玩家自己的船model
		public bool IHaveThisDonationShip;
		private int shipId;
		private string shipCode;
		private string guildId;
		/// <summary>
		/// Re-read from ShareData on every access and never cached in this object.
		/// </summary>
		private PlayerModel mLocalPlayer{get{return ShareData.Instance.LocalPlayer;}}
		public DonationStatus mDonationStatus;
		public bool donationLimit;
		public GuildChatDonation():base()
		{
	
		}

		public override void Load(Hashtable tb)
		{
			base.Load(tb);

			string subtype = Utils.Utils.LoadString( tb, "subtype");
			shipId = Utils.Utils.LoadInt(tb, "ship_id");
			shipCode = Utils.Utils.LoadString(tb, "ship_code");
			requestDonationShipCount = Utils.Utils.LoadInt(tb, "request_cardnum");
			guildId = Utils.Utils.LoadString(tb, "guild_id");

			// The guild's donation experience total is updated only when the key is present, and
			// the guild panel is refreshed only if it is open.
			if (tb.ContainsKey("donation_gain_exp_total_count"))
			{
				mLocalPlayer.MyGuild.guildDonationShipTotalExp = Utils.Utils.LoadInt(tb,"donation_gain_exp_total_count");
				if(UI.UIGuild.IsActive())
				{
					UI.UIGuild.Instance.RefreshGuildInfo();
				}
			}
		
			if (tb.ContainsKey("who_donation"))
			{
				ArrayList donationList = Utils.Utils.LoadArrayList(tb, "who_donation");
				if (donationList!=null){
					// Every entry adds its count to the total, and the entry whose uin equals the
					// local player's sets the local count; e.g. counts 2 and 3, with the local
					// player second, give a total of 5 and a local count of 3.
					foreach(Hashtable who_donation in donationList)
					{
						donationShipTotalCount+=Utils.Utils.LoadInt(who_donation, "count");

						if (mLocalPlayer.Uin.Equals(Utils.Utils.LoadInt(who_donation, "uin")))
						{							
							myDonationShipCount=Utils.Utils.LoadInt(who_donation, "count");
						}
					}
				}else{
					donationShipTotalCount=0;
					myDonationShipCount=0;
				}
			}			

			// Ownership means the local fleet has a ship with this code; otherwise
			// donationBattleShip is null.
			if (ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModel(shipCode)!=null){
				IHaveThisDonationShip=true;
				donationBattleShip = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModel(shipCode);
			}
			else{
				IHaveThisDonationShip=false;
				donationBattleShip=null;
			}
			donationShipProtype = DataBase.Instance.GetBattleShipProtypeByShipCode(shipCode);	
				

			switch(subtype)
			{
			case "request_donation":
				mDonationStatus=DonationStatus.RequestDonation;
				break;
			case "complete_donation":
				mDonationStatus=DonationStatus.CompleteDonation;
				break;
			case "update_donation":
				mDonationStatus=DonationStatus.UpdateDonation;
				break;
			case "donation_notify":
				mDonationStatus=DonationStatus.DonationNotify;
				donatorUin= Utils.Utils.LoadInt(tb, "donator_uin");
				donatorName=Utils.Utils.LoadString(tb, "donator_name");
				donationShipNum = Utils.Utils.LoadInt(tb, "donator_ship_count");
				// donationBattleShip is null when the local player lacks this ship, so a
				// "ship_battle" payload is applied only when the ship is owned.
				if(tb.ContainsKey("ship_battle") && this.donationBattleShip!=null){
					Hashtable share_battle_shipTable=Utils.Utils.LoadHashtable(tb, "ship_battle");
					this.donationBattleShip.UpdateShipModelData(share_battle_shipTable);
				}
				break;
			default:
				break;
			}
			
			// Runs last because it needs the prototype and myDonationShipCount set above.
			ReachLimit(donationShipProtype);
		}
		
		/// <summary>
		/// Compares the local donation count with the current league's cap for the ship's quality.
		/// Only Common and Rare have caps here, so any other quality leaves donationLimit false.
		/// The prototype must be non-null because its Quality is read directly.
		/// </summary>
		private void ReachLimit(SailCraft.Structs.BattleShipProtype shipProtype)
		{
			donationLimit=false;
			switch(shipProtype.Quality)
			{
			case Structs.EnumShipQuality.Common:
				if (myDonationShipCount>=mLocalPlayer.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.MaxDonateCount.commonShip)
				{
					donationLimit =true;
				}
				break;
			case Structs.EnumShipQuality.Rare:
				if (myDonationShipCount>=mLocalPlayer.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.MaxDonateCount.rareShip)
				{
					donationLimit =true;
				}
				break;
			}
		}

		/// <summary>
		/// Builds an outgoing request from a local ship with the sender, ship id, guild, and the
		/// request size that the league manager gives for the ship's quality.
		/// </summary>
		public static GuildChatDonation CreatGuildChatDonation(BattleShipModel shipModel, PlayerModel localPlayer)
		{
			return new GuildChatDonation{
				uin = localPlayer.Uin,
				shipId = shipModel.Id,
				guildId = localPlayer.MyGuild.guildId,
				requestDonationShipCount = localPlayer.MyLeagueAndChestModelMgr.GetRequestShipDonationCount(shipModel.Protype.Quality)
			};
		}
		/// <summary>
		/// Returns the owned ship's card count, or 0 when the local player lacks the ship.
		/// </summary>
		public int CanDonationShipCardNum()
		{
			if (IHaveThisDonationShip){
				return donationBattleShip.CardNum;	
			}
			return 0;
		}
		
		/// <summary>
		/// Copies sender, chat and donation state from another entry and re-applies the chat type
		/// through SetDataType; the donator fields keep their current values.
		/// </summary>
		public void UpdateDonationShipData(GuildChatDonation guildChatDonation)
		{
			this.uin = guildChatDonation.uin;
			this.userName = guildChatDonation.userName;
			this.userLevel = guildChatDonation.userLevel;
			this.medalNum = guildChatDonation.medalNum;		
			this.guildType = guildChatDonation.guildType;
			this.guildPositionType = guildChatDonation.guildPositionType;
			this.timestamp = guildChatDonation.timestamp;
			this.mGuildChatType = guildChatDonation.mGuildChatType;
			this.SetDataType((int)mGuildChatType);
			this.shipId = guildChatDonation.shipId;
			this.shipCode = guildChatDonation.shipCode;
			this.guildId = guildChatDonation.guildId;
			this.requestDonationShipCount = guildChatDonation.requestDonationShipCount;
			this.myDonationShipCount = guildChatDonation.myDonationShipCount;
			this.donationShipTotalCount = guildChatDonation.donationShipTotalCount;
			this.donationShipProtype = guildChatDonation.donationShipProtype;
			this.donationBattleShip = guildChatDonation.donationBattleShip;
			this.IHaveThisDonationShip = guildChatDonation.IHaveThisDonationShip;
			this.mDonationStatus = guildChatDonation.mDonationStatus;
			this.donationLimit = guildChatDonation.donationLimit;
		}
		/// <summary>
		/// Fills a notify entry with donator and ship fields, looks up the prototype by code and
		/// sets DonationNotify, without the ownership or limit checks that Load makes.
		/// </summary>
		public void ParseHashtable(Hashtable tb)
		{
			donatorUin= Utils.Utils.LoadInt(tb, "donator_uin");
			donatorName=Utils.Utils.LoadString(tb, "donator_name");
			donationShipNum = Utils.Utils.LoadInt(tb, "donator_ship_count");
			uin = Utils.Utils.LoadInt(tb, "uin");
			shipId = Utils.Utils.LoadInt(tb, "ship_id");
			shipCode = Utils.Utils.LoadString(tb, "ship_code");
			requestDonationShipCount = Utils.Utils.LoadInt(tb, "request_cardunm");
			donationShipProtype = DataBase.Instance.GetBattleShipProtypeByShipCode(shipCode);
			mDonationStatus=DonationStatus.DonationNotify;
		}
}
}
