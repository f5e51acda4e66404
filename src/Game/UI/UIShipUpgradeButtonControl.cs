/*
 * Fills an upgrade button from the kind of currency it costs. UpgradeButtonAttr stores the cost
 * type, a cost string and a time string, and maps the type to an icon sprite, a background sprite
 * and the text to show for time. UIShipUpgradeButtonControl receives one attribute set and copies
 * these values into its four widgets.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.UI
{
    public class UpgradeButtonAttr
    {
        /// <summary>
        /// Starts at 1, so the default value 0 matches no case and gives empty icon, background and
        /// time text.
        /// </summary>
        public enum ShipUpgradeCostType
        {
            Gem = 1,
            Coin,
            Mineral
        }

        private ShipUpgradeCostType type;
        private string costNum;
        private string totalTime;

        public UpgradeButtonAttr(ShipUpgradeCostType type, string totalTime, string costNumber)
        {
            this.type = type;
            this.totalTime = totalTime;
            costNum = costNumber;
        }

        /// <summary>
        /// Each of the three currencies has its own icon sprite; an unlisted type gives an empty
        /// name.
        /// </summary>
        public string CostIcon
        {
            get
            {
                var res = string.Empty;
                switch (type)
                {
                    case ShipUpgradeCostType.Coin:
                        res = "jinbi";
                        break;
                    case ShipUpgradeCostType.Mineral:
                        res = "kuangshi";
                        break;
                    case ShipUpgradeCostType.Gem:
                        res = "zuanshi";
                        break;
                    default: break;
                }
                return res;
            }
        }

        /// <summary>
        /// Coin and mineral costs show the stored time string; a gem cost ignores it and shows a
        /// localized text instead.
        /// </summary>
        public string TotalTime
        {
            get
            {
                var res = string.Empty;
                switch (type)
                {
                    case ShipUpgradeCostType.Coin:
                        res = totalTime;
                        break;
                    case ShipUpgradeCostType.Mineral:
                        res = totalTime;
                        break;
                    case ShipUpgradeCostType.Gem:
                        res = MyLocalization.GetString("text_atonce_finish", true);
                        break;
                    default: break;
                }
                return res;
            }
        }

        public string CostNumber
        {
            get
            {
                return costNum;
            }
        }

        /// <summary>
        /// Coin and mineral buttons share one background sprite; gem buttons use another.
        /// </summary>
        public string ButtonBg
        {
            get
            {
                var res = string.Empty;
                switch (type)
                {
                    case ShipUpgradeCostType.Coin:
                        res = "anniu1";
                        break;
                    case ShipUpgradeCostType.Mineral:
                        res = "anniu1";
                        break;
                    case ShipUpgradeCostType.Gem:
                        res = "anniu3";
                        break;
                    default: break;
                }
                return res;
            }
        }
    }

    public class UIShipUpgradeButtonControl : MonoBehaviour {

        public UISprite costIcon;
        public UILabel costNumber;
        public UILabel upgradeTotalTime;
        public UISprite buttonBg;

        private UpgradeButtonAttr mUpgradeButtonAttr;

        void Start () 
        {
        
        }
	
	    void Update () 
        {
	    
	    }

        /// <summary>
        /// A null argument is ignored and the previous attributes stay on screen; a valid one must
        /// arrive before anything is drawn, since Refesh reads mUpgradeButtonAttr without a check.
        /// </summary>
        public void setUpgradeButtonAttr(UpgradeButtonAttr upgradeButtonAttr) 
        {
            if(upgradeButtonAttr == null)
            {
                return;
            }

            mUpgradeButtonAttr = upgradeButtonAttr;
            Refesh();
        }

        /// <summary>
        /// Writes all four widgets without null checks, so every public widget field must be
        /// assigned.
        /// </summary>
        private void Refesh()
        {
            costIcon.spriteName = mUpgradeButtonAttr.CostIcon;
            costNumber.text = mUpgradeButtonAttr.CostNumber;
            buttonBg.spriteName = mUpgradeButtonAttr.ButtonBg;
            upgradeTotalTime.text = mUpgradeButtonAttr.TotalTime;
        }

        public void OnButtonUpgradeClick(GameObject btn)
        {
           
        }
    }
}
