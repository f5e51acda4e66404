/*
 * Fills a player summary panel from the PlayerModel passed to ViewPlayerInfo: name, league badge
 * and trophies through UITrophyCtrl, level and progress through the current level.
 * RefreshUserInfoUI can be called again to redraw the same player.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIUserInfo : MonoBehaviour
    {
        [SerializeField]
        private UILabel labelUserName;
        [SerializeField]
        private UISlider sliderLevel;
        [SerializeField]
        private UILabel labelLevel;
        [SerializeField]
        private UITrophyCtrl uiTrophyCtrl;

        private PlayerModel mViewedPlayer;

        public void ViewPlayerInfo(PlayerModel viewedPlayer)
        {
            mViewedPlayer = viewedPlayer;
            RefreshUserInfoUI();
        }

        public void RefreshUserInfoUI()
        {
            if (mViewedPlayer != null)
            {
                labelUserName.text = mViewedPlayer.Name;	
                // No showProgress argument is passed, so the trophy slider stays at zero here.
                uiTrophyCtrl.SetData(mViewedPlayer.LeagueLevel, mViewedPlayer.MedalNum); 

                int highestLevel = DataBase.Instance.GetHighestLevel();
                // Progress is the experience earned past the current level's cumulative threshold,
                // divided by the experience needed to reach the next level. For example, a sum of
                // 100, a delta of 200 and Exp 150 gives 0.25. At the highest level the bar is
                // full.
                if (mViewedPlayer.Level < highestLevel)
                {
                    sliderLevel.value = (mViewedPlayer.Exp - DataBase.Instance.GetExpSumAtLevel(mViewedPlayer.Level)) * 1.0f / DataBase.Instance.GetExpDelta(mViewedPlayer.Level, mViewedPlayer.Level + 1);
                }
                else
                {
                    sliderLevel.value = 1;
                }

                labelLevel.text = mViewedPlayer.Level.ToString();
            }
            else
            {
                // With no player set, placeholder values are shown.
                labelUserName.text = "No Name";
                sliderLevel.value = 0;
                labelLevel.text = "0";
            }
        }
    }
}
