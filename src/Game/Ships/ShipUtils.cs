/*
 * Static helpers for ship screens. They lazily load and cache two icon atlases from asset bundles,
 * and work out how many cards a battle ship needs or may hold from the upgrade rows in DataBase.
 * They also build localized names and name-with-level titles, map ship quality to label styling,
 * color tags and sprite names, and assemble lists of skill display entries. The card-count methods
 * build on each other: the storable maximum adds a per-quality allowance to the remaining-to-full
 * count. Three skill-list builders walk a ship's level chain by calling
 * DataBase.GetNextLevelBattleShipProtype until it returns null or a row with a negative UpgradeId,
 * comparing the four slots Pskill1, Pskill2, Nskill1 and Nskill2 level by level; the fourth
 * compares two given levels. The two cached atlases are the only state the class keeps between
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;

using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;

using DG.Tweening;

namespace Telnenex.SailCraft.Game.Ships
{
    public static class ShipUtils
    {
        /// <summary>
        /// Cached ship icon atlas; stays null until ShipIconAtlas is first read with the bundle
        /// available.
        /// </summary>
        private static UIAtlas mShipIconAtlas = null;
        public static UIAtlas ShipIconAtlas
        {
            get
            {
                // Loads only on the first successful access. Unity's overloaded null comparison
                // also treats a destroyed atlas as null, so a destroyed atlas would be loaded
                // again here.
                if(mShipIconAtlas == null)
                {
                    UnityEngine.AssetBundle imageAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");
                    // A Unity object converts to false when it is null or destroyed, so the load
                    // is skipped and nothing is cached; the next read of the property tries again.
                    if(imageAssetBundle)
                    {
                        // Loads the "ShipIconAtlas" prefab from the bundle and keeps its UIAtlas
                        // component; later reads return this same instance.
                        mShipIconAtlas = imageAssetBundle.LoadAsset<GameObject>("ShipIconAtlas").GetComponent<UIAtlas>();
                    }
                }
                return mShipIconAtlas;
            }
        }

        /// <summary>
        /// Cached skill icon atlas, filled on the first read of ShipSkillIconAtlas.
        /// </summary>
        private static UIAtlas mShipSkillIconAtlas = null;
        public static UIAtlas ShipSkillIconAtlas
        {
            get
            {
                if(mShipSkillIconAtlas == null)
                {
                    // Loads the "SkillIconAtlas" prefab from the skill icon bundle and keeps its
                    // UIAtlas component for every later read.
                    mShipSkillIconAtlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>(
                        "SkillIconAtlas").GetComponent<UIAtlas>();
                }
                return mShipSkillIconAtlas;
            }
        }

        //---------------------------------------------------
        // BattleShip
        //---------------------------------------------------
        /// <summary>
        /// 获取战船升到满级还需要的卡牌数
        /// </summary>
        public static int GetNeededCardCountRiseToFullLevel(BattleShipModel model)
        {
            // A missing model or prototype counts as needing no cards, and GetMaxCardCountCanStore
            // then reports only the per-quality allowance.
            if (model == null)
            {
                return 0;
            }
            BattleShipProtype protype = model.Protype;
            if (protype == null)
            {
                return 0;
            }
            // At the top level nothing more is consumed, so the result is the negated count of
            // cards held: holding 5 gives -5. GetMaxCardCountCanStore adds to this value, so held
            // cards reduce the room it reports.
            if (model.IsTopLevel())
            {
                return -model.CardNum;
            }
            // Running total of card costs for every upgrade still ahead of the ship.
            int count = 0;
            // 叠加计算升级所需总卡牌数量
            BattleShipUpgradeProtype upgradeProtype = DataBase.Instance.GetBattleShipUpgradeProtype(protype.Quality, protype.Level + 1);
            while (upgradeProtype != null)
            {
                count += upgradeProtype.Card;
                // Keys the next lookup on the row just read, so the chain follows the quality and
                // level stored in the table rather than the model's own fields.
                upgradeProtype = DataBase.Instance.GetBattleShipUpgradeProtype(upgradeProtype.Quality, upgradeProtype.Level + 1);
            }
            return count - model.CardNum;
        }

        /// <summary>
        /// 获取战船 最大可容纳的卡牌数
        /// </summary>
        public static int GetMaxCardCountCanStore(BattleShipModel model)
        {
            // A null model gives 0 before the config dictionary is indexed by the prototype's
            // quality.
            if (model == null)
            {
                return 0;
            }
            // Per-quality number of cards the ship may keep beyond what upgrading to full level
            // consumes.
            int extraCardLimit = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[model.Protype.Quality];
            // The remaining need is already net of cards held, so the sum is the room left.
            // Needing 18 with an allowance of 50 gives 68, and a top-level ship holding 5 with the
            // same allowance gives 45.
            return GetNeededCardCountRiseToFullLevel(model) + extraCardLimit;
        }
        //-------------------------------------------------------
        // for common
        /// <summary>
        /// 获取战船彩色卡片的名称
        /// </summary>
        public static void GetColoredCardTitle(BattleShipProtype protype, int count, out string title, out string subTitle)
        {
            // Resolves the localized name first, then delegates to the overload that takes quality
            // and name directly.
            string shipName = GetShipName(protype);
            GetColoredCardTitle(protype.Quality, shipName, count, out title, out subTitle);
        }
        /// <summary>
        /// Sets the title to the given name and the subtitle to the count with an "x" prefix, so
        /// count 3 gives "x3".
        /// </summary>
        public static void GetColoredCardTitle(EnumShipQuality quality, string name, int count, out string title, out string subTitle)
        {
            title = name;
            subTitle = string.Format("x{0}", count);
        }

        /// <summary>
        /// 获取战船称号
        /// </summary>
        public static void GetBattleShipTitleAndLevel(BattleShipProtype protype, int level, out string title, out string subTitle)
        {
            // Battle ship variant; forwards unchanged to GetShipTitleAndLevel, which accepts any
            // ShipBaseProtype.
            GetShipTitleAndLevel(protype, level, out title, out subTitle);
        }

        /// <summary>
        /// 获取任何类型船称号
        /// </summary>
        public static void GetShipTitleAndLevel(ShipBaseProtype protype, int level, out string title, out string subTitle)
        {
            // The title is the localized name. The subtitle fills the localized
            // "text_level_format" pattern with the level as its only argument, {0}.
            title = GetShipName(protype);
            subTitle = string.Format(MyLocalization.GetString("text_level_format"), level);
        }

        /// <summary>
        /// Returns only the localized name, with no level attached.
        /// </summary>
        public static string GetShipTitle(BattleShipProtype protype)
        {
            string shipName = GetShipName(protype);
            return shipName;
        }

        /// <summary>
        /// Looks the prototype's NameKey up in MyLocalization; every name and title helper in this
        /// class goes through here.
        /// </summary>
        public static string GetShipName(ShipBaseProtype protype)
        {
            string shipName = MyLocalization.GetString(protype.NameKey);
            return shipName;
        }

        /// <summary>
        /// Styles a label for a ship quality with an eight-direction black outline, a top-to-bottom
        /// gradient and a second effect color chosen per quality. Colors are written as 0–255
        /// channel values divided by 255 to fit Unity's 0–1 Color range, so 255 / 255f is 1 and 128
        /// / 255f is about 0.5.
        /// </summary>
        public static void SetBattleShipTitleTextGradientColor(UILabel label, EnumShipQuality shipQuality)
        {
            // These shared settings are applied before the switch, so each quality case below only
            // needs to set colors; the None case undoes them.
            label.applyGradient = true;
            label.effectStyle = UILabel.Effect.Outline8;
            // Opaque black outline used for all qualities except None.
            label.effectColor = new Color(0, 0, 0, 1);
            label.effectDistance = new Vector2(1000, 1003);
            switch (shipQuality)
            {
                case EnumShipQuality.Common:
                    // Each named quality sets the same three colors: gradient top, gradient bottom
                    // and effect2Color.
                    label.gradientTop = new Color(159 / 255.0f, 246 / 255.0f, 163 / 255.0f, 1f);
                    label.gradientBottom = new Color(28 / 255.0f, 128 / 255.0f, 51 / 255.0f, 1f);
                    label.effect2Color = new Color(0 / 255.0f, 92 / 255.0f, 61 / 255.0f, 1f);
                    break;
                case EnumShipQuality.Rare:
                    label.gradientTop = new Color(159 / 255f, 221 / 255f, 246 / 255f, 1f);
                    label.gradientBottom = new Color(26 / 255f, 109 / 255f, 186 / 255f, 1f);
                    label.effect2Color = new Color(3 / 255f, 75 / 255f, 142 / 255f, 1f);
                    break;
                case EnumShipQuality.Epic:
                    label.gradientTop = new Color(207 / 255f, 157 / 255f, 239 / 255f, 1f);
                    label.gradientBottom = new Color(140 / 255f, 17 / 255f, 175 / 255f, 1f);
                    label.effect2Color = new Color(129 / 255f, 41 / 255f, 148 / 255f, 1f);
                    break;
                case EnumShipQuality.Legendary:
                    label.gradientTop = new Color(255 / 255f, 190 / 255f, 147 / 255f, 1f);
                    label.gradientBottom = new Color(223 / 255f, 86 / 255f, 3 / 255f, 1f);
                    label.effect2Color = new Color(163 / 255f, 65 / 255f, 5 / 255f, 1f);
                    break;
                // None switches to a plain shadow with a small offset, turns the gradient off and
                // draws the text in opaque white, overriding the outline settings applied above.
                case EnumShipQuality.None:
                    label.effectStyle = UILabel.Effect.Shadow;
                    label.effectDistance = new Vector2(1, 2);
                    label.applyGradient = false;
                    label.color = new Color(1f, 1f, 1f, 1f);
                    break;
                // Any other quality sets only the two gradient colors, so effect2Color keeps
                // whatever value the label already had.
                default:
                    label.gradientTop = new Color(207 / 255f, 157 / 255f, 239 / 255f, 1f);
                    label.gradientBottom = new Color(140 / 255f, 17 / 255f, 275 / 255f, 1f);
                    break;
            }
        }

        /// <summary>
        /// Returns a color tag to prefix label text, in the bracketed RRGGBB form that NGUI label
        /// markup uses for inline color. The hex values match the RGB channels of
        /// GetBattleShipTitleTextNormalColor for the same quality; for example, "[41C356]" is 65,
        /// 195, 86. None and unknown qualities get white.
        /// </summary>
        public static string GetBattleShipTitleColor(EnumShipQuality shipQuality)
        {
            string color;
            switch (shipQuality)
            {
                case EnumShipQuality.Common:
                    color = "[41C356]";
                    break;
                case EnumShipQuality.Rare:
                    color = "[50D0FF]";
                    break;
                case EnumShipQuality.Epic:
                    color = "[C26CF7]";
                    break;
                case EnumShipQuality.Legendary:
                    color = "[FFA250]";
                    break;
                case EnumShipQuality.None:
                    color = "[FFFFFF]";
                    break;
                default:
                    color = "[FFFFFF]";
                    break;
            }
            return color;
        }

        /// <summary>
        /// Gives the same per-quality colors as GetBattleShipTitleColor, but as a Color that can be
        /// assigned directly; None and unknown qualities give opaque white.
        /// </summary>
        public static Color GetBattleShipTitleTextNormalColor(EnumShipQuality shipQuality)
        {
            // This default is replaced in every branch of the switch below.
            Color outlineColor = new Color();
            switch (shipQuality)
            {
                case EnumShipQuality.Common:
                    outlineColor = new Color(65 / 255.0f, 195 / 255.0f, 86 / 255.0f, 1f);
                    break;
                case EnumShipQuality.Rare:
                    outlineColor = new Color(80 / 255.0f, 208 / 255.0f, 255 / 255.0f, 1f);
                    break;
                case EnumShipQuality.Epic:
                    outlineColor = new Color(194 / 255.0f, 108 / 255.0f, 247 / 255.0f, 1f);
                    break;
                case EnumShipQuality.Legendary:
                    outlineColor = new Color(255 / 255.0f, 162 / 255.0f, 80 / 255.0f, 1f);
                    break;
                case EnumShipQuality.None:
                    outlineColor = new Color(1f, 1f, 1f, 1f);
                    break;
                default:
                    outlineColor = new Color(1f, 1f, 1f, 1f);
                    break;
            }
            return outlineColor;
        }

        /// <summary>
        /// Extension method, so it can be called as label.SetBattleShipRarityTypeColorOutline8().
        /// It turns the gradient off and applies fixed outline colors whatever the ship's quality.
        /// </summary>
        public static void SetBattleShipRarityTypeColorOutline8(this UILabel label)
        {
            label.applyGradient = false;
            label.effectStyle = UILabel.Effect.Outline8;
            label.effectColor = new Color(0f, 4/255f, 63/255.0f, 1f);
            label.effect2Color = new Color(0f, 12/255f, 69/255.0f, 1f);
            label.effectDistance = new Vector2(1000, 1002);
        }

        /// <summary>
        /// 获取 战船 描述 名称+等级 字符串
        /// </summary>
        public static string GetBattleShipTitleWithLevel(BattleShipModel battleShipModel)
        {
            // Fills the localized "text_shipnameandlevel" pattern with the name as {0} and the
            // model's current Level as {1}.
            string shipName = GetShipName(battleShipModel.Protype);
            string title = string.Format(string.Format(MyLocalization.GetString("text_shipnameandlevel"),
                shipName, battleShipModel.Level));
            return title;
        }

        public static string GetBattleShipTitleWithLevel(BattleShipProtype battleShipProtype)
        {
            // Same as the model overload, except the level comes from the prototype row itself.
            string shipName = GetShipName(battleShipProtype);
            string title = string.Format(string.Format(MyLocalization.GetString("text_shipnameandlevel"),
                shipName, battleShipProtype.Level));
            return title;
        }

        public static string GetBattleShipShapeSpriteName(BattleShipProtype battleShipProtype)
        {
            // Builds the sprite name from the numeric Shape, so Shape 3 gives "shipshape_3".
            return string.Format("shipshape_{0}", battleShipProtype.Shape);
        }

        /// <summary>
        /// 获取 功能船 描述 名称+等级 字符串
        /// </summary>
        public static string GetFunctionShipTitleWithLevel(FunctionShipBaseProtype functionShipBaseProtype)
        {
            // The name-and-level title is built the same way as for battle ships.
            string shipName = GetShipName(functionShipBaseProtype);
            string title = string.Format(string.Format(MyLocalization.GetString("text_shipnameandlevel"),
                shipName, functionShipBaseProtype.Level));
            // Lab ships drop the level and show only their localized name. Type is stored as an
            // int, hence the enum is cast before comparing.
            if (functionShipBaseProtype.Type == (int)EnumShipType.LabShip)
            {
                title = MyLocalization.GetString(functionShipBaseProtype.NameKey);
            }
            return title;
        }

        /// <summary>
        /// 获取 战船种族 信息类别
        /// </summary>
        public static string GetBattleShipRaceText(BattleShipProtype battleShipProtype)
        {
            // Forwards the prototype's race to the enum overload.
            EnumBattleShipRace shipRaceType = battleShipProtype.Race;
            return GetBattleShipRaceText(shipRaceType);
        }

        public static string GetBattleShipRaceText(EnumBattleShipRace shipRaceType)
        {
            // Stays empty unless a known race matches, so None and unknown races produce an empty
            // string.
            string shipRaceTypeText = string.Empty;
            switch (shipRaceType)
            {
                case EnumBattleShipRace.Human:
                    shipRaceTypeText = MyLocalization.GetString("text_shipracehumanity_des");
                    break;
                case EnumBattleShipRace.Dwarf:
                    shipRaceTypeText = MyLocalization.GetString("text_shipracedwarf_des");
                    break;
                case EnumBattleShipRace.Elf:
                    shipRaceTypeText = MyLocalization.GetString("text_shipracesprite_des");
                    break;
                case EnumBattleShipRace.None:
                default:
                    break;
            }
            return shipRaceTypeText;
        }

        /// <summary>
        /// 获取 战船 技能列表 升级图标显示
        /// </summary>
        public static List<UIBattleShipSkillItemInfo> GetUIBattleShipSkillItemInfoList(BattleShipProtype battleShipProtype)
        {
            // Builds the skill entries for the upgrade view in two passes over the four slots. The
            // first pass compares the current level with the next one; the second walks later
            // levels to fill the slots the first pass left open. allId collects skill ids already
            // handled so the walk never lists them again, and each isAdd flag turns false once its
            // slot is settled.
            List<UIBattleShipSkillItemInfo> skillInfos = new List<UIBattleShipSkillItemInfo>();
            // This is null when there is no next level. A next row with a negative UpgradeId is
            // treated the same way, so a top-level ship skips the first pass and the walk below
            // adds nothing, giving an empty list.
            BattleShipProtype nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(battleShipProtype);
            List<int> allId = new List<int>();
            bool isAddPSkill1 = true;
            bool isAddPSkill2 = true;
            bool isAddNSkill1 = true;
            bool isAddNSkill2 = true;
            // The first pass runs only when the ship can still upgrade.
            if (nextLevelBattleShipProtype != null && nextLevelBattleShipProtype.UpgradeId >= 0)
            {
                if (nextLevelBattleShipProtype.Pskill1 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill1);
                    SkillProtype currentPSkill1 = DataBase.Instance.GetSkillProtype(battleShipProtype.Pskill1);
                    if(nextSkillProtype != null)
                    {
                        // When the slot is already filled now, the entry shows the current skill
                        // with the next level's number in both level arguments. The fourth
                        // argument is true only when the next level swaps in a different skill id.
                        // The same pattern repeats for Pskill2, Nskill1 and Nskill2 below.
                        if (battleShipProtype.Pskill1 > 0)
                        {
                            if (nextLevelBattleShipProtype.Pskill1 != battleShipProtype.Pskill1)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            }
                            else
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, false, false));
                            }
                        }
                        else
                        {
                            // When the slot is empty now but filled at the next level, the entry
                            // shows the next level's skill, passes the current level as the third
                            // argument and sets the fifth argument true.
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, true));
                        }
                        // Settles the slot and records the next level's id, even when the entry
                        // shows the current skill; the current skill's own id is not recorded.
                        isAddPSkill1 = false;
                        allId.Add(nextLevelBattleShipProtype.Pskill1);
                    }
                }
                if (nextLevelBattleShipProtype.Pskill2 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill2);
                    SkillProtype currentSkillProtype = DataBase.Instance.GetSkillProtype(battleShipProtype.Pskill2);
                    if (nextSkillProtype != null)
                    {
                        if (battleShipProtype.Pskill2 > 0)
                        {
                            if (nextLevelBattleShipProtype.Pskill2 != battleShipProtype.Pskill2)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            }
                            else
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, false, false));
                            }
                        }
                        else
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, true));
                        }
                        isAddPSkill2 = false;
                        allId.Add(nextLevelBattleShipProtype.Pskill2);
                    }
                }
                if (nextLevelBattleShipProtype.Nskill1 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill1);
                    SkillProtype currentSkillProtype = DataBase.Instance.GetSkillProtype(battleShipProtype.Nskill1);
                    if (nextSkillProtype != null)
                    {
                        if (battleShipProtype.Nskill1 > 0)
                        {
                            if (nextLevelBattleShipProtype.Nskill1 != battleShipProtype.Nskill1)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            }
                            else
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, false, false));
                            }
                        }
                        else
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, true));
                        }
                        isAddNSkill1 = false;
                        allId.Add(nextLevelBattleShipProtype.Nskill1);
                    }
                    // Nskill2 is examined only when the next level has an Nskill1 above 0, because
                    // this check sits inside the Nskill1 block. The same nesting appears in
                    // GetUIBattleShipSkillShowUpgradeSkillList and GetChangeBattleShipSkillInfo.
                    if (nextLevelBattleShipProtype.Nskill2 > 0)
                    {
                        SkillProtype nextSkillProtype1 = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill2);
                        SkillProtype currentSkillProtype1 = DataBase.Instance.GetSkillProtype(battleShipProtype.Nskill2);
                        if (nextSkillProtype1 != null)
                        {
                            if (battleShipProtype.Nskill2 > 0)
                            {
                                if(nextLevelBattleShipProtype.Nskill2 != battleShipProtype.Nskill2)
                                {
                                    skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype1, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                                }else
                                {
                                    skillInfos.Add(new UIBattleShipSkillItemInfo(currentSkillProtype1, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, false, false));
                                }
                            }
                            else
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype1, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, true));
                            }
                            isAddNSkill2 = false;
                            allId.Add(nextLevelBattleShipProtype.Nskill2);
                        }
                    }
                }
            }
            // The second pass walks every level from the next one onward until the chain ends or
            // UpgradeId turns negative. A slot still open takes the first skill id not yet in
            // allId whose skill is found, passing the level where it appears and the current level
            // as the second and third arguments. For example, if a level-1 ship has no Nskill1,
            // level 2 has none and level 4 introduces one, the first pass skips that slot and the
            // walk adds the level-4 skill.
            for (nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(battleShipProtype);
                nextLevelBattleShipProtype != null && nextLevelBattleShipProtype.UpgradeId >= 0;
                nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(nextLevelBattleShipProtype))
            {
                // Logs the id and UpgradeId of each level visited.
                LoggerSingleton<AppLogger>.Info("CurrentLevel: {0}, NextLevel UpgradeId: {1}", new object[] { nextLevelBattleShipProtype.Id, nextLevelBattleShipProtype.UpgradeId });
                // For Pskill1 the walk does not close the slot after adding an entry, so each
                // further new Pskill1 id along the chain also gets an entry. The other three slots
                // stop at their first addition.
                if (nextLevelBattleShipProtype.Pskill1 > 0 && !allId.Contains(nextLevelBattleShipProtype.Pskill1) && isAddPSkill1)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill1);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Pskill1);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                    }
                }
                if (nextLevelBattleShipProtype.Pskill2 > 0 && !allId.Contains(nextLevelBattleShipProtype.Pskill2) && isAddPSkill2)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill2);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Pskill2);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddPSkill2 = false;
                    }
                }
                if (nextLevelBattleShipProtype.Nskill1 > 0 && !allId.Contains(nextLevelBattleShipProtype.Nskill1) && isAddNSkill1)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill1);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Nskill1);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddNSkill1 = false;
                    }
                }
                if (nextLevelBattleShipProtype.Nskill2 > 0 && !allId.Contains(nextLevelBattleShipProtype.Nskill2) && isAddNSkill2)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill2);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Nskill2);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddNSkill2 = false;
                    }
                }
            }
            return skillInfos;
        }

        /// <summary>
        /// 获取 战船 技能列表 升级图标显示
        /// </summary>
        public static List<UIBattleShipSkillItemInfo> GetUIBattleShipSkillShowUpgradeSkillList(BattleShipProtype battleShipProtype)
        {
            // Runs the same two passes as GetUIBattleShipSkillItemInfoList, but the first pass
            // lists only skills that the next level replaces. An entry is added, using the next
            // level's skill with the fourth argument true, only when both levels fill the slot
            // with different ids.
            List<UIBattleShipSkillItemInfo> skillInfos = new List<UIBattleShipSkillItemInfo>();
            BattleShipProtype nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(battleShipProtype);
            List<int> allId = new List<int>();
            bool isAddPSkill1 = true;
            bool isAddPSkill2 = true;
            bool isAddNSkill1 = true;
            bool isAddNSkill2 = true;
            if (nextLevelBattleShipProtype != null && nextLevelBattleShipProtype.UpgradeId >= 0)
            {
                if (nextLevelBattleShipProtype.Pskill1 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill1);
                    SkillProtype currentPSkill1 = DataBase.Instance.GetSkillProtype(battleShipProtype.Pskill1);
                    if (nextSkillProtype != null)
                    {
                        // Unchanged skills and newly gained skills add no entry here and leave the
                        // slot open. Their id is still recorded below, so the walk will not list
                        // that same id again but can list a later, different one for the slot.
                        if (battleShipProtype.Pskill1 > 0 && nextLevelBattleShipProtype.Pskill1 != battleShipProtype.Pskill1)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            isAddPSkill1 = false;
                        }
                        // The id is recorded whenever the next level's skill exists, whether or
                        // not an entry was added.
                        allId.Add(nextLevelBattleShipProtype.Pskill1);
                    }
                }
                if (nextLevelBattleShipProtype.Pskill2 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill2);
                    SkillProtype currentSkillProtype = DataBase.Instance.GetSkillProtype(battleShipProtype.Pskill2);
                    if (nextSkillProtype != null)
                    {
                        if (battleShipProtype.Pskill2 > 0 && nextLevelBattleShipProtype.Pskill2 != battleShipProtype.Pskill2)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            isAddPSkill2 = false;
                        }
                        allId.Add(nextLevelBattleShipProtype.Pskill2);
                    }
                }
                if (nextLevelBattleShipProtype.Nskill1 > 0)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill1);
                    SkillProtype currentSkillProtype = DataBase.Instance.GetSkillProtype(battleShipProtype.Nskill1);
                    if (nextSkillProtype != null)
                    {
                        if (battleShipProtype.Nskill1 > 0 && nextLevelBattleShipProtype.Nskill1 != battleShipProtype.Nskill1)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                            isAddNSkill1 = false;
                        }
                        allId.Add(nextLevelBattleShipProtype.Nskill1);
                    }
                    if (nextLevelBattleShipProtype.Nskill2 > 0)
                    {
                        SkillProtype nextSkillProtype1 = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill2);
                        SkillProtype currentSkillProtype1 = DataBase.Instance.GetSkillProtype(battleShipProtype.Nskill2);
                        if (nextSkillProtype1 != null)
                        {
                            if (battleShipProtype.Nskill2 > 0 && nextLevelBattleShipProtype.Nskill2 != battleShipProtype.Nskill2)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype1, nextLevelBattleShipProtype.Level, nextLevelBattleShipProtype.Level, true, false));
                                isAddNSkill2 = false; 
                            }
                            allId.Add(nextLevelBattleShipProtype.Nskill2);
                        }
                    }
                }
            }
            // The walk matches GetUIBattleShipSkillItemInfoList, except that every slot, Pskill1
            // included, closes after its first addition. Example: the current Pskill1 is 101, the
            // next level keeps 101 and level 5 changes it to 102. The first pass adds nothing but
            // records 101, and the walk then adds 102 at level 5.
            for (nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(battleShipProtype);
                nextLevelBattleShipProtype != null && nextLevelBattleShipProtype.UpgradeId >= 0;
                nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(nextLevelBattleShipProtype))
            {
                // Logs the id and UpgradeId of each level visited.
                LoggerSingleton<AppLogger>.Info("CurrentLevel: {0}, NextLevel UpgradeId: {1}", new object[] { nextLevelBattleShipProtype.Id, nextLevelBattleShipProtype.UpgradeId });
                if (nextLevelBattleShipProtype.Pskill1 > 0 && !allId.Contains(nextLevelBattleShipProtype.Pskill1) && isAddPSkill1)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill1);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Pskill1);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddPSkill1 = false;
                    }
                }
                if (nextLevelBattleShipProtype.Pskill2 > 0 && !allId.Contains(nextLevelBattleShipProtype.Pskill2) && isAddPSkill2)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Pskill2);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Pskill2);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddPSkill2 = false;
                    }
                }
                if (nextLevelBattleShipProtype.Nskill1 > 0 && !allId.Contains(nextLevelBattleShipProtype.Nskill1) && isAddNSkill1)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill1);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Nskill1);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddNSkill1 = false;
                    }
                }
                if (nextLevelBattleShipProtype.Nskill2 > 0 && !allId.Contains(nextLevelBattleShipProtype.Nskill2) && isAddNSkill2)
                {
                    SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill2);
                    if (nextSkillProtype != null)
                    {
                        allId.Add(nextLevelBattleShipProtype.Nskill2);
                        skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, battleShipProtype.Level, false, false));
                        isAddNSkill2 = false;
                    }
                }
            }
            return skillInfos;
        }

        /// <summary>
        /// 获取改变名字的技能
        /// </summary>
        public static List<UIBattleShipSkillItemInfo> GetChangeBattleShipSkillInfo(BattleShipProtype currentLevelBattleShipProtype, BattleShipProtype preBattleShipProtype)
        {
            // Lists the skills that differ between a previous level and the current one. A null
            // current level gives an empty list.
            List<UIBattleShipSkillItemInfo> skillInfos = new List<UIBattleShipSkillItemInfo>();
            List<int> allId = new List<int>();
            if(currentLevelBattleShipProtype != null)
            {
                if (preBattleShipProtype != null)
                {
                    // The lookup happens before the comparison. With a previous level, each slot
                    // can add an entry in one of two ways: a replaced skill, where the previous id
                    // is above 0 and differs, gets the fourth argument true; a skill filling a
                    // slot that was empty before gets the fifth argument true, but only if the
                    // lookup returns one. Unchanged slots add nothing.
                    SkillProtype currentPSkill1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill1);
                    if (preBattleShipProtype.Pskill1 > 0)
                    {
                        if(preBattleShipProtype.Pskill1 != currentLevelBattleShipProtype.Pskill1)
                        {
                            // Both level arguments carry the current level in every entry this
                            // method builds.
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Pskill1);
                        }                            
                    }
                    else
                    {
                        if(currentPSkill1 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, true));
                            allId.Add(currentLevelBattleShipProtype.Pskill1);
                        }
                    }


                    SkillProtype currentPSkill2 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill2);
                    if (preBattleShipProtype.Pskill2 > 0)
                    {
                        if(preBattleShipProtype.Pskill2 != currentLevelBattleShipProtype.Pskill2)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Pskill2);
                        }
                    }
                    else
                    {
                        if(currentPSkill2 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, true));
                            allId.Add(currentLevelBattleShipProtype.Pskill2);
                        }
                    }


                    SkillProtype currentNSkill1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill1);
                    if (preBattleShipProtype.Nskill1 > 0)
                    {
                        if (preBattleShipProtype.Nskill1 != currentLevelBattleShipProtype.Nskill1)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Nskill1);
                        }
                    }
                    else
                    {
                        if(currentNSkill1 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, true));
                            allId.Add(currentLevelBattleShipProtype.Nskill1);
                        }
                    }


                    SkillProtype currentNSkill2 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill2);
                    if (preBattleShipProtype.Nskill2 > 0)
                    {
                        if (preBattleShipProtype.Nskill2 != currentLevelBattleShipProtype.Nskill2)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Nskill2);
                        }
                    }
                    else
                    {
                        if(currentNSkill2 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, true));
                            allId.Add(currentLevelBattleShipProtype.Nskill2);
                        }
                    }
                }else
                {
                    // With no previous level, each filled slot whose skill is found is listed as
                    // changed, with the fourth argument true; Nskill2 is checked only when Nskill1
                    // is above 0.
                    if (currentLevelBattleShipProtype.Pskill1 > 0)
                    {
                        SkillProtype currentPSkill1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill1);
                        if (currentPSkill1 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Pskill1);
                        }
                    }
                    if (currentLevelBattleShipProtype.Pskill2 > 0)
                    {
                        SkillProtype currentPSkill2 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill2);
                        if (currentPSkill2 != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Pskill2);
                        }
                    }
                    if (currentLevelBattleShipProtype.Nskill1 > 0)
                    {
                        SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill1);
                        if (nextSkillProtype != null)
                        {
                            skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                            allId.Add(currentLevelBattleShipProtype.Nskill1);
                        }

                        if (currentLevelBattleShipProtype.Nskill2 > 0)
                        {
                            SkillProtype nextSkillProtype1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill2);
                            if (nextSkillProtype1 != null)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, true, false));
                                allId.Add(currentLevelBattleShipProtype.Nskill2);
                            }
                        }
                    }
                }
            }
            return skillInfos;
        }

        /// <summary>
        /// 获取战船当前等级的技能信息
        /// </summary>
        public static List<UIBattleShipSkillItemInfo> GetCurrentLevelBattleShipSkillInfos(BattleShipProtype currentLevelBattleShipProtype)
        {
            // Lists the skills the current level already has, in slot order Pskill1, Pskill2,
            // Nskill1, Nskill2, each at the current level with both flags false. A null input
            // gives an empty list.
            List<UIBattleShipSkillItemInfo> skillInfos = new List<UIBattleShipSkillItemInfo>();
            if (currentLevelBattleShipProtype != null)
            {
                if (currentLevelBattleShipProtype.Pskill1 > 0)
                {
                    SkillProtype currentPSkill1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill1);
                    if (currentPSkill1 != null)
                    {
                        skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, false));
                    }
                }

                if (currentLevelBattleShipProtype.Pskill2 > 0)
                {
                    SkillProtype currentPSkill2 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Pskill2);
                    if (currentPSkill2 != null)
                    {
                        skillInfos.Add(new UIBattleShipSkillItemInfo(currentPSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, false));
                    }
                }

                if (currentLevelBattleShipProtype.Nskill1 > 0)
                {
                    SkillProtype currentNSkill1 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill1);
                    if (currentNSkill1 != null)
                    {
                        skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill1, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, false));
                    }
                }else
                {
                    // When Nskill1 is empty now, this walks later levels and lists the first
                    // Nskill1 skill found, at the level where it appears and with the current
                    // level as the third argument; the break stops after that single entry. For
                    // example, a level-2 ship whose Nskill1 first appears at level 5 gets that
                    // skill listed at 5. The other slots get no such look-ahead.
                    for (BattleShipProtype nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(currentLevelBattleShipProtype);
                        nextLevelBattleShipProtype != null && nextLevelBattleShipProtype.UpgradeId >= 0;
                        nextLevelBattleShipProtype = DataBase.Instance.GetNextLevelBattleShipProtype(nextLevelBattleShipProtype))
                    {
                        if (nextLevelBattleShipProtype.Nskill1 > 0)
                        {
                            SkillProtype nextSkillProtype = DataBase.Instance.GetSkillProtype(nextLevelBattleShipProtype.Nskill1);
                            if (nextSkillProtype != null)
                            {
                                skillInfos.Add(new UIBattleShipSkillItemInfo(nextSkillProtype, nextLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, false));
                                break;
                            }
                        }
                    }
                }

                // Nskill2 is read from the current level only, whatever happened with Nskill1.
                if (currentLevelBattleShipProtype.Nskill2 > 0)
                {
                    SkillProtype currentNSkill2 = DataBase.Instance.GetSkillProtype(currentLevelBattleShipProtype.Nskill2);
                    if (currentNSkill2 != null)
                    {
                        skillInfos.Add(new UIBattleShipSkillItemInfo(currentNSkill2, currentLevelBattleShipProtype.Level, currentLevelBattleShipProtype.Level, false, false));
                    }
                }
            }
            return skillInfos;
        }

        public static string GetBattleShipQualityText(BattleShipProtype battleShipProtype)
        {
            return GetBattleShipQualityText(battleShipProtype.Quality);
        }
        public static string GetBattleShipQualityText(EnumShipQuality quality)
        {
            // Starts from the common text, so None and unknown qualities also read as common.
            string qualityString = MyLocalization.GetString("text_ship_quality_common");
            if (quality == EnumShipQuality.Common)
            {
                qualityString = MyLocalization.GetString("text_ship_quality_common");
            }
            else if (quality == EnumShipQuality.Rare)
            {
                qualityString = MyLocalization.GetString("text_ship_quality_rare");
            }
            else if (quality == EnumShipQuality.Epic)
            {
                qualityString = MyLocalization.GetString("text_ship_quality_epic");
            }
            else if (quality == EnumShipQuality.Legendary)
            {
                qualityString = MyLocalization.GetString("text_ship_quality_legendary");
            }
            return qualityString;
        }

        public static string GetBattleShipQuailtySpriteNameHaveArrow(BattleShipProtype battleShipProtype)
        {
            // The default covers a null prototype and any quality other than the four named ones.
            string resultString = "img_ship_level_common";
            if (battleShipProtype != null)
            {
                if (battleShipProtype.Quality == EnumShipQuality.Common)
                {
                    resultString = "img_ship_level_common";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Rare)
                {
                    resultString = "img_ship_level_rare";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Epic)
                {
                    resultString = "img_ship_level_epic";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Legendary)
                {
                    resultString = "img_ship_level_legendary";
                }
            }
            return resultString;
        }

        /// <summary>
        /// Maps quality to the level badge sprite. A null prototype, None and unknown qualities
        /// fall back to the common badge; the mapping gives the same names as
        /// GetBattleShipQuailtySpriteNameHaveArrow.
        /// </summary>
        public static string GetBattleShipQuailtySpriteName(BattleShipProtype battleShipProtype)
        {
            string resultString = "img_ship_level_common";
            if (battleShipProtype != null)
            {
                if (battleShipProtype.Quality == EnumShipQuality.Common)
                {
                    resultString = "img_ship_level_common";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Rare)
                {
                    resultString = "img_ship_level_rare";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Epic)
                {
                    resultString = "img_ship_level_epic";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Legendary)
                {
                    resultString = "img_ship_level_legendary";
                }
            }
            return resultString;
        }

        public static string GetBattleShipLitteIconSpriteName(BattleShipProtype battleShipProtype)
        {
            // Maps quality to the small icon sprite; None and unknown qualities use the common
            // icon.
            switch (battleShipProtype.Quality)
            {
                case EnumShipQuality.Common:
                    return "img_ship_common";
                case EnumShipQuality.Rare:
                    return "img_ship_rare";
                case EnumShipQuality.Epic:
                    return "img_ship_epic";
                case EnumShipQuality.Legendary:
                    return "img_ship_legendary";
                default:
                    return "img_ship_common";
            }
        }

        public static string GetBatttleShipQuailtyFrameSpriteName(BattleShipProtype battleShipProtype)
        {
            // Frame sprite per quality; a null prototype and other qualities fall back to the
            // common frame.
            string resultString = "img_common_frame";
            if (battleShipProtype != null)
            {
                if (battleShipProtype.Quality == EnumShipQuality.Common)
                {
                    resultString = "img_common_frame";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Rare)
                {
                    resultString = "img_rare_frame";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Epic)
                {
                    resultString = "img_epic_frame";
                }
                else if (battleShipProtype.Quality == EnumShipQuality.Legendary)
                {
                    resultString = "img_legendary_frame";
                }
            }
            return resultString;
        }

        public static string GetShipAppearanceName(ShipBaseProtype shipBaseProtype)
        {
            // A null prototype gives an empty name.
            if (shipBaseProtype == null)
            {
                return string.Empty;
            }
            // The appearance row's _main array is indexed by level minus one, and levels beyond
            // its length reuse the last entry. With three entries, level 2 gives _main[1] and
            // level 5 gives _main[2].
            ShipAppearance shipAppearance = DataBase.Instance.GetShipAppearance(shipBaseProtype.Appearance);
            if (shipBaseProtype.Level > shipAppearance._main.Length)
            {
                return shipAppearance._main[shipAppearance._main.Length - 1];
            }
            return shipAppearance._main[shipBaseProtype.Level - 1];
        }

        /// <summary>
        /// Plays the DOTweenAnimation on the object if it has one; objects without it are left
        /// untouched.
        /// </summary>
        public static void PlayDoTweenShipUpgradeArrowAnimation(GameObject arrowObj)
        {
            if (arrowObj.GetComponent<DG.Tweening.DOTweenAnimation>() != null)
            {
                arrowObj.GetComponent<DG.Tweening.DOTweenAnimation>().DOPlay();
            }
        }

        /// <summary>
        /// Pauses and then rewinds to the tween's start, so the arrow rests at its first frame and
        /// the next PlayDoTweenShipUpgradeArrowAnimation begins from the start.
        /// </summary>
        public static void StopDoTweenShipUpgradeArrowAnimation(GameObject arrowObj)
        {
            if (arrowObj.GetComponent<DG.Tweening.DOTweenAnimation>() != null)
            {
                arrowObj.GetComponent<DG.Tweening.DOTweenAnimation>().DOPause();
                arrowObj.GetComponent<DG.Tweening.DOTweenAnimation>().DORewind();
            }
        }

        public static string GetShipSelectedSFX(ShipBaseProtype shipBaseProtype)
        {
            string resultString = "sfx_button_selected_once";
            // Starts from the generic ship type, which is then replaced by one of the two branches
            // below.
            EnumShipType shipType = EnumShipType.Ship;
            // Battle ship prototypes map to BattleShip. Any other prototype is read as a
            // FunctionShipBaseProtype, and its int Type is cast to the enum.
            if(shipBaseProtype is BattleShipProtype)
            {
                shipType = EnumShipType.BattleShip;
            }else
            {
                shipType = (EnumShipType)((shipBaseProtype as FunctionShipBaseProtype).Type);
            }
            // Each known ship type has its own pick-up sound; the default gives the generic button
            // sound for any other type.
            switch (shipType)
            {
                case EnumShipType.MotherShip:
                    return resultString = "sfx_mothership_pick_once";
                case EnumShipType.MerchantShip:
                    return resultString = "sfx_merchant_pickup_once";
                case EnumShipType.GuildShip:
                    return resultString = "sfx_guildship_pickup_once";
                case EnumShipType.EnergyShip:
                    return resultString = "sfx_energyship_pickup_once";
                case EnumShipType.LabShip:
                    return resultString = "sfx_labship_pickup_once";
                case EnumShipType.ExplorationShip:
                    return resultString = "sfx_explorationship_pickup_once";
                case EnumShipType.BattleShip:
                    return resultString = "sfx_battleship_pickup_once";
                default:
                    return resultString = "sfx_button_selected_once";
            }
        }
    }
}
