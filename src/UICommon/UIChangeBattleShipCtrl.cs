/*
 * Lets the player change which battle ships sit in one fleet formation, then save or discard the
 * change. OnInit builds three lists from the formation passed in: a working in-formation list, a
 * snapshot of the original members, and the remaining fleet ships. Refresh runs on open and after
 * every edit; it sorts both lists, binds them to the formation slots and the lower list grid,
 * totals hp, luck and sea area, and rebuilds the active skill grid. The two PopMessage overloads
 * move one shared popup over a list or formation item and record whether its button adds or
 * removes, and OnAddOrRemoveBattleShipButtonClick acts on that record under the ten-ship and fleet
 * hp limits. Hp filter buttons narrow the lower list, and save and close compare the working list
 * with the snapshot.
 */
namespace Telnenex.SailCraft.UICommon
{
    using Game.Logic;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Game.UI;
    using Game.ShipModels;
    using Game.Battle;
    using Game.Ships;
    using Game.Common;
    using Game.UI.Dialog;
    using Localization;

    using Common;
    using Game.Tuition;

    using UICommon = Game.Common;

    public class UIChangeBattleShipCtrl : Game.UI.UINode
    {
        public UILabel labelHp;
        public UILabel labelSeaArea;
        public UILabel labelLucky;
        public UIGrid gridMyBattleShipFormation;
        public UIGrid gridSkillList;
        public UIGrid gridMyBattleShipList;
        public UIScrollView scrollViewMyBattleShipList;
        public GameObject gameObjectBattleShipSkillItem;
        public GameObject gameObjectFleetBattleShipItem;
        public UILabel labelNoHpShip;
        public Transform tfPopMessage;
        public UILabel labelOperate;
        public UIButton btnOperate;
        public UIButton btnSave;
        public List<UIButton> battleShipHpButtonItemList;

        /// <summary>
        /// Formation being edited, taken from the first OnInit parameter; its Owner's FleetModel
        /// resolves slot ship ids to models.
        /// </summary>
        private BattleFormation mChangedBattleFormation;
        /// <summary>
        /// Snapshot of the members at OnInit time; it is never edited, so save and close can test
        /// whether the working list still holds the same ships.
        /// </summary>
        private List<Game.ShipModels.BattleShipModel> mOriginBattleShipsInChangedFormation;
        /// <summary>
        /// Working list of ships placed in the formation; add, remove and upgrade replace entries
        /// here, and Refresh sorts it and binds it to the slots.
        /// </summary>
        private List<Game.ShipModels.BattleShipModel> mBattleShipsInFormation;
        /// <summary>
        /// Fleet ships not in the working formation, possibly narrowed by the current hp filter;
        /// its order after Refresh matches the children of gridMyBattleShipList.
        /// </summary>
        private List<Game.ShipModels.BattleShipModel> mBattleShipsNotInFormation;
        /// <summary>
        /// Scratch list that GetNotInFormationShipHpList fills with the ships the hp filter drops,
        /// so they can be removed after the first pass rather than during it.
        /// </summary>
        private List<Game.ShipModels.BattleShipModel> mBattleShipHpList                    = new List<Game.ShipModels.BattleShipModel>();
        /// <summary>
        /// Skills of the ships in formation, cleared and rebuilt on each Refresh in the same order
        /// as the skill grid children.
        /// </summary>
        private List<StShipSkill> mBattleShipActiveSkillList                               = new List<StShipSkill>();
        /// <summary>
        /// Ship whose popup is open; the popup button and the info button act on it, and OnOpenNode
        /// reselects it when the node reopens without new parameters.
        /// </summary>
        private Game.ShipModels.BattleShipModel mSelectBattleShip;
        public UIEditFleetBattleShipItemCtrl mUIEditFleetBattleShipItemCtrl;
        public UIBattleShipItemCtrl mUIBattleShipItemCtrl;
        /// <summary>
        /// True when the open popup came from the lower list (button adds), false when it came from
        /// a formation slot (button removes).
        /// </summary>
        private bool addBattleShip;
        /// <summary>
        /// Set only when OnInit received a formation; OnOpenNode then resets the scroll view and
        /// clears the selection instead of restoring it.
        /// </summary>
        private bool scrollViewResetPostion;
        /// <summary>
        /// Fleet hp total cached by the last Refresh; AddBattleShipInFormation checks the hp cap
        /// against it, so it is only current after a Refresh.
        /// </summary>
        private int currentTotalHp;
        /// <summary>
        /// One-shot tutorial hook, run and then cleared by whichever of Refresh or the list-item
        /// PopMessage runs first.
        /// </summary>
        public Action TuitionAddBattleShipCallBack;

        // Hp button status
        private EnumBattleShipHp mEnumBattleShipHp;
        /// <summary>
        /// Sprite names double as the toggle state of each hp filter button: OnButtonItemClick
        /// reads normalSprite to tell if a button is already selected.
        /// </summary>
        private const string buttonSelectStatus                                            = "btn_select";
        private const string buttonUnSelectStatus                                          = "btn_unselect";


        private PlayerModel LocalPlayer { get { return ShareData.Instance.LocalPlayer; } }

        /// <summary>
        /// Returns the live list, not a copy, so edits by the caller change what the next Refresh
        /// shows.
        /// </summary>
        public List<Game.ShipModels.BattleShipModel> GetMyNoInFormationBattleShip
        {
            get
            {
                return mBattleShipsNotInFormation;
            }
        }

        public void SetGridsShowable(bool isAvailable)
        {
            gridMyBattleShipFormation.gameObject.SetActive(isAvailable);
            gridSkillList.gameObject.SetActive(isAvailable);
            gridMyBattleShipList.gameObject.SetActive(isAvailable);
        }

        /// <summary>
        /// Without parameters the previous lists are kept as they are, which lets a reopen pick up
        /// where the editor left off.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            scrollViewResetPostion = false;
            if (param != null && param.Length > 0)
            {
                this.mChangedBattleFormation = param[0] as BattleFormation;
                this.mBattleShipsInFormation = new List<BattleShipModel>();
                this.mOriginBattleShipsInChangedFormation = new List<BattleShipModel>();
                this.mBattleShipsNotInFormation = new List<BattleShipModel>();
                // Null slots in the formation are skipped, so the working list holds only the
                // filled slots, in formation order until Refresh sorts it.
                for (int i = 0; i < mChangedBattleFormation.ShipFormationList.Count; ++i)
                {
                    ShipFormationItem item = mChangedBattleFormation.ShipFormationList[i];
                    if (item != null)
                    {
                        BattleShipModel inFormationShip = this.mChangedBattleFormation.Owner.FleetModel.GetBattleShipModel(item.shipId);
                        mBattleShipsInFormation.Add(inFormationShip);
                        // The same model objects go into both lists, so the snapshot comparison in
                        // save and close matches them by reference unless the model overrides
                        // Equals.
                        mOriginBattleShipsInChangedFormation.Add(inFormationShip);
                    }
                }
                // Must run after the in-formation list is filled, since it subtracts those ships
                // from the whole fleet.
                GetAllNotInFormationShip();
                scrollViewResetPostion = true;
            }
            return base.OnInit(param);
        }

        /// <summary>
        /// Refresh runs before the selection is restored because SetBattleShipSelectStatus finds
        /// items by their grid index, which only matches the lists after binding.
        /// </summary>
        public override void OnOpenNode ()
        {
            HomeTown.Instance.SetFleetSeaSurfaceActive(true);
            RegisterBattleShipUpgradeEvent();
            UIMgr.Instance.Blur(gameObject);
            labelNoHpShip.gameObject.SetActive(false);
            // Reopening always starts with no hp filter, though the remaining-ship list is not
            // rebuilt here, so a filter applied before closing still narrows it until a filter
            // button or OnInit rebuilds it.
            mEnumBattleShipHp = EnumBattleShipHp.None;
            Refresh();
            if (scrollViewResetPostion)
            {
                scrollViewMyBattleShipList.ResetPosition();
                mSelectBattleShip = null;
                SetAllHpButtonUnSelectStatus();
            }
            // Refresh join battle ship
            else if (mSelectBattleShip != null)
            {
                SetBattleShipSelectStatus(mSelectBattleShip);
            }
            base.OnOpenNode();
        }

        public override void OnCloseNode()
        {
            UnRegisterBattleShipUpgradeEvent();
            UIPopMessage.Close();
            UIMgr.Instance.DismissBlur();
            UIShipSkill.CloseUI();
            base.OnCloseNode();
        }

        /// <summary>
        /// Back is ignored until the node is fully open and while a tutorial runs or any tutorial
        /// is still unfinished; otherwise it behaves like the close button, including the
        /// unsaved-change prompt.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (cycle != UICycle.Openned)
            {
                return;
            }

            if (!TuitionMgr.Instance.IsInTuition && TuitionMgr.Instance.IsAllTuitionDone())
            {
                OnCloseButtoonClick();
            }
        }

        private void RegisterBattleShipUpgradeEvent()
        {
            // Removing before adding keeps one subscription even when the node is opened several
            // times without closing.
            LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinished;
            LocalPlayer.OnBattleShipUpgrade += BattleShipUpgradeFinished;
        }

        private void UnRegisterBattleShipUpgradeEvent ()
        {
            LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinished;
        }

        /// <summary>
        /// The upgraded ship comes in as a new model object; the old entry with the same Id is
        /// swapped for it in whichever list holds it, and the popup is reopened on it. Each branch
        /// returns right after editing the list, so the foreach never advances over a changed
        /// collection.
        /// </summary>
        private void BattleShipUpgradeFinished(ShipModel battleShip, bool battleFormationChanged)
        {
            foreach (Game.ShipModels.BattleShipModel item in this.mBattleShipsInFormation)
            {
                if (item.Id == battleShip.Id)
                {
                    mBattleShipsInFormation.Remove(item);
                    // Appending is enough because Refresh sorts the list again before binding.
                    mBattleShipsInFormation.Add(battleShip as Game.ShipModels.BattleShipModel);
                    Refresh();
                    SetBattleShipSelectStatus(battleShip as Game.ShipModels.BattleShipModel);
                    return;
                }
            }
            foreach (Game.ShipModels.BattleShipModel item in this.mBattleShipsNotInFormation)
            {
                if (item.Id  == battleShip.Id)
                {
                    mBattleShipsNotInFormation.Remove(item);
                    mBattleShipsNotInFormation.Add(battleShip as Game.ShipModels.BattleShipModel);
                    Refresh();
                    SetBattleShipSelectStatus(battleShip as Game.ShipModels.BattleShipModel);
                    return;
                }
            }
        }

        /// <summary>
        /// Both item references are cleared because Refresh rebinds every grid item, so an older
        /// reference might no longer point at the item showing the ship.
        /// </summary>
        public void Refresh()
        {
            mUIEditFleetBattleShipItemCtrl = null;
            mUIBattleShipItemCtrl = null;

            // The popup is moved back under this node and hidden before the grids are rebuilt, so
            // destroying the list item it was parented to does not take the popup with it.
            tfPopMessage.parent = transform;
            tfPopMessage.gameObject.SetActive(false);

            mBattleShipsNotInFormation.Sort(FleetModel.BattleShipSortByQualityNotInfomation);
            mBattleShipsInFormation.Sort(FleetModel.BattleShipSortByQuality);

            int inFormationLength = mBattleShipsInFormation.Count;
            // The formation grid has a fixed number of slots; the first inFormationLength get
            // ships and the rest are cleared with null data.
            for (int i = 0; i < gridMyBattleShipFormation.transform.childCount; ++i)
            {
                if (i < inFormationLength)
                {
                    UIBattleShipItemCtrl battleShipCtrl = gridMyBattleShipFormation.GetChild(i).GetComponent<UIBattleShipItemCtrl>();
                    if (battleShipCtrl != null)
                    {
                        battleShipCtrl.SetData(mBattleShipsInFormation[i], this);
                    }
                }
                else
                {
                    UIBattleShipItemCtrl battleShipCtrl = gridMyBattleShipFormation.GetChild(i).GetComponent<UIBattleShipItemCtrl>();
                    if (battleShipCtrl != null)
                    {
                        battleShipCtrl.SetData(null, null);
                    }
                }
            }

            // Init value
            int hp = 0;
            int lucky = 0;
            int seaArea = 0;
            int increaseSeaArea = 0;
            bool isShowLightColor = false;
            mBattleShipActiveSkillList.Clear();
            // Each ship adds its base hp, luck and sea area; skills Pskill1 and Pskill2 go to the
            // skill grid when their id is above zero, and Nskill1 or Nskill2 add sea area only
            // when the skill is a sea-area skill, whose bonus is worked out against the whole
            // formation.
            for (int j = 0; j < inFormationLength; ++j)
            {
                Game.ShipModels.BattleShipModel battleShip = mBattleShipsInFormation[j];
                hp += battleShip.Protype.Hp;
                lucky += battleShip.Protype.Lucky;
                seaArea += battleShip.Protype.Seaarea;
                if (battleShip.Protype.Pskill1 > 0)
                {
                    StShipSkill shipSkill = StShipSkill.CreateStShipSkill(battleShip.Protype.Pskill1, battleShip.Id);
                    mBattleShipActiveSkillList.Add(shipSkill);
                }
                if (battleShip.Protype.Pskill2 > 0)
                {
                    StShipSkill shipSkill = StShipSkill.CreateStShipSkill(battleShip.Protype.Pskill2, battleShip.Id);
                    mBattleShipActiveSkillList.Add(shipSkill);
                }
                if (battleShip.Protype.Nskill1 > 0)
                {
                    if (Skill.Skill.IsIncreaseSeaArea(battleShip.Protype.Nskill1))
                    {
                        isShowLightColor = true;
                        increaseSeaArea += Skill.Skill.GetIncreaseSeaArea(battleShip.Protype.Nskill1, mBattleShipsInFormation);
                    }
                }
                if (battleShip.Protype.Nskill2 > 0)
                {
                    if (Skill.Skill.IsIncreaseSeaArea(battleShip.Protype.Nskill2))
                    {
                        isShowLightColor = true;
                        increaseSeaArea += Skill.Skill.GetIncreaseSeaArea(battleShip.Protype.Nskill2, mBattleShipsInFormation);
                    }
                }
            }
            // Below the mothership's FleetHp cap the text uses NGUI inline color tags to tint the
            // current value; at or above the cap it is plain text on a white label.
            if (hp < LocalPlayer.FleetModel.MotherShipModel.Protype.FleetHp)
            {
                int total = LocalPlayer.FleetModel.MotherShipModel.Protype.FleetHp;
                labelHp.text = string.Format ("[43BCFEFF]{0}[-]/[FFFFFFFF]{1}[-]", hp, total);
            }
            else
            {
                labelHp.color = Color.white;
                labelHp.text = string.Format("{0}/{1}", hp, LocalPlayer.FleetModel.MotherShipModel.Protype.FleetHp);
            }
            currentTotalHp = hp;

            // Sea area
            if (isShowLightColor)
            {
                labelSeaArea.color = Common.ColorUtils.green;
            }
            else
            {
                labelSeaArea.color = Color.white;
            }
            labelSeaArea.text = CalculateBattleShipSeaArea(seaArea, increaseSeaArea).ToString();

            // Lucky
            labelLucky.text = lucky.ToString();

            int activeSkillLength = mBattleShipActiveSkillList.Count;
            int notInFormationLength = mBattleShipsNotInFormation.Count;

            // Destroy or get battleShip skill item
            if (gridSkillList.transform.childCount > activeSkillLength)
            {
                while (gridSkillList.transform.childCount > activeSkillLength)
                {
                    NGUITools.Destroy(gridSkillList.GetChild(0));
                }
            }
            else
            {
                while (gridSkillList.transform.childCount < activeSkillLength)
                {
                    NGUITools.AddChild(gridSkillList.gameObject,gameObjectBattleShipSkillItem);
                }
            }
            // Destroy or get not in fleet batttleShip item
            if (gridMyBattleShipList.transform.childCount > notInFormationLength)
            {
                while (gridMyBattleShipList.transform.childCount > notInFormationLength)
                {
                    NGUITools.Destroy(gridMyBattleShipList.GetChild(0));
                }
            }
            else
            {
                while (gridMyBattleShipList.transform.childCount < notInFormationLength)
                {
                    NGUITools.AddChild(gridMyBattleShipList.gameObject,gameObjectFleetBattleShipItem);
                }
            }

            // Load battleShip skill item
            for (int k = 0; k < activeSkillLength; ++k)
            {
                UIFleetsBattleShipSkillItemCtrl skillCtrl = gridSkillList.GetChild(k).gameObject.GetComponent<UIFleetsBattleShipSkillItemCtrl>();
                if (skillCtrl != null)
                {
                    skillCtrl.SetData(mBattleShipActiveSkillList[k]);
                }
            }

            // Load battleShip not in fleet
            for (int l = 0; l < notInFormationLength; ++l)
            {
                UIEditFleetBattleShipItemCtrl battleShipItem = gridMyBattleShipList.GetChild(l).GetComponent<UIEditFleetBattleShipItemCtrl>();
                if (battleShipItem != null)
                {
                    battleShipItem.SetData(mBattleShipsNotInFormation[l], this, false);
                }
            }

            // Reposition lays out the grids after children were added or removed.
            gridSkillList.Reposition();
            gridMyBattleShipList.Reposition();
            // Lets a tutorial step continue once the grids reflect the latest change; cleared so
            // it runs only once.
            if (TuitionAddBattleShipCallBack != null)
            {
                TuitionAddBattleShipCallBack();
                TuitionAddBattleShipCallBack = null;
            }
        }

        /// <summary>
        /// Sea area is the configured default plus the ships' base area, plus a lab bonus of that
        /// base area as a percentage, rounded down, plus the skill bonus. Example: default 100,
        /// base 40, lab SeaArea 25 gives 0.25, floor(40 × 0.25) = 10, skill bonus 5, total 100 + 40
        /// + 10 + 5 = 155.
        /// </summary>
        private int CalculateBattleShipSeaArea(int battleShipBaseArea, int battleShipAndSkillArea)
        {
            int seaArea;
            float playerSeaArea = (float)LocalPlayer.FleetModel.LabShipModel.Protype.SeaArea / 100f;

            seaArea = SailCraftGlobalConfig.Instance.defaultSeaArea +
                battleShipBaseArea +
                Mathf.FloorToInt(battleShipBaseArea * playerSeaArea) +
                battleShipAndSkillArea;
            return seaArea;
        }

        /// <summary>
        /// Moves every formation ship to the lower list without checking the hp filter, unlike
        /// DeleteBattleShipFromFormation, so filtered-out ships can show up until the filter is
        /// reapplied.
        /// </summary>
        public void OnDeleteButtonClick()
        {
            if (mBattleShipsInFormation.Count > 0)
            {
                mBattleShipsNotInFormation.AddRange(mBattleShipsInFormation);
                mBattleShipsInFormation.Clear();
                Refresh();
            }
        }

        public void OnSaveButtonClick()
        {
            // An empty formation cannot be saved; the player gets an alert instead.
            if (mBattleShipsInFormation.Count > 0)
            {
                // The formation counts as unchanged when every current ship is in the snapshot and
                // the counts match; with no duplicates this means the same ships in any order, so
                // the editor just closes without sending anything.
                if (mBattleShipsInFormation.All(mOriginBattleShipsInChangedFormation.Contains) &&
                    mBattleShipsInFormation.Count == mOriginBattleShipsInChangedFormation.Count)
                {
                    Close();
                }
                else
                {
                    // The new member list is handed to UIFleet along with a completion callback
                    // that clears the new-ship markers and closes the editor.
                    UIFleet.Instance.ChangeBattleShipsInFormation(mBattleShipsInFormation, OnChangeBattleShipsInFormationCompleted);
                }
            }
            else
            {
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert,
                                           MyLocalization.GetString("text_fleet_oneshipatleast"),
                                           UIMessageBox.Btn_Sure, null, null, null);
            }
        }

        /// <summary>
        /// Ships placed in a saved formation lose their new-ship marker before the editor closes.
        /// </summary>
        private void OnChangeBattleShipsInFormationCompleted()
        {
            foreach (BattleShipModel battleShip in mBattleShipsInFormation)
            {
                if (UICommon.ShareData.Instance.LocalPlayer.IsNewBattleShip(battleShip.Id))
                {
                    UICommon.ShareData.Instance.LocalPlayer.DeleteNewBattleShipFromList(battleShip.Id);
                }
            }

            Close();
        }

        /// <summary>
        /// Closes at once when nothing changed (same test as save); otherwise asks the player to
        /// leave without saving or to save, and the save choice goes through the same checks as the
        /// save button.
        /// </summary>
        public void OnCloseButtoonClick()
        {
            if (mBattleShipsInFormation.All(mOriginBattleShipsInChangedFormation.Contains) &&
                mBattleShipsInFormation.Count == mOriginBattleShipsInChangedFormation.Count)
            {
                Close();
            }
            else
            {
                UIMessageBox.Instance.ShowWithTwoButtons(UIMessageBox.Title_Alert,
                                                         MyLocalization.GetString("text_sure_leave"),
                                                         UIMessageBox.Btn_Leave, UIMessageBox.Btn_Save,
                                                         Close, OnSaveButtonClick);
            }
        }


        /// <summary>
        ///  Delete battleShip from fleet and add to left battleShip list.
        /// </summary>
        /// <param name="battleShip">Battle ship.</param>
        public void DeleteBattleShipFromFormation(Game.ShipModels.BattleShipModel battleShip)
        {
            // Under an hp filter, a removed ship goes back to the lower list only if its hp
            // matches the filter (hp 5 or more for the five-plus filter). Otherwise it is left out
            // until GetAllNotInFormationShip rebuilds the list.
            mBattleShipsInFormation.Remove(battleShip);

            // Make sure this battleShip is in hp status
            if (mEnumBattleShipHp == 0 || battleShip.Protype.Hp == (int)mEnumBattleShipHp ||
                (mEnumBattleShipHp == EnumBattleShipHp.BattleShipHpFivePlus && battleShip.Protype.Hp >= 5))
            {
                mBattleShipsNotInFormation.Add(battleShip);
            }
            Refresh();
        }

        /// <summary>
        /// Adds the battle ship in formation.
        /// </summary>
        /// <returns>The battle ship in formation.</returns>
        /// <param name="battleShip">Battle ship.</param>
        public bool AddBattleShipInFormation(Game.ShipModels.BattleShipModel battleShip)
        {
            // Ten ships is the formation limit; it matches the ten slots the popup placement in
            // PopMessage allows for.
            if (mBattleShipsInFormation.Count >= 10)
            {
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, MyLocalization.GetString("text_battleShip_donot_ten"), UIMessageBox.Btn_Sure, null, null, null);
                return false;
            }

            // The cached total plus this ship's hp may equal but not exceed FleetHp. Example:
            // total 18, cap 20, a ship with hp 3 gives 21 and is refused; a ship with hp 2 gives
            // 20 and is added.
            int AddBattleShipHp = 0;
            int originTotalHp = currentTotalHp;
            int maxTotalHp = ShareData.Instance.LocalPlayer.FleetModel.MotherShipModel.Protype.FleetHp;
            AddBattleShipHp += battleShip.Protype.Hp;
            originTotalHp += AddBattleShipHp;
            if (originTotalHp > maxTotalHp)
            {
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, MyLocalization.GetString("text_outofcost"), UIMessageBox.Btn_Sure, null, null, null);
                return false;
            }
            else
            {
                mBattleShipsInFormation.Add(battleShip);
                mBattleShipsNotInFormation.Remove(battleShip);
                Refresh();
                return true;
            }
        }

        /// <summary>
        /// Popup for a ship in the lower list: its button adds the ship. Any earlier highlight is
        /// stopped, all skills return to normal color, and the popup is moved under the item and
        /// raised 180 units.
        /// </summary>
        public void PopMessage(Game.ShipModels.BattleShipModel battleShip,Transform tf,UIEditFleetBattleShipItemCtrl itemCtrl)
        {
            if (mUIBattleShipItemCtrl != null)
            {
                mUIBattleShipItemCtrl.StopTweenAlpha();
            }
            if (mUIEditFleetBattleShipItemCtrl != null)
            {
                mUIEditFleetBattleShipItemCtrl.StopTweenAlpha();
            }
            SetAllBattleShipSkillLight();
            mUIEditFleetBattleShipItemCtrl = itemCtrl;
            mSelectBattleShip = battleShip;
            // Reparenting the popup panel means NGUI must be told the parent changed and the panel
            // is dirty, or it may draw with stale layout.
            tfPopMessage.parent = tf;
            tfPopMessage.transform.localPosition = Vector3.zero;
            tfPopMessage.transform.localScale    = new Vector3(1, 1, 1);
            labelOperate.text                    = MyLocalization.GetString("text_into_battle");
            btnOperate.normalSprite = "btn_green";
            tfPopMessage.transform.localPosition += new Vector3(0, 180f, 0);
            addBattleShip = true;
            tfPopMessage.gameObject.SetActive(true);
            UIPanel panel = tfPopMessage.GetComponent<UIPanel>();
            panel.ParentHasChanged();
            panel.SetDirty();

            // Fleet BattleShip check
            if (TuitionAddBattleShipCallBack != null)
            {
                TuitionAddBattleShipCallBack();
                TuitionAddBattleShipCallBack = null;
            }
        }

        /// <summary>
        /// Popup for a ship already in a formation slot: its button removes the ship, and only that
        /// ship's Pskill1 skill stays in normal color. It is raised 130 units, then pushed 100
        /// units inward when the ship is in the first or tenth slot.
        /// </summary>
        public void PopMessage(Game.ShipModels.BattleShipModel battleShip, Transform tf, UIBattleShipItemCtrl itemCtrl)
        {
            if (mUIEditFleetBattleShipItemCtrl != null)
            {
                mUIEditFleetBattleShipItemCtrl.StopTweenAlpha();
            }
            if (mUIBattleShipItemCtrl != null)
            {
                mUIBattleShipItemCtrl.StopTweenAlpha();
            }
            SetOtherBattleShipSkillGrey(battleShip);
            mUIBattleShipItemCtrl = itemCtrl;
            mSelectBattleShip    = battleShip;
            tfPopMessage.parent  = tf;
            tfPopMessage.transform.localPosition = Vector3.zero;
            tfPopMessage.transform.localScale    = new Vector3(1, 1, 1);
            addBattleShip                        = false;
            tfPopMessage.transform.localPosition += new Vector3(0, 130f, 0);
            labelOperate.text = MyLocalization.GetString("text_remove_from_Formation");
            btnOperate.normalSprite = "btn_red";
            if (mBattleShipsInFormation.IndexOf(battleShip) == 0)
            {
                tfPopMessage.transform.localPosition += new Vector3(100, 0f, 0);
            }
            else if (mBattleShipsInFormation.IndexOf(battleShip) == 9)
            {
                tfPopMessage.transform.localPosition += new Vector3(-100, 0f, 0);
            }

            tfPopMessage.gameObject.SetActive(true);
            UIPanel panel = tfPopMessage.GetComponent<UIPanel>();
            panel.ParentHasChanged();
            panel.SetDirty();
        }

        /// <summary>
        /// Acts on mSelectBattleShip according to the overload that opened the popup; a refused add
        /// keeps the selection, and the no-ship label then shows when the lower list is empty.
        /// </summary>
        public void OnAddOrRemoveBattleShipButtonClick()
        {
            if (addBattleShip)
            {
                if (AddBattleShipInFormation(mSelectBattleShip))
                {
                    mSelectBattleShip = null;
                }
            }
            else
            {
                DeleteBattleShipFromFormation(mSelectBattleShip);
                mSelectBattleShip = null;
            }

            if (mBattleShipsNotInFormation.Count > 0)
            {
                labelNoHpShip.gameObject.SetActive(false);
            }
            else
            {
                labelNoHpShip.gameObject.SetActive(true);
            }

        }

        /// <summary>
        /// Passes the selected ship to the info dialog; after an add or remove the selection has
        /// been cleared and null is passed.
        /// </summary>
        public void OnBattleShipInfoClick()
        {
            UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, mSelectBattleShip);
        }

        public void SetAllBattleShipSkillLight()
        {
            for (int i = 0; i < gridSkillList.transform.childCount; ++i)
            {
                Transform battleShipSkillTransform = gridSkillList.transform.GetChild(i);
                battleShipSkillTransform.gameObject.SetSelfAndChildrenNormal();
            }
        }

        /// <summary>
        /// A skill item stays in normal color only when its skill id is the ship's Pskill1 and the
        /// item belongs to that ship; every other item in the grid is grayed.
        /// </summary>
        private void SetOtherBattleShipSkillGrey(BattleShipModel battleShip)
        {
            for (int i = 0; i < gridSkillList.transform.childCount; ++i)
            {
                Transform skillTransform = gridSkillList.transform.GetChild(i);
                UIFleetsBattleShipSkillItemCtrl skillItem = skillTransform.GetComponent<UIFleetsBattleShipSkillItemCtrl>();
                if (skillItem.mShipSkill.skillId == battleShip.Protype.Pskill1 && skillItem.mShipSkill.holdByShipId == battleShip.Id)
                {
                    skillTransform.gameObject.SetSelfAndChildrenNormal();
                }
                else
                {
                    skillTransform.gameObject.SetSelfAndChildrenGray();
                }
            }
        }

        /// <summary>
        /// Finds the item showing the ship by walking each list alongside its grid, which relies on
        /// the child order Refresh set up, then opens the popup and starts the highlight tween from
        /// zero. Nothing happens when no item shows the ship, for example when the hp filter hides
        /// it.
        /// </summary>
        private void SetBattleShipSelectStatus(Game.ShipModels.BattleShipModel battleShip)
        {
            for (int i = 0; i < mBattleShipsInFormation.Count; ++i)
            {
                UIBattleShipItemCtrl battleShipItem = gridMyBattleShipFormation.GetChild(i).GetComponent<UIBattleShipItemCtrl>();
                if (battleShipItem != null && battleShip.Id == battleShipItem.mBattleShip.Id)
                {

                    PopMessage(battleShip, battleShipItem.gameObject.transform, battleShipItem);
                    battleShipItem.spriteLightFrame.gameObject.SetActive(true);
                    battleShipItem.tweenAlpha.tweenFactor = 0.0f;
                    battleShipItem.tweenAlpha.enabled = true;
                    battleShipItem.tweenAlpha.PlayForward();
                    battleShipItem.spriteSelect.gameObject.SetActive(true);
                    return;
                }
            }
            for (int i = 0; i < mBattleShipsNotInFormation.Count; ++i)
            {
                UIEditFleetBattleShipItemCtrl battleShipItem = gridMyBattleShipList.GetChild(i).GetComponent<UIEditFleetBattleShipItemCtrl>();
                if (battleShipItem != null && battleShip.Id == battleShipItem.mBattleShip.Id)
                {

                    PopMessage(battleShip, battleShipItem.gameObject.transform, battleShipItem);
                    battleShipItem.spriteSelect.gameObject.SetActive(true);
                    battleShipItem.spriteLightFrame.gameObject.SetActive(true);
                    battleShipItem.tweenAlpha.tweenFactor = 0.0f;
                    battleShipItem.tweenAlpha.enabled = true;
                    battleShipItem.tweenAlpha.PlayForward();
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the selection state: restores skill colors, stops both highlights, hides the
        /// popup and forgets the selected ship and items.
        /// </summary>
        public void OnBackgroundClick()
        {
            SetAllBattleShipSkillLight();
            if (mUIEditFleetBattleShipItemCtrl != null)
            {
                mUIEditFleetBattleShipItemCtrl.StopTweenAlpha();
            }
            if (mUIBattleShipItemCtrl != null)
            {
                mUIBattleShipItemCtrl.StopTweenAlpha();
            }

            if (tfPopMessage != null && tfPopMessage.gameObject.activeSelf)
            {
                tfPopMessage.gameObject.SetActive(false);
            }
            mUIBattleShipItemCtrl = null;
            mUIEditFleetBattleShipItemCtrl = null;
            mSelectBattleShip = null;
        }

        // Hp Item

        private void SetAllHpButtonUnSelectStatus()
        {
            foreach (var item in battleShipHpButtonItemList)
            {
                item.normalSprite = buttonUnSelectStatus;
            }
        }

        /// <summary>
        /// Rebuilds the lower list from the whole fleet minus the ships in the working formation,
        /// which also undoes any hp filter.
        /// </summary>
        private void GetAllNotInFormationShip()
        {
            mBattleShipsNotInFormation.Clear();
            foreach (var battleShip in LocalPlayer.FleetModel.BattleShipModelList)
            {
                mBattleShipsNotInFormation.Add(battleShip);
            }

            // Remove in formation ship
            for (int i = 0; i < mBattleShipsInFormation.Count; ++i)
            {
                Game.ShipModels.BattleShipModel inFormationShip = mBattleShipsInFormation[i];
                if (mBattleShipsNotInFormation.Contains(inFormationShip))
                {
                    mBattleShipsNotInFormation.Remove(inFormationShip);
                }
            }
        }

        /// <summary>
        /// Filters the lower list in place. For hp below 5 only ships with exactly that hp stay;
        /// for 5 the ships with hp 5 or more stay. Example with hp 3 and ships of hp 2, 3 and 5:
        /// the hp 2 and 5 ships are removed and the hp 3 ship stays.
        /// </summary>
        private void GetNotInFormationShipHpList(int hp)
        {
            mBattleShipHpList.Clear();
            foreach (BattleShipModel battleShip in mBattleShipsNotInFormation)
            {
                if (hp < 5)
                {
                    if (battleShip.Protype.Hp != hp)
                    {
                        mBattleShipHpList.Add(battleShip);
                    }
                }
                else if (battleShip.Protype.Hp < hp)
                {
                    mBattleShipHpList.Add(battleShip);
                }
            }

            foreach (BattleShipModel battleShip in mBattleShipHpList)
            {
                if (mBattleShipsNotInFormation.Contains(battleShip))
                {
                    mBattleShipsNotInFormation.Remove(battleShip);
                }
            }
        }

        /// <summary>
        /// The list is rebuilt first so each filter applies to the full set and filters never
        /// stack. Clicking the selected button turns filtering off; clicking another button makes
        /// it the only selected one and applies its hp filter.
        /// </summary>
        public void OnButtonItemClick(UIButton buttonItem,EnumBattleShipHp hpEnum)
        {
            GetAllNotInFormationShip();
            if (string.Equals(buttonItem.normalSprite, buttonSelectStatus))
            {
                buttonItem.normalSprite = buttonUnSelectStatus;
                mEnumBattleShipHp = EnumBattleShipHp.None;
            }
            else
            {
                SetAllHpButtonUnSelectStatus();
                buttonItem.normalSprite = buttonSelectStatus;
                mEnumBattleShipHp = hpEnum;
                switch (hpEnum)
                {
                case EnumBattleShipHp.BattleShipHpTwo:
                    GetNotInFormationShipHpList(2);
                    // The no-ship label text is set for the chosen filter here but shown only
                    // below, when the filtered list turns out empty.
                    labelNoHpShip.text = string.Format(MyLocalization.GetString("text_no_hp_battleship"), 2);
                    break;
                case EnumBattleShipHp.BattleShipHpThree:
                    GetNotInFormationShipHpList(3);
                    labelNoHpShip.text = string.Format(MyLocalization.GetString("text_no_hp_battleship"), 3);
                    break;
                case EnumBattleShipHp.BattleShipHpFour:
                    GetNotInFormationShipHpList(4);
                    labelNoHpShip.text = string.Format(MyLocalization.GetString("text_no_hp_battleship"), 4);
                    break;
                case EnumBattleShipHp.BattleShipHpFivePlus:
                    GetNotInFormationShipHpList(5);
                    labelNoHpShip.text = string.Format(MyLocalization.GetString("text_no_hp_five_plus_battleship"), 5);
                    break;
                default:
                    break;
                }
            }
            Refresh();
            if (mBattleShipsNotInFormation.Count > 0)
            {
                labelNoHpShip.gameObject.SetActive(false);
            }
            else
            {
                labelNoHpShip.gameObject.SetActive(true);
            }
            // The list content changed, so the scroll resets and any selection is dropped, since
            // its item may no longer exist.
            scrollViewMyBattleShipList.ResetPosition();
            mSelectBattleShip = null;
        }
    }
}
