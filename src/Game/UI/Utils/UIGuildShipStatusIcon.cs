/*
 * Shows a floating guild badge over a ship. The badge holds the owner's guild symbol and name, or
 * a no-guild background and localized text, plus a notice dot on the local player's own ship.
 * CreateGuildShipStatusIcon instantiates the prefab under FloatInfoPanel and calls
 * FollowToGuildShip. That method stores the ship, subscribes to the follow component's forward
 * flag and the owner's guild membership event, and draws the icon. RefreshIconInfo redraws
 * everything and, when a guild exists, registers RefreshGreenDotStatusForDonation with TimeMgr so
 * the dot can turn green once the donation wait runs out. OnEnable and OnDisable add and remove
 * the same subscriptions and the timer when the icon is toggled.
 */
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class UIGuildShipStatusIcon : MonoBehaviour
    {
        private const string NO_GUILD_ICON = "background_none_guild";
        public UIButton buttonGuildIcon;
        public UISprite spriteShade;
        public UISprite spritePattern;
        public UILabel labelGuildName;
        public UISprite spriteNotice;
        private ShipComponent mFollowedShipComponent;

        public Transform FollowTarget
        {
            get { return followPosition._targetTransform; }
            set { followPosition._targetTransform = value; }
        }

        public UIFollowPosition followPosition;

        /// <summary>
        /// Owner of the followed ship. It is the local player object when the ship is owned
        /// locally, otherwise a RoomMgr lookup by owner uin. It is null until FollowToGuildShip has
        /// set a ship that has a model.
        /// </summary>
        private PlayerModel ShipOwner
        {
            get
            {
                if (mFollowedShipComponent == null || mFollowedShipComponent.ShipModel == null)
                {
                    return null;
                }
                if (mFollowedShipComponent.ShipModel.OwnedByLocalPlayer)
                {
                    return ShareData.Instance.LocalPlayer;
                }
                return RoomMgr.Instance.GetPlayer(mFollowedShipComponent.ShipModel.OwnerPlayerUin);
            }
        }

        private void OnEnable()
        {
            // Right after instantiation no ship is set yet, so this does nothing and
            // FollowToGuildShip does the first subscription. On later re-enables it restores the
            // handlers that OnDisable removed.
            if (mFollowedShipComponent != null && ShipOwner != null)
            {
                followPosition.onForwardChanged += OnForwardChanged;
                ShipOwner.OnGuildMemberEnterOrExitGuildChange += RefreshIconInfo;
                RefreshIconInfo();
            }
        }

        private void OnDisable()
        {
            // The null check lets OnDisable run even when no TimeMgr instance exists.
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(RefreshGreenDotStatusForDonation);
            }
            followPosition.onForwardChanged -= OnForwardChanged;
            if (ShipOwner != null)
            {
                ShipOwner.OnGuildMemberEnterOrExitGuildChange -= RefreshIconInfo;
            }
        }

        /// <summary>
        /// The button is clickable only while followPosition reports forward as true.
        /// </summary>
        private void OnForwardChanged(bool forward)
        {
            buttonGuildIcon.enabled = forward;
        }

        public void RefreshIconInfo()
        {
            // A guild counts as present only when the owner exists and its guild id is non-empty.
            // Every other case gets the no-guild look below.
            if (ShipOwner != null && !string.IsNullOrEmpty(ShipOwner.MyGuild.guildId))
            {
                buttonGuildIcon.normalSprite = ShipOwner.MyGuild.guildSymbol.background;
                spriteShade.gameObject.SetActive(true);
                spritePattern.gameObject.SetActive(true);
                spriteShade.spriteName = ShipOwner.MyGuild.guildSymbol.shade;
                spritePattern.spriteName = ShipOwner.MyGuild.guildSymbol.pattern;
                labelGuildName.text = ShipOwner.MyGuild.guildName;
                // Notices appear only on the local player's own ship. Other owners always get the
                // dot hidden. The local owner gets the red img_notice when the guild dot status is
                // exactly 1.
                if (!mFollowedShipComponent.ShipModel.OwnedByLocalPlayer)
                {
                    spriteNotice.gameObject.SetActive(false); 
                }
                else if (ShipOwner.GetDotStatus("guild") == 1)
                {
                    spriteNotice.gameObject.SetActive(true);
                    spriteNotice.spriteName = "img_notice";
                }
                else
                {
                    spriteNotice.gameObject.SetActive(false);
                }
                // Checked once now, then on each TimeMgr tick until the donation wait ends. A
                // green dot set there replaces the red one chosen above.
                RefreshGreenDotStatusForDonation();
                TimeMgr.Instance.AddTimer(RefreshGreenDotStatusForDonation);
            }
            else
            {
                buttonGuildIcon.normalSprite = NO_GUILD_ICON;
                spriteShade.gameObject.SetActive(false);
                spritePattern.gameObject.SetActive(false);
                labelGuildName.text = MyLocalization.GetString("text_no_guild", true);
                if (TimeMgr.Instance != null)
                {
                    TimeMgr.Instance.RemoveTimer(RefreshGreenDotStatusForDonation);
                }
                spriteNotice.gameObject.SetActive(false);
            }
            followPosition.Follow();
        }

        private void RefreshGreenDotStatusForDonation()
        {
            if (!mFollowedShipComponent.ShipModel.OwnedByLocalPlayer)
            {
                spriteNotice.gameObject.SetActive(false);
            }
            else
            {
                // Once the donation rest time is zero or below for a player in a guild, the timer
                // removes itself and the dot switches to img_green_notice. While time remains
                // nothing changes, so whatever RefreshIconInfo chose stays visible.
                if (ShipOwner.MyGuild.RequestDonationShipRestTime <= 0 && !string.IsNullOrEmpty(ShipOwner.MyGuild.guildId))
                {
                    TimeMgr.Instance.RemoveTimer(RefreshGreenDotStatusForDonation);
                    spriteNotice.gameObject.SetActive(true);
                    spriteNotice.spriteName = "img_green_notice";
                }
            }
        }

        public void OnGuildShipIconButtonClick()
        {
            mFollowedShipComponent.ShipView.OnShipSelected();
        }

        /// <summary>
        /// Must run before the icon is usable, because ShipOwner, OnEnable and the click handler
        /// all read the ship stored here.
        /// </summary>
        public void FollowToGuildShip(Transform followTarget, ShipComponent guildShipComponet)
        {
            FollowTarget = followTarget;
            mFollowedShipComponent = guildShipComponet;
            followPosition.onForwardChanged += OnForwardChanged;
            ShipOwner.OnGuildMemberEnterOrExitGuildChange += RefreshIconInfo;
            RefreshIconInfo();
        }

        public static UIGuildShipStatusIcon CreateGuildShipStatusIcon(
            Transform followDummyPoint, ShipComponent shipComponent)
        {
            // Returns null if the prefab can't be loaded. Otherwise the new object gets
            // FloatInfoPanel's layer and parent, unit scale and zero local position before it is
            // bound to the ship.
            GameObject prefab = Resources.Load("UIPrefabs/other/UIGuildShipStatusIcon") as GameObject;
            if (prefab != null)
            {
                GameObject obj = Instantiate(prefab) as GameObject;
                obj.layer = FloatInfoPanel.Instance.Layer;
                obj.transform.parent = FloatInfoPanel.Instance.transform;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                UIGuildShipStatusIcon statusIcon = obj.GetComponent<UIGuildShipStatusIcon>();
                statusIcon.FollowToGuildShip(followDummyPoint,shipComponent);
                return statusIcon;
            }
            return null;
        }
    }
}
