/*
 * Fills a main quest reward card for a battleship from its prototype: name, icon, race, shape, sea
 * area and lucky values, card count, colour-coded frames and lights, and one icon per skill. The
 * four quality helpers turn Quality into sprite names that share one colour per quality. The skill
 * grid is resized to the skill list before each child gets its skill. Calling SetData again on the
 * same card rewrites the labels and sprites and grows or trims the skill grid to the new skill
 * count.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMainQuestRewardBattleShipCtrl : MonoBehaviour
    {
        public UISprite spriteTitleBackLight;
        public UISprite spriteTitleLight;
        public UISprite spriteBackground;
        public UISprite spriteInfoBackground;
        public UILabel labelTitle;
        public UISprite spriteShipIcon;
        public UILabel labelRace;
        public UISprite spriteShape;
        public UILabel labelSeaArea;
        public UILabel labelLucky;
        public UILabel labelShipCardCount;
        public UIGrid skillItemsGrid;
        public UIShipAttrItemControl ShipProtypeAttrSeaArea;
        public UIShipAttrItemControl ShipProtypeAttrLucky;
        private ShipAttrItem mShipAttrSeaArea;
        private ShipAttrItem mShipAttrLucky;
        /// <summary>
        /// Instantiated once per missing skill slot when the grid has fewer children than the ship
        /// has skills.
        /// </summary>
        public GameObject skillItemPrefab;


        private MainQuestRewardBattleShip mRewardBattleShip;

        public void SetData(MainQuestRewardBattleShip rewardBattleShip)
        {
            this.mRewardBattleShip = rewardBattleShip;

            BattleShipProtype bsp = rewardBattleShip.Protype;
            // Title name
            labelTitle.text = ShipUtils.GetShipName(bsp);
            // ship icon
            spriteShipIcon.atlas = ShipUtils.ShipIconAtlas;
            // The icon sprite is named by the prototype's Appearance value within the shared ship
            // icon atlas.
            spriteShipIcon.spriteName = bsp.Appearance;
            // 品质框，背面，光图
            spriteBackground.spriteName = GetQualityBackgroundSpriteName(bsp.Quality);
            // Together with the background above, all four quality sprites take the same colour;
            // Epic, for example, gives img_box_violet, img_backlight_violet, img_light_violet and
            // img_info_violet.
            spriteTitleBackLight.spriteName = GetQualityBackLightSpriteName(bsp.Quality);
            spriteTitleLight.spriteName = GetQualityTitleLightSpriteName(bsp.Quality);
            spriteInfoBackground.spriteName = GetQualityInfoBackgroundSpriteName(bsp.Quality);
            // shap
            spriteShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(bsp);
            // Resizes the widget to the new shape sprite's own pixel size, since shape sprites can
            // differ in size.
            spriteShape.MakePixelPerfect();
            // seaArea
            labelSeaArea.text = bsp.Seaarea.ToString();
            // lucky
            labelLucky.text = bsp.Lucky.ToString();
            // ship card count
            labelShipCardCount.text = string.Format("x{0}", mRewardBattleShip.Count);
            // race
            labelRace.text = ShipUtils.GetBattleShipRaceText(bsp);

            // Both attribute controls repeat the sea area and lucky values already written to the
            // plain labels, each wrapped in a ShipAttrItem of its own attribute type.
            mShipAttrSeaArea = new ShipAttrItem(ShipAttrItem.ShipAttrType.BattleShipSeaArea, bsp.Seaarea.ToString(), null ,false);
            ShipProtypeAttrSeaArea.SetData(mShipAttrSeaArea);
            mShipAttrLucky = new ShipAttrItem(ShipAttrItem.ShipAttrType.LucklyValue, bsp.Lucky.ToString(), null, false);
            ShipProtypeAttrLucky.SetData(mShipAttrLucky);

            /*************skill update******************/
            List<UIBattleShipSkillItemInfo> skillItemInfoList = ShipUtils.GetUIBattleShipSkillItemInfoList(bsp);
            // A null skill list leaves the grid and its existing children as they were.
            if (skillItemInfoList != null)
            {
                // Makes the child count equal the skill count before filling: surplus children are
                // destroyed from the front and missing ones are added from skillItemPrefab. For
                // example, 5 children and 3 skills destroys two; 1 child and 3 skills adds two.
                if (skillItemsGrid.transform.childCount > skillItemInfoList.Count)
                {
                    do
                    {
                        NGUITools.Destroy(skillItemsGrid.transform.GetChild(0).gameObject);
                    } while (skillItemsGrid.transform.childCount > skillItemInfoList.Count);
                }
                else
                {
                    while (skillItemsGrid.transform.childCount < skillItemInfoList.Count)
                    {
                        GameObject go = NGUITools.AddChild(skillItemsGrid.gameObject, skillItemPrefab);
                    }
                }

                for (int i = 0; i < skillItemInfoList.Count; i++)
                {
                    GameObject go = skillItemsGrid.transform.GetChild(i).gameObject;
                    UIMainQuestRewardBattleShipSkillItemCtrl item = go.GetComponent<UIMainQuestRewardBattleShipSkillItemCtrl>();
                    // Children without the skill item component are skipped, so their icons keep
                    // whatever they showed before.
                    if (item != null)
                        item.SetData(skillItemInfoList[i], bsp.Id);
                }

                // Asks the grid to lay its children out again after the count changed.
                skillItemsGrid.repositionNow = true;
            }


        }

        /// <summary>
        /// Each quality helper maps Common, Rare, Epic and Legendary to green, blue, violet and
        /// orange, and any other value falls back to green.
        /// </summary>
        private string GetQualityBackgroundSpriteName(EnumShipQuality quality)
        {
            switch (quality)
            {
                case EnumShipQuality.Common:
                    return "img_box_green";
                case EnumShipQuality.Rare:
                    return "img_box_blue";
                case EnumShipQuality.Epic:
                    return "img_box_violet";
                case EnumShipQuality.Legendary:
                    return "img_box_orange";
                default:
                    return "img_box_green";
            }
        }

        private string GetQualityInfoBackgroundSpriteName(EnumShipQuality quality)
        {
            switch (quality)
            {
                case EnumShipQuality.Common:
                    return "img_info_green";
                case EnumShipQuality.Rare:
                    return "img_info_blue";
                case EnumShipQuality.Epic:
                    return "img_info_violet";
                case EnumShipQuality.Legendary:
                    return "img_info_orange";
                default:
                    return "img_info_green";
            }
        }

        private string GetQualityBackLightSpriteName(EnumShipQuality quality)
        {
            switch (quality)
            {
                case EnumShipQuality.Common:
                    return "img_backlight_green";
                case EnumShipQuality.Rare:
                    return "img_backlight_blue";
                case EnumShipQuality.Epic:
                    return "img_backlight_violet";
                case EnumShipQuality.Legendary:
                    return "img_backlight_orange";
                default:
                    return "img_backlight_green";
            }
        }

        private string GetQualityTitleLightSpriteName(EnumShipQuality quality)
        {
            switch (quality)
            {
                case EnumShipQuality.Common:
                    return "img_light_green";
                case EnumShipQuality.Rare:
                    return "img_light_blue";
                case EnumShipQuality.Epic:
                    return "img_light_violet";
                case EnumShipQuality.Legendary:
                    return "img_light_orange";
                default:
                    return "img_light_green";
            }
        }
    }
}
