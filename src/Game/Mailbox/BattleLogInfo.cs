/*
 * Holds one attack battle log as read from a server or locally stored hashtable: battle id, result
 * and timestamp, both players' names, guild data and ship line-ups, and the resources gained.
 * Parse is the entry point; it checks the version field and fills a new instance through
 * LoadVersion1Data, which walks the src_player, rival_player and reward sub-tables in turn. The
 * last step turns the nonzero currency amounts into RewardItemInfo entries for display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Mailbox
{
	public class BattleLogInfo
	{
		public int version;
		
		public string battleId;
		public string rivalName;
		public string rivalGuild_name;
		public int rivalUin;
		public string rivalGuildId;
		public GuildSymbol rivalGuildsymbol;
		
		public string selfName;
		public string selfGuild_Name;
		public string selfGuildId;
		public GuildSymbol selfGuildsymbol;
		
		public int coin = 0;
		public int mineral = 0;
		public int medal = 0;
		public int gem = 0;
		public int exp = 0;
		public int star = 0;
		public int plunderTicket = 0;
		public int whiteCrystal = 0;
		public int greenCrystal = 0;
		public int blueCrystal = 0;
		public int violetCrystal = 0;
		public int orangeCrystal = 0;
		
		public int rivalMeadls = 0;
		public int selfMedals = 0;
		public int result;
		public long timeStamp;
		
		public List<BattleShipModel> rivalShipsModel = new List<BattleShipModel>();
		public List<BattleShipModel> selfShipsModel = new List<BattleShipModel>();
		
		public int rivalShipsCount = 0;
		public int selfShipsCount = 0;
		
		public bool canPlayBack;
		
		public List<RewardItemInfo> rewardList = new List<RewardItemInfo>();
		
		public static BattleLogInfo Parse(Hashtable tb)
		{
			// Only version 1 is understood; any other value yields null, which callers have to
			// skip.
			int version = tb.LoadInt("version", 1);
			if( version == 1 )
			{
				BattleLogInfo info = new BattleLogInfo();
				info.LoadVersion1Data(tb);
				return info;
			}
			
			return null;
		}
		
		void LoadVersion1Data(Hashtable tb)
		{
			battleId = tb.LoadString("battle_id");
			result = tb.LoadInt ("winner");
			timeStamp = tb.LoadLong("timestamp");
			
			// Each side's block is optional; when src_player or rival_player is missing, that
			// side's names, guild and ship fields keep their defaults and its ship count stays 0.
			Hashtable selfTb = tb["src_player"] as Hashtable;
			if(selfTb != null)
			{
				Hashtable infoTb = selfTb["info"] as Hashtable;
				// self basic info
				int bInfoUin = infoTb.LoadInt ("uin");
				selfMedals = infoTb.LoadInt ("medal");
				selfName = infoTb.LoadString("user_name");
				
				// self guild info
				Hashtable guildTb = selfTb["guild_info"] as Hashtable;
				selfGuildId = guildTb.LoadString("guild_id");
				selfGuild_Name = guildTb.LoadString("guild_name");
				selfGuildsymbol = GuildSymbol.Parse(guildTb.LoadString("guild_symbol"));
				
				// self ships
				Hashtable shipDict = selfTb["ships"] as Hashtable;

				ArrayList shipsArr = shipDict.LoadArrayList("lineup_battleships");
                if (shipsArr != null)
                {
                    foreach (Hashtable i in shipsArr)
                    {
                        // Each self ship model is tied to the self player's uin, which is not kept
                        // as a field; rival ships below get rivalUin the same way.
                        BattleShipModel shipModel = new BattleShipModel(bInfoUin);
                        shipModel.LoadInfo(i);

                        selfShipsModel.Add(shipModel);
                    }
                }

				// The count is copied from the list after loading, so it equals the number of ship
				// entries read.
				selfShipsCount = selfShipsModel.Count;
			}
			
			Hashtable rivalTb = tb["rival_player"] as Hashtable;
			if (rivalTb != null)
			{
				// rival basic info
				Hashtable infoTb = rivalTb["info"] as Hashtable;
				rivalUin = infoTb.LoadInt ("uin");
				rivalName = infoTb.LoadString("user_name");
				rivalMeadls = infoTb.LoadInt ("medal");
				
				// rival guild info
				Hashtable guildTb = rivalTb["guild_info"] as Hashtable;
				rivalGuild_name = guildTb.LoadString("guild_name");
				rivalGuildId = guildTb.LoadString("guild_id");
				rivalGuildsymbol = GuildSymbol.Parse(guildTb.LoadString("guild_symbol"));
				
				// rival ships
				Hashtable shipDict = rivalTb["ships"] as Hashtable;
				ArrayList shipsArr = shipDict.LoadArrayList("lineup_battleships");
                if (shipsArr != null)
                {
                    foreach (Hashtable i in shipsArr)
                    {
                        BattleShipModel shipModel = new BattleShipModel(rivalUin);
                        shipModel.LoadInfo(i);

                        rivalShipsModel.Add(shipModel);
                    }
                }

				rivalShipsCount = rivalShipsModel.Count;
			}
			
			// Without a reward table every amount stays 0 and the reward list built below comes
			// out empty.
			Hashtable rewardTb = tb["reward"] as Hashtable;
			if (rewardTb != null) 
			{
				// reward
				coin = rewardTb.LoadInt ("gold_delta");
				mineral = rewardTb.LoadInt ("mineral_delta");
				medal = rewardTb.LoadInt ("medal");
				gem = rewardTb.LoadInt ("gem_delta");
				exp = rewardTb.LoadInt ("exp_delta");
				star = rewardTb.LoadInt ("star");
				plunderTicket = rewardTb.LoadInt ("plunder_letter_delta");
				
				// medal, star and the five crystal amounts are stored but, unlike coin, mineral,
				// gem and plunderTicket, never become reward items.
				whiteCrystal = rewardTb.LoadInt("white_crystal");
				greenCrystal = rewardTb.LoadInt("green_crystal");
				blueCrystal = rewardTb.LoadInt("blue_crystal");
				violetCrystal = rewardTb.LoadInt("violet_crystal");
				orangeCrystal = rewardTb.LoadInt("orange_crystal");
			}

			// Cleared first so a repeated load does not duplicate items. Items follow a fixed
			// order and any nonzero amount counts, negatives included: coin 500, mineral -20, gem
			// 0, plunderTicket 1 gives Coin 500, Mineral -20, PlunderTicket 1.
			rewardList.Clear ();
			if(coin != 0)
			{
				rewardList.Add (new RewardItemInfo(RewardItemInfo.ItemType.Coin, coin, RelativePivot.Bottom));
			}
			if(mineral != 0)
			{
				rewardList.Add (new RewardItemInfo(RewardItemInfo.ItemType.Mineral, mineral, RelativePivot.Bottom));
			}
			if(gem != 0)
			{
				rewardList.Add (new RewardItemInfo(RewardItemInfo.ItemType.Gem, gem, RelativePivot.Bottom));
			}
			if (plunderTicket != 0) 
			{
				rewardList.Add (new RewardItemInfo (RewardItemInfo.ItemType.PlunderTicket, plunderTicket, RelativePivot.Bottom));
			}
		}
	}
}
