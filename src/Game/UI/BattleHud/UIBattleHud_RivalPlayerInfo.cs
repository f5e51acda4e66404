/*
 * Rival player panel of the battle HUD, showing level, name, medals, guild emblem, and a scrolling
 * list of the rival's ships with dead marks. SetData resets all lookup tables and builds the ship
 * list from the rival's current formation, sorted by EnemyBattleShipComparer. It then appends
 * placeholder ships for lifeboat set-installations found in the rival battle status, copies dead
 * flags from the same status, and draws the list and header. The scroll view reuses a fixed pool
 * of item children collected in Awake and calls RefreshRivalShipItem to bind an item to a list
 * index, so per-ship state lives in the dictionaries here. MarkShipDead and the highlight methods
 * act on those pooled items directly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    public class UIBattleHud_RivalPlayerInfo : MonoBehaviour
    {
        // top player basic info
        [SerializeField]
        private UISprite spriteRivalBasicInfoBackground;

        [SerializeField]
        private UILabel labelEnemyLevel;
        [SerializeField]
        private UILabel labelEnemyName;
        [SerializeField]
        private UILabel labelEnemyTrophyNum;
        [SerializeField]
        private UISprite spriteTrophy;

        [SerializeField]
        private UIWidget widgetPvpContent;


        // player's guild
        [SerializeField]
        private UILabel labelGuildName;
        [SerializeField]
        private UISprite spriteGuildBg;
        [SerializeField]
        private UISprite spriteGuildShade;
        [SerializeField]
        private UISprite spriteGuildPattern;
        [SerializeField]
        private UISprite spriteNoGuild;

        // player's pvp content
        [SerializeField]
        private UISuperScrollViewImpl scrollViewPvpEnemyShip;
        [SerializeField]
        private UISuperWrapContent superWrapPvpContent;

        private PlayerModel mRivalPlayer;

        private const string LeagueTrophy = "img_league_medal";
        private const string trophy = "img_medal";

        /// <summary>
        /// Returns the pooled item at index 0 as gathered in Awake; the wrap content needs at least
        /// one child.
        /// </summary>
        public UIBattleHud_RivalBattleShipItem FirstRivalBattleShipItem
        {
            get { return this.mBattleShipItemList[0]; }
        }

        public UISprite SpriteRivalBasicInfoBackground
        {
            get { return this.spriteRivalBasicInfoBackground; }
        }

        #region UI_Data
        private Structs.BattleType mBattleType;

        /// <summary>
        /// Dead flag per ship id; ids without an entry are drawn as alive.
        /// </summary>
        private Dictionary<int, bool> mCountedShipsDeadStatusDict = new Dictionary<int, bool>();
        private List<UIBattleHud_RivalBattleShipItem> mBattleShipItemList = new List<UIBattleHud_RivalBattleShipItem>();
        private List<BattleShipModel> mBattleShipList = new List<BattleShipModel>();
        /// <summary>
        /// Maps each set-installation key to its placeholder ship; the map below goes the other
        /// way, from placeholder id back to the key.
        /// </summary>
        private Dictionary<string, BattleShipModel> mSetInstallationShipDict = new Dictionary<string,BattleShipModel>();
        private Dictionary<int, string> mSetInstallationShipIdToSetInstallationKeyDict = new Dictionary<int, string>();
	    #endregion


        #region Unity_Functions

        void Awake()
        {
            // Pooled items are whatever children the wrap content has at Awake time, in child
            // order. The scroll view delegate binds them to list indices later.
            this.scrollViewPvpEnemyShip._onInitializeItemDelegate = new UISuperScrollViewImpl.OnItemDelegate(RefreshRivalShipItem);

            mBattleShipItemList.Clear();
            for (int i = 0; i < superWrapPvpContent.transform.childCount; i++)
            {
                Transform child = superWrapPvpContent.transform.GetChild(i);
                this.mBattleShipItemList.Add(child.GetComponent<UIBattleHud_RivalBattleShipItem>());
            }
        }

        #endregion

        #region UI_Operations

        public void Clear()
        {
            mBattleShipList.Clear();
            mSetInstallationShipDict.Clear();
            mCountedShipsDeadStatusDict.Clear();
            mSetInstallationShipIdToSetInstallationKeyDict.Clear();
        }


        public void SetData(PlayerModel player, Structs.BattleType battleType)
        {
            Clear();

            this.mRivalPlayer = player;
            this.mBattleType = battleType;

            // Formation entries whose ship is missing from the rival's fleet are logged and left
            // out of the list.
            foreach (ShipFormationItem shipItem in this.mRivalPlayer.CurrentBattleFormation.ShipFormationList)
            {
                BattleShipModel battleShip = this.mRivalPlayer.FleetModel.GetBattleShipModel(shipItem.shipId);
                if (battleShip == null)
                {
                    LoggerSingleton<AppLogger>.Warn(string.Format("Holy Shit, BattleShip: {0} is null",shipItem.shipId));
                    continue;
                }

                this.mBattleShipList.Add(battleShip);
            }

            // Sorting happens before any placeholders are added, so lifeboat slots come after the
            // real ships.
            this.mBattleShipList.Sort(EnemyBattleShipComparer.DefaultComparer);

            BattleStatus rivalBattleStatus = BattleProcess.Instance.RivalPlayerBattleStatus;
            // Without a rival battle status, no placeholders or dead flags are set, so every real
            // ship shows as alive.
            if (rivalBattleStatus != null)
            {
                foreach (var item in rivalBattleStatus.setInstallationObjectStatusDict)
                {
                    SetInstallationObjectStatus status = item.Value;
                    if (Skill.Skill.IsSetLifeboat(status.ReleaseBySkillId))
                    {
                        AddSetInstallationShip(status.setInstallationObjectKey);
                    }
                }

                foreach (var item in rivalBattleStatus.shipStatusDict)
                {
                    ShipStatus shipStatus = item.Value;
                    mCountedShipsDeadStatusDict.Add(shipStatus.shipId, shipStatus.dead);
                }
            }


            Refresh();

            labelEnemyLevel.text = this.mRivalPlayer.Level.ToString();
            labelEnemyName.text = this.mRivalPlayer.Name;
            labelEnemyTrophyNum.text = this.mRivalPlayer.MedalNum.ToString();
	        if (this.mRivalPlayer.MedalNum >= SailCraftGlobalConfig.Instance.settlementLeagueMedal) {
                spriteTrophy.spriteName = LeagueTrophy;
	        } else {
                spriteTrophy.spriteName = trophy;
	        }

            // An empty or null guild id shows the no-guild sprite and localized text. Otherwise
            // the three emblem layers come from the guild symbol.
            if (string.IsNullOrEmpty(this.mRivalPlayer.MyGuild.GuildId))
            {
                this.spriteGuildBg.gameObject.SetActive(false);
                this.spriteNoGuild.gameObject.SetActive(true);
                this.labelGuildName.text = MyLocalization.GetString("text_no_guild");
            }
            else
            {
                this.spriteGuildBg.gameObject.SetActive(true);
                this.spriteNoGuild.gameObject.SetActive(false);
                this.labelGuildName.text = this.mRivalPlayer.MyGuild.guildName;
                this.spriteGuildBg.spriteName = this.mRivalPlayer.MyGuild.guildSymbol.background;
                this.spriteGuildShade.spriteName = this.mRivalPlayer.MyGuild.guildSymbol.shade;
                this.spriteGuildPattern.spriteName = this.mRivalPlayer.MyGuild.guildSymbol.pattern;
            }
        }
        

        /// <summary>
        /// Does nothing before SetData supplies a rival. Otherwise it resizes the scroll view to
        /// the current list, placeholders included.
        /// </summary>
        void Refresh()
        {
            if (this.mRivalPlayer == null)
            {
                return;
            }

            this.scrollViewPvpEnemyShip.RefreshScrollView(mBattleShipList.Count,true);
          
        }

        /// <summary>
        /// Performs the same resize as Refresh but without the rival check. It is needed after
        /// AddSetInstallationShip grows the list, so the new slot gets an item.
        /// </summary>
        public void RefreshBattleShipListScrollView()
        {
            this.scrollViewPvpEnemyShip.RefreshScrollView(mBattleShipList.Count, true);
        }

        /// <summary>
        /// Counts list entries minus dead flags, e.g. 5 ships with 2 flagged dead gives 3. Every
        /// dead flag in the table is subtracted, whether or not its id is in the list.
        /// </summary>
        int GetAliveBattleShipTotalCount()
        {
            int totalShipNum = mBattleShipList.Count;

            foreach (var item in mCountedShipsDeadStatusDict)
            {
                if (item.Value == true)
                {
                    totalShipNum -= 1;
                }
            }
            return totalShipNum;
        }

        /// <summary>
        /// The new id is one above the highest id in the list, e.g. ids 3, 7 and 12 give 13. Each
        /// placeholder added to the list pushes the next id higher. An empty list starts at 100001.
        /// </summary>
        BattleShipModel CreateSetInstallationBattleShip()
        {
            int shipId = -1;
            foreach (BattleShipModel battleShip in mBattleShipList)
            {
                if (battleShip.Id > shipId)
                {
                    shipId = battleShip.Id;
                }
            }

            if (shipId == -1)
            {
                shipId = 100000;
            }

            int newShipId = shipId + 1;

            BattleShipModel battleShipModel = new BattleShipModel(this.mRivalPlayer.Uin);
            battleShipModel.Id = newShipId;
            battleShipModel.Level = 1;

            return battleShipModel;
        }

        /// <summary>
        /// A key that is already registered is ignored, so each set-installation gets exactly one
        /// placeholder. The new ship starts alive, goes to the end of the list, and is entered in
        /// both key maps.
        /// </summary>
        public void AddSetInstallationShip(string setInstallationObjectKey)
        {
            if (mSetInstallationShipDict.ContainsKey(setInstallationObjectKey))
            {
                return;
            }

            BattleShipModel battleShip = CreateSetInstallationBattleShip();
            mCountedShipsDeadStatusDict.Add(battleShip.Id, false);
            mBattleShipList.Add(battleShip);
            mSetInstallationShipDict.Add(setInstallationObjectKey, battleShip);
            mSetInstallationShipIdToSetInstallationKeyDict.Add(battleShip.Id, setInstallationObjectKey);
        }

        /// <summary>
        /// Scroll view callback that skips out-of-range indices and null objects. The dead flag
        /// defaults to false. Placeholder ships get their status from the rival battle status by
        /// key, which must still hold that key.
        /// </summary>
        void RefreshRivalShipItem(GameObject go, int finalIndex)
        {
            if (go == null || finalIndex < 0 || finalIndex >= mBattleShipList.Count)
            {
                return;
            }

            BattleShipModel battleShipModel = this.mBattleShipList[finalIndex];

            bool dead = false;
            if (this.mCountedShipsDeadStatusDict.ContainsKey(battleShipModel.Id))
            {
                dead = this.mCountedShipsDeadStatusDict[battleShipModel.Id];
            }

            UIBattleHud_RivalBattleShipItem comp = go.GetComponent<UIBattleHud_RivalBattleShipItem>();
            SetInstallationObjectStatus setInstallationObjectStatus = null;
            if (mSetInstallationShipIdToSetInstallationKeyDict.ContainsKey(battleShipModel.Id))
            {
                string setInstallationObjectKey = mSetInstallationShipIdToSetInstallationKeyDict[battleShipModel.Id];
                setInstallationObjectStatus = BattleProcess.Instance.RivalPlayerBattleStatus.setInstallationObjectStatusDict[setInstallationObjectKey];
            }
            comp.Refresh(battleShipModel, dead, setInstallationObjectStatus);
        }

        /// <summary>
        /// The stored flag changes only for ids already in the table. Only an active pooled item
        /// currently showing the ship is updated; a ship scrolled out of view gets its mark from
        /// the table when the scroll view binds it again.
        /// </summary>
        public void MarkShipDead(int shipId, bool dead = true)
        {
            if (mCountedShipsDeadStatusDict.ContainsKey(shipId))
            {
                mCountedShipsDeadStatusDict[shipId] = dead;
            }
            
            for (int i = 0; i < mBattleShipItemList.Count; i++)
            {
                if (mBattleShipItemList[i].ShipId == shipId
                    && mBattleShipItemList[i].gameObject.activeSelf)
                {
                    mBattleShipItemList[i].MarkShipDead(dead);
                    break;
                }
            }
        }

        /// <summary>
        /// Unknown keys are ignored; known keys mark their placeholder ship dead.
        /// </summary>
        public void MarkSetInstallationObjectDead(string setInstallationObjectKey)
        {
            int setInstallationShipId = 0;
            if (mSetInstallationShipDict.ContainsKey(setInstallationObjectKey))
            {
                setInstallationShipId = mSetInstallationShipDict[setInstallationObjectKey].Id;
                MarkShipDead(setInstallationShipId, true);
            }
        }

        /// <summary>
        /// Goes by each pooled item's own dead flag, including items that are not currently active.
        /// </summary>
        public void PlayHighlightEffectOnAliveShipItems()
        {
            for (int i=0;i<mBattleShipItemList.Count;i++)
            {
                UIBattleHud_RivalBattleShipItem item = mBattleShipItemList[i];
                if (item.HasBeenDead == false)
                {
                    item.PlayHightlightEffect();
                }
            }
        }

        public void StopHighlightEffectOnAliveShipItems()
        {
            for (int i = 0; i < mBattleShipItemList.Count; i++)
            {
                UIBattleHud_RivalBattleShipItem item = mBattleShipItemList[i];
                if (item.HasBeenDead == false)
                {
                    item.StopHighlightEffect();
                }
            }
        }

        /// <summary>
        /// Returns the first pooled item bound to this ship id, or null for a null model or a ship
        /// that no item is bound to. Whether the item is active is not checked.
        /// </summary>
        public UIBattleHud_RivalBattleShipItem GetBattleShipItem(BattleShipModel battleShipModel)
        {
            if (battleShipModel == null)
            {
                return null;
            }

            for (int i = 0; i < mBattleShipItemList.Count; i++)
            {
                UIBattleHud_RivalBattleShipItem item = mBattleShipItemList[i];
                if (item.ShipId == battleShipModel.Id)
                {
                    return item;
                }
            }

            return null;
        }
        
        #endregion
    }

    /// <summary>
    /// Orders ships ascending by prototype quality, then prototype HP, then level, returning 0 only
    /// when all three match. For example, quality 2 sorts before quality 3 whatever the HP. Both
    /// ships need a non-null Protype.
    /// </summary>
    public class EnemyBattleShipComparer : IComparer<BattleShipModel>
    {
        public static EnemyBattleShipComparer DefaultComparer = new EnemyBattleShipComparer();

        int IComparer<BattleShipModel>.Compare(BattleShipModel item1, BattleShipModel item2)
        {
            if (item1.Protype.Quality > item2.Protype.Quality)
            {
                return 1;
            }
            if (item1.Protype.Quality < item2.Protype.Quality)
            {
                return -1;
            }

            if (item1.Protype.Hp > item2.Protype.Hp)
            {
                return 1;
            }
            if (item1.Protype.Hp < item2.Protype.Hp)
            {
                return -1;
            }

            if (item1.Level > item2.Level)
            {
                return 1;
            }
            if (item1.Level < item2.Level)
            {
                return -1;
            }

            return 0;
        }
    }
}
