/*
 * Shows last league's ranking in a dialog. Opening hides the scroll view, shows a keyed loading
 * indicator and asks TopRankData for the data, with UpdateLastLeagueInfo as the callback. That
 * callback starts a coroutine that fills the infinite list from TopRankData's player list, waits
 * 0.3 s, resets the scroll and reveals it. Closing hides the list, stops the coroutine and removes
 * the loading indicator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI.Dialog;
namespace Telnenex.SailCraft.Game.UI
{
    public class UILastLeagueRank : UIDialog
    {
        private readonly string guildBackgroundSpriteName = "background_none_guild";
        public const string Sprite_First = "img_gold";
        public const string Sprite_Second = "img_silver";
        public const string Sprite_Thirdly = "img_copper";
       
        public UIScrollView LastLeagueRankScrollView;
      
        //联赛排行数据 
        List<LeagueRankPlayerInfo> lastLeagueList = new List<LeagueRankPlayerInfo>();

        private string LAST_LEAGUE_RANK_LOADING = "LastLeagueRankLoading";

        private PlayerModel LocalPlayer { get { return ShareData.Instance.LocalPlayer; } }

        private TopRankData _topRankData { get { return TopRankData.Instance;} }

        private PlayerModel localPlayer { get { return ShareData.Instance.LocalPlayer; } }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            // The key lets Hide in the coroutine and in OnDialogClose remove this dialog's
            // indicator.
            UILoading.Instance.Show(LAST_LEAGUE_RANK_LOADING, 0f, -1f);

            // Alpha 0 keeps the list hidden until the new rows are laid out.
            LastLeagueRankScrollView.gameObject.GetComponent<UIPanel>().alpha = 0;

            IsRefresh = true;

            _topRankData.RequestLastLeagueRankInfo(UpdateLastLeagueInfo);
        }
  
        IEnumerator RefreshLastLeagueRankScrollView()
        {
            List<int> indices = new List<int>();

            LastLeagueRankScrollView.GetComponent<UIInfiniteListPopulator>().ExtraBuffer = 6;
            // Rows come from TopRankData's list and start at index 0.
            LastLeagueRankScrollView.GetComponent<UIInfiniteListPopulator>().InitTableView(_topRankData.GetLastLeagueRankPlayerList().ToArray(), 0, false);
            LastLeagueRankScrollView.GetComponent<UIPanel>().Refresh();
            // The list stays at alpha 0 during the 0.3 s wait, and only then is the scroll
            // position reset and the panel shown.
            yield return new WaitForSeconds(0.3f);
            LastLeagueRankScrollView.ResetPosition();
            LastLeagueRankScrollView.gameObject.GetComponent<UIPanel>().alpha = 1;

            UILoading.Instance.Hide(LAST_LEAGUE_RANK_LOADING);
        }
        private bool IsRefresh;

        void UpdateLastLeagueInfo()
        {
            if (IsRefresh == true)
            {
                StartCoroutine(RefreshLastLeagueRankScrollView());
            }
        }

        #region 设置排行标志   
        /// <summary>
        /// Ranks 1, 2 and 3 get gold, silver and copper sprites. Any other rank, including 0 or a
        /// negative value, hides the sprite.
        /// </summary>
        void SetrankSprite(UISprite rankSprite, int rankNum)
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
        #endregion

        #region 设置底图 
        void SetitembgFormyself(UISprite itemSprite, bool Ismyself = false)
        {
            // A null sprite is ignored. The name comes from UIUtils depending on whether the row
            // belongs to the local player.
            if (itemSprite != null)
            { itemSprite.spriteName = UIUtils.GetIsSelectSelfBgSpriteName(Ismyself); }
        }
        #endregion

        public override void OnDialogClose()
        {
            LastLeagueRankScrollView.gameObject.GetComponent<UIPanel>().alpha = 0;
            // Stopping coroutines keeps a refresh that is still in its 0.3 s wait from showing the
            // list after the dialog closes.
            StopAllCoroutines();

            UIPopMenu_Personal.Close();

            // Hidden here as well, since the data callback may never have arrived.
            UILoading.Instance.Hide(LAST_LEAGUE_RANK_LOADING);
            base.OnDialogClose();
        }

        public void OnButtonCloseClick()
        {
            Close();
        }
    }
}
