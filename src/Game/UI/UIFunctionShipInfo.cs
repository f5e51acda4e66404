/*
 * Shows a function ship's title, description, attribute rows, upgrade cost and a 3D preview, and
 * starts upgrades from it. OnInit stores the model. OnDialogOpen clears the level-up flag, fills
 * the UI through RefreshUIData, and subscribes to the local player's level-up and reconnect
 * events, and OnDialogClose removes both subscriptions again. RefreshUIData branches on ship type,
 * casts to the concrete model and fills labels from the current and next-level protypes. It also
 * enters a view state that hides upgrade controls when another player owns the ship.
 * OnUpgradeButtonClick checks eligibility, covers any gold shortfall through a gem exchange,
 * upgrades, then swaps this dialog for the upgrade info dialog.
 */
using System.Text;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.Camera;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFunctionShipInfo : UI.Dialog.UIDialog
    {
        public UILabel shipNameAndLevel;
        public UILabel unLockNeedLevel;
        public UILabel shipDescript;
        public UIShipAttrItemControl functiongShipProtypeOne;
        public UIShipAttrItemControl functiongShipProtypeTwo;
        public UIShipAttrItemControl functiongShipProtypeThree;
        public UILabel upgradeAddExp;
        public UILabel upgradeNeedCoin;
        public UILabel currentMaxLevelText;
        public GameObject bottomContent;
        public UISprite upgradeButtonBg;
        public GameObject containerBottom;
        public Transform preview3DViewportTopLeft;
        public Transform preview3DViewPortBottomRight;
        public GameObject contentLeftUIToppest;
        /// <summary>
        /// 舰船属性展示
        /// </summary>
        private ShipAttrItem mShipAttrFirst;
        private ShipAttrItem mShipAttrSecond;
        private ShipAttrItem mShipAttrThird;
        /// <summary>
        /// Row counts for ShipProtypeCountControl. Each value equals its index, so GuildShip gets
        /// no attribute rows, MotherShip and LabShip one, MerchantShip two and EnergyShip three.
        /// </summary>
        private int[] attrCountInts = { 0, 1, 2, 3 };//分别为:业火战舰 母舰  商船 能源舰

        private FunctionShipModel mFunctionShipModel;
        /// <summary>
        /// True when the shown ship's owner Uin is not the local player's. It is set again on every
        /// RefreshUIData and decides whether next-level deltas are shown.
        /// </summary>
        bool Isviewstate;
        /// <summary>
        /// 是否升级
        /// </summary>
        private bool mLocalPlayerLevelUp = false;
        /// <summary>
        /// Set when the upgrade button is pressed and cleared when the eligibility check fails or
        /// when the upgrade flow closes this dialog. While it is true, OnBackPressed ignores the
        /// back key.
        /// </summary>
        bool mIsClickUpgrade = false;

        public override bool OnInit(params object[] param)
        {
            if (param.Length > 0)
            {
                // Only the first parameter is read, and it must be a FunctionShipModel or the cast
                // throws. Without parameters the field keeps whatever it held before.
                mFunctionShipModel = (FunctionShipModel)param[0];
            }
            return base.OnInit(param);
        }
        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            // Cleared on each opening so that only a player level-up during this opening is passed
            // on to the upgrade info dialog.
            mLocalPlayerLevelUp = false;
            RefreshUIData(mFunctionShipModel);

            RegisterPlayerLevelUpEvent();
            RegisterOnReconnectEvent();
        }


        #region 监听玩家是否在本界面升级
        void RegisterOnReconnectEvent()
        {
            // Removing before adding keeps at most one subscription even if the dialog opens again
            // without closing. A new delegate for the same method and target compares equal, so
            // the removal matches.
            ShareData.Instance.LocalPlayer.OnReconnect -= new PlayerModel.ReconnectDelegate(OnReconnect);
            ShareData.Instance.LocalPlayer.OnReconnect += new PlayerModel.ReconnectDelegate(OnReconnect);
        }

        void OnReconnect()
        {
            if (mFunctionShipModel != null)
            {
                RefreshUIData(mFunctionShipModel);
            }
        }

        void UnRegisterOnReconnectEvent()
        {
            ShareData.Instance.LocalPlayer.OnReconnect -= new PlayerModel.ReconnectDelegate(OnReconnect);
        }

        void RegisterPlayerLevelUpEvent()
        {
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= new PlayerModel.PlayerLevelUpDelegate(OnPlayerLevelUp);
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp += new PlayerModel.PlayerLevelUpDelegate(OnPlayerLevelUp);
        }

        void OnPlayerLevelUp(int levelOld, int expOld)
        {
            // Only records the level-up. The flag is read when UIShipUpgradeInfo is opened after
            // an upgrade.
            mLocalPlayerLevelUp = true;
        }

        void UnRegisterPlayerLevelUpEvent()
        {
            ShareData.Instance.LocalPlayer.OnPlayerLevelUp -= new PlayerModel.PlayerLevelUpDelegate(OnPlayerLevelUp);
        }
        #endregion

        #region 玩家用户信息改变监听
        void RegisterPlayerUserInfoChangedEvent()
        {
            ShareData.Instance.LocalPlayer.OnUserInfoChanged -= new PlayerModel.OnUserInfoChangedDelegate(OnPlayerUserInfoChanged);
            ShareData.Instance.LocalPlayer.OnUserInfoChanged += new PlayerModel.OnUserInfoChangedDelegate(OnPlayerUserInfoChanged);
        }

        void OnPlayerUserInfoChanged()
        {
            if (mFunctionShipModel != null)
            {
                RefreshUIData(mFunctionShipModel);
            }
        }

        void UnRegisterPlayerUserInfoChangedEvent()
        {
            ShareData.Instance.LocalPlayer.OnUserInfoChanged -= new PlayerModel.OnUserInfoChangedDelegate(OnPlayerUserInfoChanged);
        }
        #endregion

        private void RefreshUIData(FunctionShipModel functionShipModel)
        {
            PlayerModel localPlayerModel = ShareData.Instance.LocalPlayer;

            // Comparing by Uin decides between the owner's upgrade layout and the read-only view
            // layout. ViewFunctionShipControlUI runs first, so later steps in this method can
            // override its unLockNeedLevel setting.
            if (functionShipModel.OwnerPlayerUin != localPlayerModel.Uin)
            {
                Isviewstate = true;
                ViewFunctionShipControlUI(Isviewstate);
            }
            else
            {
                Isviewstate = false;
                ViewFunctionShipControlUI(Isviewstate);
            }
            // The cost colour is reset on every refresh, so red from an earlier gold shortfall
            // does not carry over after the player gains gold.
            upgradeNeedCoin.color = Color.white;
            // Every type branch follows the same pattern. It sets the row count, the description
            // and the title, then either fills cost, experience and requirement from
            // NextLevelProtype, or shows the max-level text at top level.
            if (functionShipModel.ShipType == EnumShipType.MotherShip)
            {
                ShipProtypeCountControl(attrCountInts[1]);
                MotherShipModel motherShipModel = (MotherShipModel)functionShipModel;

                shipDescript.text = MyLocalization.GetString(motherShipModel.Protype.Desc);
                shipNameAndLevel.text = motherShipModel.GetShipTitleText();
                // Function ships pass EnumShipQuality.None for the title gradient rather than a
                // real quality.
                Ships.ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, EnumShipQuality.None);

                // NextLevelProtype is read only inside this branch, where the level is below
                // TopLevel. At top level the branch shows the max-level text and current values
                // instead.
                if (motherShipModel.Level < motherShipModel.TopLevel())
                {
                    IsTopLevelShipContentControl(false);
                    upgradeNeedCoin.text = motherShipModel.NextLevelProtype.Cost.Gold.ToString();
                    upgradeAddExp.text = "+" + motherShipModel.NextLevelProtype.GainExp.ToString();
                    // When the level requirement is met, the requirement label is hidden and the
                    // cost turns red if gold is short. For example, 800 gold against a cost of
                    // 1000 turns it red, while the button stays un-greyed.
                    if (motherShipModel.IsLevelAllowUpgrade())
                    {
                        upgradeButtonBg.grey = false;
                        unLockNeedLevel.gameObject.SetActive(false);
                        if (localPlayerModel.Gold < motherShipModel.NextLevelProtype.Cost.Gold)
                        {
                            upgradeNeedCoin.color = ColorUtils.red;
                        }
                    }
                    else
                    {
                        unLockNeedLevel.gameObject.SetActive(true);
                        // The localized template is filled with the player level that the next
                        // level requires.
                        unLockNeedLevel.text = string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), motherShipModel.NextLevelProtype.RequirePlayerlevel.ToString());
                        unLockNeedLevel.color = ColorUtils.red;
                        upgradeButtonBg.grey = true;
                    }
                    if (!Isviewstate)
                    {
                        // A delta is produced only when the next level raises the value. FleetHp
                        // 1200 rising to 1500 gives "300", while an equal or lower value gives
                        // null, so no addition is shown.
                        string fleetHpChange = motherShipModel.NextLevelProtype.FleetHp - motherShipModel.Protype.FleetHp > 0 ? (motherShipModel.NextLevelProtype.FleetHp - motherShipModel.Protype.FleetHp).ToString() : null;
                        MotherShipAttr(motherShipModel.Protype.FleetHp.ToString(), fleetHpChange);
                    }
                    else
                    {
                        // In view state only the current value is shown, with no delta.
                        MotherShipAttr(motherShipModel.Protype.FleetHp.ToString(), null);
                    }


                }
                else
                {
                    IsTopLevelShipContentControl(true);
                    currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel");

                    MotherShipAttr(motherShipModel.Protype.FleetHp.ToString(), null);
                    upgradeButtonBg.grey = true;
                }
            }
            else if (functionShipModel.ShipType == EnumShipType.MerchantShip)
            {
                // Merchant ships use two rows, capacity then output, each with its own
                // positive-only delta.
                ShipProtypeCountControl(attrCountInts[2]);
                MerchantShipModel merchantShipModel = (MerchantShipModel)functionShipModel;

                shipDescript.text = MyLocalization.GetString(merchantShipModel.Protype.Desc);
                shipNameAndLevel.text = merchantShipModel.GetShipTitleText();
                Ships.ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, EnumShipQuality.None);

                if (merchantShipModel.Level < merchantShipModel.TopLevel())
                {
                    IsTopLevelShipContentControl(false);
                    upgradeNeedCoin.text = merchantShipModel.NextLevelProtype.Cost.Gold.ToString();
                    upgradeAddExp.text = "+" + merchantShipModel.NextLevelProtype.GainExp.ToString();
                    if (merchantShipModel.IsLevelAllowUpgrade())
                    {
                        upgradeButtonBg.grey = false;
                        unLockNeedLevel.gameObject.SetActive(false);
                        if (localPlayerModel.Gold < merchantShipModel.NextLevelProtype.Cost.Gold)
                        {
                            upgradeNeedCoin.color = ColorUtils.red;
                        }
                    }
                    else
                    {
                        unLockNeedLevel.gameObject.SetActive(true);
                        unLockNeedLevel.text = string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), merchantShipModel.NextLevelProtype.RequirePlayerlevel.ToString());
                        unLockNeedLevel.color = ColorUtils.red;
                        upgradeButtonBg.grey = true;
                    }

                    if (!Isviewstate)
                    {
                        string capacityChange = merchantShipModel.NextLevelProtype.Capacity - merchantShipModel.Protype.Capacity > 0 ? (merchantShipModel.NextLevelProtype.Capacity - merchantShipModel.Protype.Capacity).ToString() : null;
                        string outPutChange = merchantShipModel.NextLevelProtype.Output - merchantShipModel.Protype.Output > 0 ? (merchantShipModel.NextLevelProtype.Output - merchantShipModel.Protype.Output).ToString() : null;

                        MerchatShipAttr(merchantShipModel.Protype.Capacity.ToString(), capacityChange, merchantShipModel.Protype.Output.ToString(), outPutChange);
                    }
                    else
                    {
                        MerchatShipAttr(merchantShipModel.Protype.Capacity.ToString(), null, merchantShipModel.Protype.Output.ToString(), null);
                    }
                }
                else
                {

                    IsTopLevelShipContentControl(true);
                    currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel");

                    MerchatShipAttr(merchantShipModel.Protype.Capacity.ToString(), null, merchantShipModel.Protype.Output.ToString(), null);
                }
            }
            else if (functionShipModel.ShipType == EnumShipType.GuildShip)
            {
                // Guild ships show no attribute rows, and this branch never calls an
                // attribute-filling method; only the title, description and upgrade cost are set.
                ShipProtypeCountControl(attrCountInts[0]);
                GuildShipModel guildShipModel = (GuildShipModel)functionShipModel;

                shipDescript.text = MyLocalization.GetString(guildShipModel.Protype.Desc);
                shipNameAndLevel.text = guildShipModel.GetShipTitleText();
                Ships.ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, EnumShipQuality.None);

                if (guildShipModel.Level < guildShipModel.TopLevel())
                {
                    IsTopLevelShipContentControl(false);
                    upgradeNeedCoin.text = guildShipModel.NextLevelProtype.Cost.Gold.ToString();
                    upgradeAddExp.text = "+" + guildShipModel.NextLevelProtype.GainExp.ToString();
                    if (guildShipModel.IsLevelAllowUpgrade())
                    {
                        upgradeButtonBg.grey = false;
                        unLockNeedLevel.gameObject.SetActive(false);
                        if (localPlayerModel.Gold < guildShipModel.NextLevelProtype.Cost.Gold)
                        {
                            upgradeNeedCoin.color = ColorUtils.red;
                        }
                    }
                    else
                    {
                        unLockNeedLevel.gameObject.SetActive(true);
                        unLockNeedLevel.text = string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), guildShipModel.NextLevelProtype.RequirePlayerlevel.ToString());
                        unLockNeedLevel.color = ColorUtils.red;
                        upgradeButtonBg.grey = true;
                    }
                }
                else
                {
                    IsTopLevelShipContentControl(true);
                    currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel");
                }
            }
            else if (functionShipModel.ShipType == EnumShipType.EnergyShip)
            {
                // Energy ships use three rows: base energy, energy output and energy limit.
                ShipProtypeCountControl(attrCountInts[3]);
                EnergyShipModel energyShipModel = (EnergyShipModel)functionShipModel;

                shipDescript.text = MyLocalization.GetString(energyShipModel.Protype.Desc);
                shipNameAndLevel.text = energyShipModel.GetShipTitleText();
                Ships.ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, EnumShipQuality.None);

                if (energyShipModel.Level < energyShipModel.TopLevel())
                {
                    IsTopLevelShipContentControl(false);
                    upgradeNeedCoin.text = energyShipModel.NextLevelProtype.Cost.Gold.ToString();
                    upgradeAddExp.text = "+" + energyShipModel.NextLevelProtype.GainExp.ToString();
                    if (energyShipModel.IsLevelAllowUpgrade())
                    {
                        upgradeButtonBg.grey = false;
                        unLockNeedLevel.gameObject.SetActive(false);
                        if (localPlayerModel.Gold < energyShipModel.NextLevelProtype.Cost.Gold)
                        {
                            upgradeNeedCoin.color = ColorUtils.red;
                        }
                    }
                    else
                    {
                        unLockNeedLevel.gameObject.SetActive(true);
                        unLockNeedLevel.text = string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), energyShipModel.NextLevelProtype.RequirePlayerlevel.ToString());
                        unLockNeedLevel.color = ColorUtils.red;
                        upgradeButtonBg.grey = true;
                    }

                    if (!Isviewstate)
                    {
                        // Each of the three deltas is worked out separately and becomes null
                        // unless the next level is higher.
                        string energyBase = energyShipModel.NextLevelProtype.BaseEnergy - energyShipModel.Protype.BaseEnergy > 0 ? (energyShipModel.NextLevelProtype.BaseEnergy - energyShipModel.Protype.BaseEnergy).ToString() : null;
                        string energyOutput = energyShipModel.NextLevelProtype.EnergyOutput - energyShipModel.Protype.EnergyOutput > 0 ? (energyShipModel.NextLevelProtype.EnergyOutput - energyShipModel.Protype.EnergyOutput).ToString() : null;
                        string energyMax = energyShipModel.NextLevelProtype.EnergyMax - energyShipModel.Protype.EnergyMax > 0 ? (energyShipModel.NextLevelProtype.EnergyMax - energyShipModel.Protype.EnergyMax).ToString() : null;
                        EnergyShipAttr(energyShipModel.Protype.BaseEnergy.ToString(), energyBase, energyShipModel.Protype.EnergyOutput.ToString(), energyOutput, energyShipModel.Protype.EnergyMax.ToString(), energyMax);
                    }
                    else
                    {
                        EnergyShipAttr(energyShipModel.Protype.BaseEnergy.ToString(), null, energyShipModel.Protype.EnergyOutput.ToString(), null, energyShipModel.Protype.EnergyMax.ToString(), null);
                    }
                }
                else
                {
                    IsTopLevelShipContentControl(true);
                    currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel");
                    EnergyShipAttr(energyShipModel.Protype.BaseEnergy.ToString(), null, energyShipModel.Protype.EnergyOutput.ToString(), null, energyShipModel.Protype.EnergyMax.ToString(), null);
                }
            }
            else if (functionShipModel.ShipType == EnumShipType.LabShip)
            {
                // Lab ships share the one-row count with mother ships.
                ShipProtypeCountControl(attrCountInts[1]);
                LabShipModel labShipModel = (LabShipModel)functionShipModel;

                shipNameAndLevel.text = labShipModel.GetShipTitleText();
                Ships.ShipUtils.SetBattleShipTitleTextGradientColor(shipNameAndLevel, EnumShipQuality.None);

                shipDescript.text = MyLocalization.GetString(labShipModel.Protype.Desc);
                if (labShipModel.Level < labShipModel.TopLevel())
                {
                    IsTopLevelShipContentControl(false);
                    upgradeNeedCoin.text = labShipModel.NextLevelProtype.Cost.Gold.ToString();
                    upgradeAddExp.text = "+" + labShipModel.NextLevelProtype.GainExp.ToString();
                    if (labShipModel.IsLevelAllowUpgrade())
                    {
                        upgradeButtonBg.grey = false;
                        unLockNeedLevel.gameObject.SetActive(false);
                        if (localPlayerModel.Gold < labShipModel.NextLevelProtype.Cost.Gold)
                        {
                            upgradeNeedCoin.color = ColorUtils.red;
                        }
                    }
                    else
                    {
                        unLockNeedLevel.gameObject.SetActive(true);
                        unLockNeedLevel.text = string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), labShipModel.NextLevelProtype.RequirePlayerlevel.ToString());
                        unLockNeedLevel.color = ColorUtils.red;
                        upgradeButtonBg.grey = true;
                    }
                    if (!Isviewstate)
                    {
                        string seaAreaChange = labShipModel.NextLevelProtype.SeaArea - labShipModel.Protype.SeaArea > 0 ? (labShipModel.NextLevelProtype.SeaArea - labShipModel.Protype.SeaArea).ToString() : null;
                        // Sea area and its delta are shown as percentages. SeaArea 10 rising to 15
                        // shows "10%" with "5%", and a null delta stays null instead of becoming
                        // "%".
                        LabShipAttr(string.Format("{0}%", labShipModel.Protype.SeaArea), seaAreaChange != null ? string.Format("{0}%", seaAreaChange) : null);
                    }
                    else
                    {
                        LabShipAttr(string.Format("{0}%", labShipModel.Protype.SeaArea), null);
                    }
                }
                else
                {
                    IsTopLevelShipContentControl(true);
                    currentMaxLevelText.text = MyLocalization.GetString("text_ship_maxlevel");
                    LabShipAttr(string.Format("{0}%", labShipModel.Protype.SeaArea), null);
                }
            }
            // The 3D preview is shown only while no other UI is open above this dialog. The
            // "Preview3D" key is the same one that OnDialogClose closes.
            if (!HasOtherUIOpenedAboveThis())
            {
                PreviewShipControlMgr.Instance.PreviewShip("Preview3D", functionShipModel.BaseProtype, preview3DViewportTopLeft, preview3DViewPortBottomRight);
                // The left content is moved to the UIToppest layer together with the preview.
                NGUITools.SetLayer(contentLeftUIToppest, LayerUtils.LayerUIToppest);
            }
        }


        #region 舰船属性展示

        /// <summary>
        /// The conditions do not overlap, so exactly one branch runs. 3 or more shows all rows, 2
        /// the first two, 1 the first, and 0 or below none.
        /// </summary>
        private void ShipProtypeCountControl(int protypeCount)
        {
            if (protypeCount >= 3)
            {
                functiongShipProtypeOne.gameObject.SetActive(true);
                functiongShipProtypeTwo.gameObject.SetActive(true);
                functiongShipProtypeThree.gameObject.SetActive(true);
            }
            if (protypeCount == 2)
            {
                functiongShipProtypeOne.gameObject.SetActive(true);
                functiongShipProtypeTwo.gameObject.SetActive(true);
                functiongShipProtypeThree.gameObject.SetActive(false);
            }
            if (protypeCount == 1)
            {
                functiongShipProtypeOne.gameObject.SetActive(true);
                functiongShipProtypeTwo.gameObject.SetActive(false);
                functiongShipProtypeThree.gameObject.SetActive(false);
            }
            if (protypeCount <= 0)
            {
                functiongShipProtypeOne.gameObject.SetActive(false);
                functiongShipProtypeTwo.gameObject.SetActive(false);
                functiongShipProtypeThree.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only the first row receives data. The hidden rows keep whatever they showed before.
        /// </summary>
        private void MotherShipAttr(string attrValue, string addAttrValue)
        {
            mShipAttrFirst = new ShipAttrItem(ShipAttrItem.ShipAttrType.FleetHP, attrValue, addAttrValue, true);
            functiongShipProtypeOne.SetData(mShipAttrFirst);

        }

        /// <summary>
        /// Capacity goes to the first row and output to the second. A null addition means no
        /// increase is shown.
        /// </summary>
        private void MerchatShipAttr(string capacity, string addCapacity, string outPut, string addOutPut)
        {
            mShipAttrFirst = new ShipAttrItem(ShipAttrItem.ShipAttrType.CoinMaxCapacity, capacity, addCapacity, true);
            mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.CoinOutput, outPut, addOutPut, true);
            functiongShipProtypeOne.SetData(mShipAttrFirst);
            functiongShipProtypeTwo.SetData(mShipAttrSecond);
        }

        /// <summary>
        /// Fills all three rows in order: base energy, output and limit.
        /// </summary>
        private void EnergyShipAttr(string energyBase, string addEnergyBase, string energyOutput, string addEnergyOutPut, string energyLimit, string addEnergyLimit)
        {
            mShipAttrFirst = new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyBase, energyBase, addEnergyBase, true);
            mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyOutput, energyOutput, addEnergyOutPut, true);
            mShipAttrThird = new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyLimit, energyLimit, addEnergyLimit, true);
            functiongShipProtypeOne.SetData(mShipAttrFirst);
            functiongShipProtypeTwo.SetData(mShipAttrSecond);
            functiongShipProtypeThree.SetData(mShipAttrThird);
        }

        /// <summary>
        /// Values arrive already formatted as percentages from RefreshUIData.
        /// </summary>
        private void LabShipAttr(string seaArea, string addSeaArea)
        {
            mShipAttrFirst = new ShipAttrItem(ShipAttrItem.ShipAttrType.SeaAreaCoefficient, seaArea, addSeaArea, true);
            functiongShipProtypeOne.SetData(mShipAttrFirst);
        }
        #endregion

        /// <summary>
        /// At top level the upgrade area and requirement label are hidden and the max-level text is
        /// shown. Otherwise the upgrade area is shown, and the requirement label is left for the
        /// caller to set.
        /// </summary>
        private void IsTopLevelShipContentControl(bool IsTopLevel = false)
        {
            if (IsTopLevel)
            {
                bottomContent.SetActive(false);
                unLockNeedLevel.gameObject.SetActive(false);
                currentMaxLevelText.gameObject.SetActive(true);
            }
            else
            {
                bottomContent.SetActive(true);
                currentMaxLevelText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// View state hides the bottom container and requirement label. Owner state shows both, and
        /// RefreshUIData may then hide the requirement label again when the level requirement is
        /// met.
        /// </summary>
        private void ViewFunctionShipControlUI(bool IsViewState = false)
        {
            if (IsViewState)
            {
                containerBottom.SetActive(false);
                unLockNeedLevel.gameObject.SetActive(false);
            }
            else
            {
                containerBottom.SetActive(true);
                unLockNeedLevel.gameObject.SetActive(true);
            }
        }

        protected override void OnBackPressed()
        {
            // The back key is ignored until the dialog has fully opened, and while an upgrade
            // started here is still in progress.
            if (cycle != UICycle.Openned || mIsClickUpgrade)
            {
                return;
            }
            Close();
        }


        #region 点击事件
        public void OnUpgradeButtonClick()
        {
            mIsClickUpgrade = true;
            // IsCanUpgrade reports through a callback, and EnumFaildType.None means the ship may
            // upgrade. The gold check happens only after that.
            mFunctionShipModel.IsCanUpgrade((type) => {
                if (type == EnumFaildType.None)
                {
                    // Gold is compared with the cost of the base protype's next level, cast to
                    // FunctionShipBaseProtype.
                    if (ShareData.Instance.LocalPlayer.Gold >= (mFunctionShipModel.BaseProtype.GetNextLevelProtype() as FunctionShipBaseProtype).Cost.Gold)
                    {
                        // The UI is refreshed only when the upgrade succeeds, but this dialog is
                        // closed either way. Its close callback clears the click flag and opens
                        // UIShipUpgradeInfo with the model and the level-up flag.
                        mFunctionShipModel.UpgradeShip((enumType) =>
                        {
                            if (enumType == EnumFaildType.None)
                            {
                                RefreshUIData(mFunctionShipModel);
                            }
                            UI.Dialog.UIDialogManager.Instance.CloseDialog(dialogName, false, delegate ()
                            {
                                mIsClickUpgrade = false;
                                UI.Dialog.UIDialogManager.Instance.OpenDialog("UIShipUpgradeInfo", true, null, mFunctionShipModel,mLocalPlayerLevelUp);
                            });
                        });
                    }
                    else
                    {
                        // Only the shortfall is requested. A cost of 1000 with 800 gold asks for
                        // 200, and the completion callback then runs the same upgrade flow as the
                        // direct path.
                        UIGemExchangeToResource.Show(new CostStruct()
                        {
                            Gold = (mFunctionShipModel.BaseProtype.GetNextLevelProtype() as FunctionShipBaseProtype).Cost.Gold-ShareData.Instance.LocalPlayer.Gold
                        }, () =>
                        {
                            mFunctionShipModel.UpgradeShip((enumType) =>
                            {
                                if (enumType == EnumFaildType.None)
                                {
                                    RefreshUIData(mFunctionShipModel);
                                }
                                UI.Dialog.UIDialogManager.Instance.CloseDialog(dialogName, false, delegate ()
                                {
                                    mIsClickUpgrade = false;
                                    UI.Dialog.UIDialogManager.Instance.OpenDialog("UIShipUpgradeInfo", true, null, mFunctionShipModel,mLocalPlayerLevelUp);
                                });
                            });
                        }, null, null);
                        
                    }
                }
                else
                {
                    // Any non-None result clears the click flag and shows the
                    // required-player-level hint in red, so the button can be used again.
                    mIsClickUpgrade = false;
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_shippopup_attentiondesc_playerlevel"), (mFunctionShipModel.BaseProtype.GetNextLevelProtype() as FunctionShipBaseProtype).RequirePlayerlevel.ToString()), Vector3.zero, ColorUtils.red);
                }
            });

        }

        public override void OnDialogClose()
        {
            // Along with closing, any pop message and the "Preview3D" preview are closed, and both
            // player subscriptions made on open are removed.
            base.OnDialogClose();
            UIPopMessage.Close();
            PreviewShipControlMgr.Instance.ClosePreview("Preview3D");
            UnRegisterPlayerLevelUpEvent();
            UnRegisterOnReconnectEvent();
        }
        public void OnFunctionShipClick()
        {
        }

        public void OnCloseButtonClick()
        {
            Close();
        }

        #endregion
    }
}
