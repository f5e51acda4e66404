/*
 * Shows a league badge, trophy count and, optionally, progress toward the promotion line for a
 * given league level. Counts at or above the global settlement medal threshold switch to the medal
 * sprite, hide the grade label and empty the slider.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UITrophyCtrl:MonoBehaviour
    {
        public UISlider sliderProgress;
        public UISprite spriteLeagueIcon;
        public UISprite spriteTrophy;
        public UILabel labelLeagueLevel;
        public UILabel labelTrophyAmount;
        public UISprite spriteNotice;

        public void SetData(int leagueLevel, int trophyAmount,bool showProgress=false)
        {
			//根据grade寻找
			LeagueData leagueData=DataBase.Instance.GetLeagueData (leagueLevel);
			int settlementLeagueMedal=SailCraftGlobalConfig.Instance.settlementLeagueMedal;
            spriteLeagueIcon.spriteName = leagueData.IconSmall;

            labelTrophyAmount.text = trophyAmount.ToString();
            labelLeagueLevel.transform.localPosition = new UnityEngine.Vector3(0, -2);
			if (trophyAmount >= settlementLeagueMedal) {
                labelLeagueLevel.gameObject.SetActive(false);
                spriteTrophy.spriteName = "img_league_medal";
            }else{
                // A display grade of 0 hides the label, though its text is still set.
                if (leagueData.LeagueDisplayGrade == 0) {
                    labelLeagueLevel.gameObject.SetActive(false);
                } else {
                    labelLeagueLevel.gameObject.SetActive(true);
                }
				//显示特殊的等级
                labelLeagueLevel.text = leagueData.LeagueDisplayGrade.ToString();
                spriteTrophy.spriteName = "img_medal";
            }
			if (!showProgress || trophyAmount>=settlementLeagueMedal) {
                sliderProgress.value = 0;
            } else {
				// Progress is the share of the way from the league's lower bound to its promotion
				// line. For example, RangeFrom 400, PromotionLine 800 and 600 trophies gives 0.5.
				// The float casts keep the division from truncating.
				sliderProgress.value = ((float)trophyAmount - (float)leagueData.RangeFrom) / (leagueData.PromotionLine - leagueData.RangeFrom);
            }    
        }
    }
}
