/*
 * Turns ship attribute data into labelled rows of an NGUI panel. A ShipAttrItem holds an attribute
 * type and preformatted value strings, and maps the type to a localized title, an icon sprite name
 * and a localized description. UIShipAttrItemControl takes one item through SetData and redraws
 * its widgets in Refresh. When the item asks for animation and carries a bonus, a looping DOTween
 * alpha tween makes the bonus label pulse. The static helpers build the value text shown for a
 * level change, where an increase is written as the current value followed by a tagged
 * "+difference".
 */
using System;
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Read-only view over one attribute: every property is derived from the type and strings fixed
    /// in the constructor.
    /// </summary>
    public class ShipAttrItem
    {
        /// <summary>
        /// Numbering starts at 1, so default(ShipAttrType), which is 0, matches no case below and
        /// gets an empty icon and an empty localization key.
        /// </summary>
        public enum ShipAttrType
        {
            FleetHP = 1, //舰队战舰生命值总和
            EnergyBase, //能源船初始电量
            EnergyOutput, //能源船每小时产出的电量
            EnergyLimit, //能源最大电量
            Duration, //耐久度
            CounterLevel, //反击等级
            SeaAreaCoefficient, //开拓海域系数
            MineralCollectTime, //采矿船采集时间
            MineralOutput, //采矿船每小时采集的矿石数
            CoinCollectTime, //商船的征收时间
            CoinOutput, //商船每小时征收的硬币数
            MineralMaxCapacity, //采矿船矿石上限
            CoinMaxCapacity, //货船金币上限
            SupplyArea, //补给区域
            LucklyValue, //幸运值
            BattleShipSeaArea //战舰海域
        }

        /// <summary>
        /// Localization keys used by AttrTitle; several types share one key (text_supply_sea serves
        /// three types, text_shippopup_attr_capacity two), so those rows show the same title.
        /// </summary>
        private const string HaiYuJBTitle = "text_shippopup_attr_leadership";
        private const string NengYuanChuShiTitle = "text_init_energy";
        private const string NengYuanJiaSuTitle = "text_energy_revert";
        private const string NengYuanShangXianTitle = "text_shippopup_attr_maxenergy";
        private const string NaiJiuDuTitle = "text_duration";
        private const string FanJiJiBieTitle = "text_shippopup_attr_ai";
        private const string LunKunHaiYuSuiYueKuoKai = "text_supply_sea";
        private const string CaiKuang = "text_mines_capacity";
        private const string KuangShiChanLiang = "text_shippopup_attr_mineshour";
        private const string ShouKuan = "text_coins_collecttimes";
        private const string JinBiChanLiang = "text_shippopup_attr_coinshour";
        private const string KuangShiCangKu = "text_shippopup_attr_capacity";
        private const string JinBiCangKu = "text_shippopup_attr_capacity";
        private const string BuJiQuYu = "text_supply_sea";
        private const string XingYunZhi = "text_lucky_value";
        private const string ZhanJianHaiYu = "text_supply_sea";

        private ShipAttrType type;

        /// <summary>
        /// 属性的具体数值
        /// </summary>
        private string value;

        /// <summary>
        /// Bonus text shown next to the value; null unless given, and only displayed when
        /// haveAnimation is also true and the text is non-empty.
        /// </summary>
        private string addValue;

        /// <summary>
        /// 动画
        /// </summary>
        private bool haveAnimation;

        /// <summary>
        /// Values are stored as given with no checks; value and addValue are already formatted
        /// strings, not numbers.
        /// </summary>
        public ShipAttrItem(ShipAttrType type, string value, string addValue = null, bool animation = false)
        {
            this.type = type;
            this.value = value;
            this.addValue = addValue;
            this.haveAnimation = animation;
        }

        /// <summary>
        /// 属性的值
        /// </summary>
        public string AttrNumb
        {
            get { return value; }
        }

        public string AttrAddNum
        {
            get { return addValue; }
        }

        public bool HaveAnimation
        {
            get { return haveAnimation; }
        }

        /// <summary>
        /// 属性的标题
        /// </summary>
        public string AttrTitle
        {
            get
            {
                string res = string.Empty;
                // Each enum member is mapped to a key; an unlisted value leaves res empty, and the
                // empty key is still passed to GetString.
                switch (type)
                {
                    case ShipAttrType.FleetHP:
                        res = HaiYuJBTitle;
                        break;
                    case ShipAttrType.EnergyBase:
                        res = NengYuanChuShiTitle;
                        break;
                    case ShipAttrType.EnergyOutput:
                        res = NengYuanJiaSuTitle;
                        break;
                    case ShipAttrType.EnergyLimit:
                        res = NengYuanShangXianTitle;
                        break;
                    case ShipAttrType.Duration:
                        res = NaiJiuDuTitle;
                        break;
                    case ShipAttrType.CounterLevel:
                        res = FanJiJiBieTitle;
                        break;
                    case ShipAttrType.SeaAreaCoefficient:
                        res = LunKunHaiYuSuiYueKuoKai;
                        break;
                    case ShipAttrType.MineralCollectTime:
                        res = CaiKuang;
                        break;
                    case ShipAttrType.MineralOutput:
                        res = KuangShiChanLiang;
                        break;
                    case ShipAttrType.CoinCollectTime:
                        res = ShouKuan;
                        break;
                    case ShipAttrType.CoinOutput:
                        res = JinBiChanLiang;
                        break;
                    case ShipAttrType.MineralMaxCapacity:
                        res = KuangShiCangKu;
                        break;
                    case ShipAttrType.CoinMaxCapacity:
                        res = JinBiCangKu;
                        break;
                    case ShipAttrType.SupplyArea:
                        res = BuJiQuYu;
                        break;
                    case ShipAttrType.LucklyValue:
                        res = XingYunZhi;
                        break;
                    case ShipAttrType.BattleShipSeaArea:
                        res = ZhanJianHaiYu;
                        break;
                    default: break;
                }
                // The lookup runs on every read of AttrTitle; nothing is cached.
                return MyLocalization.GetString(res, true);
            }
        }

        /// <summary>
        /// 属性的icon 
        /// </summary>
        public string AttrIcon
        {
            get
            {
                string res = string.Empty;
                // Icon names are returned raw, not localized, and are shared across related types,
                // e.g. all three energy types use the same sprite.
                switch (type)
                {
                    case ShipAttrType.FleetHP:
                        res = "img_seaArea_grid";
                        break;
                    case ShipAttrType.EnergyBase:
                        res = "img_energy";
                        break;
                    case ShipAttrType.EnergyOutput:
                        res = "img_energy";
                        break;
                    case ShipAttrType.EnergyLimit:
                        res = "img_energy";
                        break;
                    case ShipAttrType.Duration:
                        res = "img_durable";
                        break;
                    case ShipAttrType.CounterLevel:
                        res = "img_counterattack";
                        break;
                    case ShipAttrType.SeaAreaCoefficient:
                        res = "img_area";
                        break;
                    case ShipAttrType.MineralCollectTime:
                        res = "img_mineral";
                        break;
                    case ShipAttrType.MineralOutput:
                        res = "img_mineral";
                        break;
                    case ShipAttrType.CoinCollectTime:
                        res = "img_coin";
                        break;
                    case ShipAttrType.CoinOutput:
                        res = "img_coin";
                        break;
                    case ShipAttrType.MineralMaxCapacity:
                        res = "img_mineral";
                        break;
                    case ShipAttrType.CoinMaxCapacity:
                        res = "img_coin";
                        break;
                    case ShipAttrType.SupplyArea:
                        res = "img_area";
                        break;
                    case ShipAttrType.LucklyValue:
                        res = "img_lucky";
                        break;
                    case ShipAttrType.BattleShipSeaArea:
                        res = "img_area";
                        break;
                    default: break;
                }
                return res;
            }
        }

        public string AttrDescribe
        {
            get
            {
                string res = string.Empty;
                // Description keys; SupplyArea and BattleShipSeaArea resolve to the same key and
                // so show the same text.
                switch (type)
                {
                    case ShipAttrType.FleetHP:
                        res = "text_mothership_attr_hp_des";
                        break;
                    case ShipAttrType.EnergyBase:
                        res = "text_energyship_attr_energyorgin_des";
                        break;
                    case ShipAttrType.EnergyOutput:
                        res = "text_energyship_energycharge_des";
                        break;
                    case ShipAttrType.EnergyLimit:
                        res = "text_energyship_energylimit_des";
                        break;
                    case ShipAttrType.Duration:
                        res = "text_battleship_duration_des";
                        break;
                    case ShipAttrType.CounterLevel:
                        res = "text_mothership_attr_fanji_des";
                        break;
                    case ShipAttrType.SeaAreaCoefficient:
                        res = "text_labship_seaarea_coefficient";
                        break;
                    case ShipAttrType.MineralCollectTime:
                        res = "text_supplyship_mineral_capacity";
                        break;
                    case ShipAttrType.MineralOutput:
                        res = "text_mineralship_output_des";
                        break;
                    case ShipAttrType.CoinCollectTime:
                        res = "text_merchantship_collectcointime";
                        break;
                    case ShipAttrType.CoinOutput:
                        res = "text_merchantship_oupt_des";
                        break;
                    case ShipAttrType.MineralMaxCapacity:
                        res = "text_mineralship_max_capacity";
                        break;
                    case ShipAttrType.CoinMaxCapacity:
                        res = "text_merchantship_max_capacity";
                        break;
                    case ShipAttrType.SupplyArea:
                        res = "text_battleship_supplyarea_des";
                        break;
                    case ShipAttrType.LucklyValue:
                        res = "text_battleship_luckyvalue_des";
                        break;
                    case ShipAttrType.BattleShipSeaArea:
                        res = "text_battleship_supplyarea_des";
                        break;
                    default: break;
                }
                return MyLocalization.GetString(res, true);
            }
        }

        /// <summary>
        /// Example: thisLevelValue 5, nextLevelValue 8 gives "5", a bracketed tag, then "+3", with
        /// haveChange true; 8 and 8, or 8 and 5, give plain "8" with haveChange false, so a
        /// decrease is never shown.
        /// </summary>
        public static string GetAttrValueUpgradeText(int thisLevelValue, int nextLevelValue, out bool haveChange)
        {
            if (nextLevelValue > thisLevelValue)
            {
                haveChange = true;
                return string.Format("{0}[2AB55EFF]+{1}", thisLevelValue, (nextLevelValue - thisLevelValue));
            }
            else
            {
                haveChange = false;
                return thisLevelValue.ToString();
            }
        }

        /// <summary>
        /// Same text as the overload above, without reporting whether the value changed.
        /// </summary>
        public static string GetAttrValueUpgradeText(int thisLevelValue, int nextLevelValue)
        {
            if (nextLevelValue > thisLevelValue)
            {
                return string.Format("{0}[2AB55EFF]+{1}", thisLevelValue, (nextLevelValue - thisLevelValue));
            }
            else
            {
                return thisLevelValue.ToString();
            }
        }

        /// <summary>
        /// Returns only the tagged increment: 3 and 7 give the tag plus "+4"; an equal or lower
        /// next value gives an empty string.
        /// </summary>
        public static string GetAttrAddValueText(int thisLevelValue, int nextLevelValue)
        {
            if (nextLevelValue > thisLevelValue)
            {
                return string.Format("[2AB55EFF]+{0}", (nextLevelValue - thisLevelValue));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Formats the given number with no comparison, so the caller decides whether a bonus
        /// exists.
        /// </summary>
        public static string GetAttrAddValueText(int AttrAddValue)
        {
            return string.Format("[2AB55EFF]+{0}", AttrAddValue);
        }
    }

    /// <summary>
    /// Binds one ShipAttrItem to NGUI widgets. labelTitle and labelAddAttrValue are null-checked
    /// and may be left empty, but spriteIcon and labelAttrNumber are used without checks and must
    /// be assigned.
    /// </summary>
    public class UIShipAttrItemControl : MonoBehaviour
    {
        public UILabel labelTitle;
        public UISprite spriteIcon;
        public UILabel labelAttrNumber;

        public UILabel labelAddAttrValue;

        private ShipAttrItem mData;
        /// <summary>
        /// Holds the running bonus-label tween so the next Refresh can stop it before another one
        /// starts.
        /// </summary>
        private Tweener tweener;

        /// <summary>
        /// Passing null clears mData, and Refresh then returns early, so the widgets keep showing
        /// the previous item.
        /// </summary>
        public void SetData(ShipAttrItem data)
        {
            mData = data;
            Refresh();
        }

        public void Refresh()
        {
            if (mData == null)
            {
                return;
            }

            if (labelTitle != null)
            {
                labelTitle.text = mData.AttrTitle;
            }

            spriteIcon.spriteName = mData.AttrIcon;
            // Free aspect ratio lets MakePixelPerfect resize the sprite to the native size of
            // whichever icon was just assigned.
            spriteIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            spriteIcon.MakePixelPerfect();
            labelAttrNumber.text = mData.AttrNumb;

            var widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                // Forced on every refresh, whenever this object has a UIWidget.
                widget.depth = 10;
            }

            // Stopping the old tween first keeps a looping tween from a previous item from driving
            // the bonus label's alpha.
            tweener.Kill();
            if (labelAddAttrValue != null && mData.HaveAnimation && mData.AttrAddNum != null && mData.AttrAddNum != string.Empty)
            {
                labelAddAttrValue.gameObject.SetActive(true);
                // A "+" is added here, so addValue is expected to hold just the number.
                labelAddAttrValue.text = string.Format("+{0}", mData.AttrAddNum);
                labelAddAttrValue.color = Telnenex.SailCraft.Common.ColorUtils.green;
                // Starts invisible so the tween fades it in from 0.
                labelAddAttrValue.alpha = 0f;
                PlayLabelAnimation();
            }
            else if (labelAddAttrValue != null)
            {
                labelAddAttrValue.gameObject.SetActive(false);
                // The main number is set fully opaque only on this branch, when the bonus label
                // exists but is hidden.
                this.labelAttrNumber.alpha = 1f;
            }
        }

        /// <summary>
        /// Width follows the atlas sprite's aspect ratio at the current height: a 64x32 sprite at
        /// height 40 gives ratio 2 and width 80; without a sprite the icon becomes square.
        /// </summary>
        private void AdjustIcon()
        {
            var spriteData = spriteIcon.GetAtlasSprite();
            if (spriteData != null)
            {
                var ratio = spriteData.width * 1f / spriteData.height;
                spriteIcon.width = Convert.ToInt32(spriteIcon.height * ratio);
            }
            else
            {
                spriteIcon.width = spriteIcon.height;
            }
        }

        public void OnButtonContentClick()
        {
            // Shows the localized description in a pop message anchored above the icon; mData must
            // already be set.
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Normal, mData.AttrDescribe, this.spriteIcon, Vector3.zero, RelativePivot.Top);
        }

        private void PlayLabelAnimation()
        {
            // Tweens alpha from its current value (0 after Refresh) to 1 over 0.5 seconds, and
            // loops without end in yoyo mode, so the label pulses until the tween is killed.
            tweener = DOTween.To(() => { return this.labelAddAttrValue.alpha; }, x => { this.labelAddAttrValue.alpha = x; }, 1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
