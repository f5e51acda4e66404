/*
 * Fills one entry of a gift-package purchase list with a chest, gem or gold reward, and opens a
 * chest details dialog when a chest entry is clicked. SetData stores the type and the package
 * item, then RefreshUI picks the atlas and casts the item to the subclass that matches the type.
 * It then shows either a league description or a resource count. OnClick reads the same stored
 * type and item, so SetData must run before either method.
 */
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using UnityEngine;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 礼包购买界面中召唤礼包物品展示条目
    /// </summary>
    public class UIGiftsPackageItem : MonoBehaviour
    {
        /// <summary>
        /// Selects both the atlas and the PackageItem subclass that RefreshUI casts to: Chest
        /// expects a PackageChestItem, and Gem and Gold expect a PackageResourcesItem.
        /// </summary>
        public enum ItemType
        {
            Chest,
            Gem,
            Gold
        }

        public UILabel labelTitle;
        public UISprite spriteIcon;
        public UILabel labelDescription;

        [Space(10)] 
        public GameObject resourceGroup;
        public UILabel labelResourceCount;
        public UISprite spriteResourceTypeIcon;

        private ItemType mType;
        private PackageItem mItem;

        public void SetData(ItemType type, PackageItem data)
        {
            mType = type;
            mItem = data;

            // A null or invalid item is still stored but leaves the widgets unchanged, so the
            // entry keeps whatever it showed before.
            if (mItem == null || !mItem.Valid)
            {
                return;
            }

            RefreshUI();
        }

        public void RefreshUI()
        {
            switch (mType)
            {
                case ItemType.Chest:
                    spriteIcon.atlas = MyAtlasManager.Instance.ChestAtlas;
                    // This is a direct cast, so an item whose runtime type is not PackageChestItem
                    // throws InvalidCastException here instead of being skipped.
                    PackageChestItem chestItem = (PackageChestItem)mItem;
                    resourceGroup.SetActive(false);

                    // A league level of 0 or below means the chest has no league, so the
                    // description is hidden; a level of 3, for example, shows the localized text
                    // for league 3.
                    if (chestItem.LeagueLevel > 0)
                    {
                        labelDescription.gameObject.SetActive(true);
                        labelDescription.text = UIUtils.GetLeagueLevelLocalizedText(chestItem.LeagueLevel);
                    }
                    else
                    {
                        labelDescription.gameObject.SetActive(false);
                    }
                    break;
                case ItemType.Gem:
                    spriteIcon.atlas = MyAtlasManager.Instance.ShopAtlas;
                    labelDescription.gameObject.SetActive(false);
                    resourceGroup.SetActive(true);
                    PackageResourcesItem gemItem = (PackageResourcesItem)mItem;
                    labelResourceCount.text = gemItem.Count.ToString();
                    // Gem and Gold differ only in this small resource-type sprite; both hide the
                    // description and show the count.
                    spriteResourceTypeIcon.spriteName = "img_gem";
                    break;
                case ItemType.Gold:
                    spriteIcon.atlas = MyAtlasManager.Instance.ShopAtlas;
                    labelDescription.gameObject.SetActive(false);
                    resourceGroup.SetActive(true);
                    PackageResourcesItem coinItem = (PackageResourcesItem)mItem;
                    labelResourceCount.text = coinItem.Count.ToString();
                    spriteResourceTypeIcon.spriteName = "img_coin";
                    break;
                default:
                    // After logging, execution continues to set the title and icon below.
                    AppLogger.Error("Did you set invalid package item type");
                    break;
            }
            // Title and icon are set for every type after the switch, since both come from the
            // PackageItem base.
            labelTitle.text = mItem.LocalizedName;
            spriteIcon.spriteName = mItem.Icon;
        }

        public void OnClick()
        {
            // open dialog to show details
            if (mType == ItemType.Chest)
            {
                // The safe cast means a Chest-typed entry that holds another item type does
                // nothing on click.
                var leagueChestItem = mItem as PackageChestItem;
                if (leagueChestItem != null)
                {
                    var leagueData = UIUtils.GetLeagueData(leagueChestItem.LeagueLevel);
                    // Empty strings are passed to the dialog as name and icon when no league data
                    // exists for the chest's league level.
                    var leagueName = string.Empty;
                    var leagueIcon = string.Empty;
                    if (leagueData != null)
                    {
                        leagueName = leagueData.Name;
                        leagueIcon = leagueData.IconSmallWithFill;
                    }

                    // Prefers a league-specific chest model; when none exists for this chest id
                    // and league level, the dialog gets the chest prototype from the database
                    // instead, with the same show type, title and icon.
                    var leagueChestModel = UIUtils.GetLeagueChestModel(
                        leagueChestItem.ChestId,
                        leagueChestItem.LeagueLevel);

                    // 打开宝箱奖励信息界面
                    if (leagueChestModel != null)
                    {
                        UIDialogManager.Instance.OpenDialog(
                            "UITreasureChestInfo",
                            true,
                            null,
                            TreasureChestShowType.OnlyLeagueInCenter,
                            leagueChestModel,
                            MyLocalization.GetString(leagueName),
                            leagueIcon);
                    }
                    else
                    {
                        var chestProtype = DataBase.Instance.GetChestProtype(leagueChestItem.ChestId);
                        UIDialogManager.Instance.OpenDialog(
                            "UITreasureChestInfo",
                            true,
                            null,
                            TreasureChestShowType.OnlyLeagueInCenter,
                            chestProtype,
                            MyLocalization.GetString(leagueName),
                            leagueIcon);
                    }
                }
            }
        }
    }
}
