/*
 * Drives one row of the fleet list: SetData binds a UIFleetListItemInfo, its fleet and the owning
 * UIFleet, then calls Refresh. Select and Unselect keep the item's selected flag and the selection
 * indicator in step. Looping DOTween animations rotate or bob a given status sprite, and each Play
 * method first stops the tweens on that sprite so loops do not stack. OnEnable records the state
 * indicator's starting local position, and OnDisable unregisters the progress refresh timer.
 */
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Db;

using UnityEngine;

using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFleetListItemControl : MonoBehaviour
    {

        public UISprite spriteItemBackground;

        public UISprite spriteSelectedIndicator;

        public UITexture textureShipIcon;

        public UISprite spriteFightIndicator;

        public UILabel labelShipTitle;

		public UILabel labelUnlockHint; // 解锁提示

        public UILabel labelShipArea;

        public UILabel labelShipHP;

        public UILabel labelLuckly;

		public UILabel labelDuration;

		public Transform firstSkillIcon;
		// 第一个技能
		public UITexture textureFirstSkillIcon;

		public Transform secondSkillIcon;
		// 第二个技能
		public UITexture textureSecondSkillIcon;

        public UISprite spriteStateIndicator;

        public UISlider sliderProgress;

        public UISprite spriteProgressIcon;

        public UILabel labelRemainTime;

        public UISprite spriteDuration;

        private const string SPRITE_NAME_ICON_UPGRADE = "btn_menuUpgrade";
        private const string SPRITE_NAME_ICON_MAINTAIN = "btn_menuService";
        private const string SPRITE_NAME_ICON_BUILD = "btn_build";
        private const string SPRITE_NAME_ICON_NEW = "new";
		private const string SPRITE_NAME_SHIP_IN_FORMATION = "bg_fleetItemshipSelect";
		private const string SPRITE_NAME_SHIP_NOT_IN_FORMATION = "bg_fleetItemshipUnSelect";

        /// <summary>
        /// Set only by SetData; Select and Unselect do nothing while it is null.
        /// </summary>
        private UIFleetListItemInfo mFleetListItem;

        public UIFleetListItemInfo FleetListItem
        {
            get { return mFleetListItem; }
        }

        private FleetModel mFleet;

        private UIFleet mUIFleet;

        #region  Unity Mono Methods

        // Use this for initialization
        private void Start()
        {
			
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        /// Holds the most recently started looping tween, and each Play method overwrites it.
        /// </summary>
        private Tweener tweener;

        void OnEnable()
        {
            spriteStateIndicatorOriginalLocalPosition = spriteStateIndicator.transform.localPosition;
        }

        void OnDisable()
        {
            
            // Skips the timer removal when no TimeMgr instance exists, so disabling a row does not
            // dereference a null manager.
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(RefreshShipProgressComponents);
            }
            
            if (mFleetListItem != null && mFleetListItem is UIFleetBattleShipItemInfo)
            {
                var item = mFleetListItem as UIFleetBattleShipItemInfo;
                if (item.battleShip != null)
                {
                }
            }
        }

        #endregion

        public void SetData(UIFleetListItemInfo fleetListItem, FleetModel fleet, UIFleet uiFleet)
        {
            mFleetListItem = fleetListItem;
            mFleet = fleet;
            mUIFleet = uiFleet;
            Refresh();
        }

        private Vector3 spriteStateIndicatorOriginalLocalPosition;


        private void RefreshShipProgressComponents()
        {

        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {

        }

        public void Select()
        {
            if (FleetListItem != null)
            {
                FleetListItem.selected = true;
                // Writes the flag on the info object itself rather than on this row.
                spriteSelectedIndicator.gameObject.SetActive(true);
                spriteSelectedIndicator.grey = false;
            }
        }

        public void Unselect()
        {
            if (FleetListItem != null)
            {
                FleetListItem.selected = false;
                
                spriteSelectedIndicator.grey = true;
                spriteSelectedIndicator.gameObject.SetActive(false);
            }
        }

        private void PlayUpgradeAnimation(Transform sprite)
        {
            StopAnimation(sprite);

            // Moves the sprite 10 units up from its current local Y over one second and repeats
            // forever (-1 loops). StopAnimation first puts it back at the fixed rest position, so
            // the bob starts from there.
            tweener = sprite.DOLocalMoveY(10f, 1.0f).SetRelative().SetEase(Ease.InOutFlash).SetLoops(-1);
        }

        private void PlayMaintainAnimation(Transform sprite)
        {
            // Uses StopMaintainAnimation, which resets rotation but keeps the sprite's current
            // position.
            StopMaintainAnimation(sprite);

            // SetRelative adds 30 degrees of Z rotation on top of the just-reset zero rotation,
            // looping endlessly.
            tweener = sprite.DOLocalRotate(new Vector3(0, 0, 30), 1.0f).SetRelative().SetEase(Ease.InOutFlash).SetLoops(-1);
        }



        private void PlayBulidAnimation(Transform sprite)
        {
            StopAnimation(sprite);

            // Without SetRelative the target is an absolute 30 degrees on Z. Since StopAnimation
            // has just zeroed the rotation, each loop turns from 0 to 30.
            tweener = sprite.DOLocalRotate(new Vector3(0, 0, 30), 1f).SetEase(Ease.InOutFlash).SetLoops(-1);
        }

        private void StopAnimation(Transform sprite)
        {
            // DOKill(true) completes the running tweens on the sprite before killing them. The
            // transform is then forced back to zero rotation and the fixed rest position (-232,
            // 74.2, 0).
            sprite.DOKill(true);
            sprite.localRotation = Quaternion.Euler(Vector3.zero);
            sprite.localPosition = new Vector3(-232f, 74.2f, 0f);
        }

        private void StopMaintainAnimation(Transform sprite)
        {
            sprite.DOKill(true);
            sprite.localRotation = Quaternion.Euler(Vector3.zero);
        }


    }

}
