/*
 * Renders one battleship offer in a shop scroll list: its name, quality color, price or sold-out
 * state, ship silhouette and icon, and a card progress bar toward the next upgrade. SetData looks
 * up the ship of the offer's prototype that the local player owns, then calls Refresh. Refresh
 * uses that ship to mark the offer as in the current battle formation and to read card counts, or
 * it shows an empty progress bar when the player owns none. DoTurnAnimation flips the card by
 * turning the background from 0 to 90 degrees and then the foreground from 90 back to 0. OnDisable
 * restores both faces, so an entry disabled mid-flip reappears face up.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    public class UIMyShopScrollItem_BattleShip : MonoBehaviour
    {
        public UILabel labelName;
        public UISprite spriteShape;
        public GameObject cost;
        public UISprite spriteCostTypeIcon;
        public UILabel labelCost;
        public UISprite spriteShipIcon;
        public UIProgressBar progress;
        public UISprite spriteProgressForeground;
        public UISprite spriteArrow;
        public UILabel labelProgressValue;
        public UILabel labelSoldOut;
        public GameObject foreground;
        public GameObject background;
        public UILabel labelBattlingShip;

        /// <summary>
        /// Null until SetData runs; Refresh returns early while it is null.
        /// </summary>
        private BattleShipShopItem mData = null;
        /// <summary>
        /// The owned ship for the offer's prototype, or null when the player does not own one.
        /// </summary>
        private BattleShipModel mBattleShipModel;

        public BattleShipShopItem Data
        {
            get { return mData; }
        }

        private void OnEnable()
        {
            // The in-battle marker starts hidden each time the entry is enabled; Refresh can only
            // turn it on.
            labelBattlingShip.gameObject.SetActive(false);
        }

        public void SetData(BattleShipShopItem item)
        {
            mData = item;
            mBattleShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(mData.ProtypeId);
            labelBattlingShip.gameObject.SetActive(false);
            Refresh();
        }

        public void Refresh()
        {
            if(mData == null)
                return;

            // Shows the in-battle marker only for an owned ship whose id is in the current battle
            // formation.
            if (mBattleShipModel != null
                && ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(mBattleShipModel.Id))
            {
                labelBattlingShip.gameObject.SetActive(true);
            }


            labelName.text = ShipUtils.GetShipName(mData.Protype);
            labelName.color = ShipUtils.GetBattleShipTitleTextNormalColor(mData.Protype.Quality);
 
            // A positive remaining purchase count shows the price; zero or below hides it and
            // shows the sold-out label.
            if (mData.LeftBuyTimes > 0)
            {
                labelSoldOut.gameObject.SetActive(false);
                cost.SetActive(true);
                UIUtils.SetCostIconAndLabel(mData.Cost, spriteCostTypeIcon, labelCost);
            }
            else
            {
                labelSoldOut.gameObject.SetActive(true);
                cost.SetActive(false);
            }

            // 战术学院里不用模糊的陈列图片，而是用清晰的舰船形状剪影
            spriteShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(mData.Protype);
            spriteShape.MakePixelPerfect();

            spriteShipIcon.atlas = ShipUtils.ShipIconAtlas;
            spriteShipIcon.spriteName = mData.Protype.Appearance;

            // 显示可升级进度情况
            var battleShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(mData.ProtypeId);
            if (battleShipModel != null)
            {
                spriteProgressForeground.spriteName = battleShipModel.GetCardProgressForegroundSpriteName();
                spriteArrow.spriteName = battleShipModel.GetCardProgressArrowsSpriteName();
                // The arrow sprite is disabled when the model returns no sprite name.
                spriteArrow.enabled = !string.IsNullOrEmpty(spriteArrow.spriteName);

                // 手里有的战船才显示可升级的情况
                if (!battleShipModel.IsTopLevel())
                {
                    var upgradeInfo = battleShipModel.GetNextLevelUpgradeProtype();
                    // The cast to float avoids integer division: 12 cards toward an upgrade that
                    // needs 20 gives 0.6 and the label "12/20".
                    progress.value = (float)battleShipModel.CardNum/upgradeInfo.Card;
                    labelProgressValue.text = string.Format("{0}/{1}", battleShipModel.CardNum, upgradeInfo.Card);
                }
                else
                {
                    // At top level, the bar measures cards against the per-quality holding limit
                    // from the global config, so 50 of 100 gives 0.5 and "50/100". A quality
                    // missing from the dictionary throws KeyNotFoundException.
                    var maxNum = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[battleShipModel.Protype.Quality];
                    progress.value = (float)battleShipModel.CardNum/maxNum;
                    labelProgressValue.text = string.Format("{0}/{1}", battleShipModel.CardNum, maxNum);
                }
            }
            else
            {
                progress.value = 0;

                // An unowned ship shows zero against the card count of its quality's first upgrade
                // entry.
                var upgradeInfo = DataBase.Instance.GetBattleShipUpgradeProtype(mData.Protype.Quality, 1);
                labelProgressValue.text = string.Format("0/{0}", upgradeInfo.Card);

                // 使用0星筹码对应的进度条显示
                spriteProgressForeground.spriteName = "bg_buildBackprogress";
                spriteArrow.spriteName = "img_blue_arrow";
            }
        }

        // 把加速进度条的复位代码段放到  OnDisable中，是为了修复在抽中奖卡生成加速进度条时：lastValue丢失的问题，
        // dotween估计在丢弃该Tween后将 progress.lastValue 重置为0了
        private void OnDisable()
        {
            // Resets the flip state: the back face is hidden and unrotated, the front face is
            // shown and unrotated, and any rotation tweens are stopped.
            background.gameObject.SetActive(false);
            var tweenRotation = background.GetComponent<TweenRotation>();
            if (tweenRotation != null)
            {
                tweenRotation.enabled = false;
            }
            background.transform.localRotation = Quaternion.identity;

            foreground.gameObject.SetActive(true);
            tweenRotation = foreground.GetComponent<TweenRotation>();
            if (tweenRotation != null)
            {
                tweenRotation.enabled = false;
            }
            foreground.transform.localRotation = Quaternion.identity;
        }

        [ContextMenu("DoTurnAnimation")]
        public void DoTurnAnimation(float delay, EventDelegate.Callback onCompleted)
        {
            foreground.SetActive(false);
            background.SetActive(true);

            // First half of the flip: the back face turns from 0 to 90 degrees around Y over 0.1
            // seconds, after the given delay.
            var tweener = TweenRotation.Begin(background, 0.1f, Quaternion.Euler(0f, 90f, 0f));
            tweener.from = Vector3.zero;
            tweener.delay = delay;

            // Applies the start rotation immediately instead of waiting for the tween's first
            // update.
            background.transform.localRotation = Quaternion.Euler(tweener.from);
            tweener.AddOnFinished(() =>
            {
                background.SetActive(false);

                foreground.SetActive(true);
                // Second half of the flip: the front face turns from 90 back to 0 degrees, and
                // onCompleted runs when it finishes.
                var tweener2 = TweenRotation.Begin(foreground, 0.1f, Quaternion.Euler(0f, 0f, 0f));
                tweener2.from = new Vector3(0f, 90f, 0f);

                foreground.transform.localRotation = Quaternion.Euler(tweener2.from);
                tweener2.AddOnFinished(onCompleted);
            });
        }
    }
}
