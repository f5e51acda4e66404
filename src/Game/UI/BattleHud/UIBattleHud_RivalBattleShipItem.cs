/*
 * One rival ship slot in the battle HUD list. Refresh(ship, dead, status) stores a ship model, its
 * dead flag and an optional set-installation status, then redraws the icon, quality, frame, shape
 * sprite and HP, graying the background for dead ships. MarkShipDead changes only the dead look,
 * adding a scale pop when a ship dies. Clicks toggle the skill panel for either the ship or its
 * set-installation status. The highlight methods show or hide the selection frames, which every
 * Refresh turns off.
 */
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using UnityEngine;

using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    public class UIBattleHud_RivalBattleShipItem : MonoBehaviour
    {
        private const float SHIP_SHAPE_SPRITE_SIZE_RATIO = 0.75f;

        [SerializeField]
        private GameObject background;
        [SerializeField]
        private GameObject deadObject;
        [SerializeField]
        private UISprite spriteSelect;
        [SerializeField,Space(10)]
        private UISprite spriteShipIcon;
        [SerializeField]
        private UISprite spriteQuality;
        [SerializeField]
        private UISprite spriteShipShape;
        [SerializeField]
        private UISprite spriteFrame;

        [SerializeField]
        private UILabel labelHP;

        [SerializeField]
        private UISprite spriteLightFrame;

        [SerializeField]
        private UITweener tweenAlpha;

        private BattleShipModel mBattleShip;
        private SetInstallationObjectStatus mSetInstallationStatus;

        // is the ship has been dead in the Battle
        private bool mHasBeenDead;

        /// <summary>
        /// Returns -1 while no ship has been assigned. The owning list compares this value with
        /// ship ids to find a slot.
        /// </summary>
        public int ShipId
        {
            get
            {
                if (this.mBattleShip == null)
                {
                    return -1;
                }
                return this.mBattleShip.Id;
            }
        }

        public bool HasBeenDead
        {
            get { return this.mHasBeenDead; }
        }

        /// <summary>
        /// Looks up the UISprite on the background object on every access.
        /// </summary>
        public UISprite SpriteBackground
        {
            get
            {
                return this.background.GetComponent<UISprite>();
            }
        }

        public UISprite SpriteShipIcon
        {
            get { return this.spriteShipIcon; }
        }

        public void Refresh(BattleShipModel ship, bool dead,SetInstallationObjectStatus setInstallationStatus = null)
        {
            this.mBattleShip = ship;
            this.mHasBeenDead = dead;
            this.mSetInstallationStatus = setInstallationStatus;

            Refresh();
        }

        /// <summary>
        /// Dying grays the background and shows the dead marker, which shrinks from double size to
        /// normal over 0.5 seconds via DOTween. Reviving restores the colors and hides the marker.
        /// </summary>
        public void MarkShipDead(bool dead)
        {
            this.mHasBeenDead = dead;

            if (this.mHasBeenDead)
            {
                NGUIEx.SetSelfAndChildrenGray(this.background);
                this.deadObject.SetActive(true);
                this.deadObject.transform.localScale = new Vector3(2f, 2f, 2f);
                this.deadObject.transform.DOScale(Vector3.one, 0.5f);
            }
            else
            {
                NGUIEx.SetSelfAndChildrenNormal(this.background);
                this.deadObject.SetActive(false);
            }
        }

        public void Refresh()
        {
            // Does nothing until a ship has been assigned, leaving the slot's previous look.
            if (this.mBattleShip == null)
            {
                return;
            }

            if (mHasBeenDead == true)
            {
                this.deadObject.SetActive(true);
                NGUIEx.SetSelfAndChildrenGray(background);
            }
            else
            {
                this.deadObject.SetActive(false);
                NGUIEx.SetSelfAndChildrenNormal(background);
            }

            BattleShipProtype battleShipProtype = this.mBattleShip.Protype;
            int hp = 0;
            // A ship with no prototype is drawn as a lifeboat with HP 1 and the first shape
            // sprite. The quality and frame sprite names are still requested with the null
            // prototype.
            if (battleShipProtype == null)
            {
                hp = 1;
                this.spriteShipIcon.atlas = AssetBundleUtils.Load<GameObject>("shipicons.assetbundle", "ShipIconAtlas").GetComponent<UIAtlas>();
                this.spriteShipIcon.spriteName = "lifeboat";
                this.spriteShipShape.spriteName = "shipshape_1";
            }
            else
            {
                this.spriteShipIcon.atlas = AssetBundleUtils.Load<GameObject>("shipicons.assetbundle", "ShipIconAtlas").GetComponent<UIAtlas>();
                this.spriteShipIcon.spriteName = battleShipProtype.Appearance;
                hp = battleShipProtype.Hp;
                this.spriteShipShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(battleShipProtype);
            }

            this.spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(battleShipProtype);
            this.spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(battleShipProtype);

            // The shape sprite is first sized to its native pixels, then scaled to three quarters,
            // e.g. 80 by 40 becomes 60 by 30.
            this.spriteShipShape.MakePixelPerfect();
            this.spriteShipShape.width = Mathf.RoundToInt(this.spriteShipShape.width * SHIP_SHAPE_SPRITE_SIZE_RATIO);
            this.spriteShipShape.height = Mathf.RoundToInt(this.spriteShipShape.height * SHIP_SHAPE_SPRITE_SIZE_RATIO);

            this.labelHP.text = hp.ToString();

            // Highlight frames are cleared on every refresh, so PlayHightlightEffect must be
            // called again after a slot is reused.
            this.spriteLightFrame.gameObject.SetActive(false);
            this.spriteSelect.gameObject.SetActive(false);
        }

        void OnClick()
        {
            // For a plain ship, clicking the ship whose skills are already open closes the panel;
            // any other click opens the panel for this ship below the slot's widget. For a
            // set-installation slot, any open panel is closed whichever ship it shows; otherwise
            // the panel opens for the status.
            if (mSetInstallationStatus == null)
            {
                if (UIShipSkill.Instance.IsOpen == true
                    && UIShipSkill.Instance.BattleShip != null
                    && this.mBattleShip != null
                    && UIShipSkill.Instance.BattleShip.Id == this.mBattleShip.Id)
                {
                    UIShipSkill.Instance.Hide();
                }
                else
                {
                    UIShipSkill.Instance.Show(this.mBattleShip, base.GetComponent<UIWidget>(), RelativePivot.Bottom, false);
                }
            }
            else
            {
                if (UIShipSkill.Instance.IsOpen == true)
                {
                    UIShipSkill.Instance.Hide();
                }
                else
                {
                    UIShipSkill.Instance.Show(mSetInstallationStatus, base.GetComponent<UIWidget>(), RelativePivot.Bottom, false);
                }                
            }
            
        }

        public void PlayHightlightEffect()
        {
            this.spriteLightFrame.gameObject.SetActive(true);
            this.spriteSelect.gameObject.SetActive(true);
        }

        public void StopHighlightEffect()
        {
            this.spriteLightFrame.gameObject.SetActive(false);
            this.spriteSelect.gameObject.SetActive(false);
        }
    }
}
