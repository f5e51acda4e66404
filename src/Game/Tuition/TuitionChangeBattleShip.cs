/*
 * Guides the player through swapping a ship into the fleet formation as a chain of UI hooks. Enter
 * points a finger at the town fleet icon. Each handler then fires when a window opens or a cloned
 * button is clicked; it unhooks itself, reports a step number to both analytics senders, closes
 * the guide mask and targets the next control. The chain runs fleet icon, change-ship button,
 * first ship card, operate button, save, a character dialog, then the fleet close button, whose
 * click calls Done. CheckDone always returns false, so only the server bit or that final click
 * ends this tutorial.
 */
using DG.Tweening;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.UICommon;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionChangeBattleShip : TuitionInterface
    {
        #region Private variables

        /// <summary>
        /// TuitionMgr.Init registers this key at bit index 3 and as an instance.
        /// </summary>
        public const string Tkey = "TuitionChangeBattleShip";

        /// <summary>
        /// Enter resets this to 0, and each step overwrites it just before reporting, so it only
        /// ever holds the latest step number.
        /// </summary>
        private int mBehaviorStep;

        #endregion

        #region Private methods

        private void ShowFingerOnFleetIcon()
        {
            UIGuideMask.Instance.SetTarget(UITownHud.Instance.spriteFleet.gameObject, UIGuideMask.FingerRelativePivot.BottomRight, Vector3.zero);

            var UIFleet = UIMgr.Instance.GetUI("UIFleet") as UIFleet;

            // Opening the fleet window moves the tutorial on. The handler removes itself, so
            // reopening the window later does not run it again.
            UIFleet.onOpenNode += OpenUIChangeBattleShip;
        }


        /// <summary>
        /// Runs when UIFleet opens. The finger is offset 120 units right of the change-ship button.
        /// </summary>
        private void OpenUIChangeBattleShip()
        {
            mBehaviorStep = 58;
            SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_button_fleet");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            var UIFleet = UIMgr.Instance.GetUI("UIFleet") as UIFleet;

            UIFleet.onOpenNode -= OpenUIChangeBattleShip;

            UIGuideMask.Instance.Close();

            var leagueBattleShipObj = UIFleet.Instance.spriteChangeBattleShipButton.transform;

            UIGuideMask.Instance.SetTarget(leagueBattleShipObj.gameObject, UIGuideMask.FingerRelativePivot.BottomRight, Vector3.right * 120);

            Transform tf = UIGuideMask.Instance.ClonedObject.transform;

            UIWidget widget = tf.GetComponent<UIWidget>();

            // The pop message is placed relative to the cloned widget, so it waits for onAnchored.
            // The handler then nulls onAnchored so the message shows only once.
            widget.onAnchored += () =>
            {
                UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                             MyLocalization.GetString("text_tuition_open_uichangebattleship", true),
                                             tf,
                                             Vector3.up * 40 + Vector3.right * 120,
                                             RelativePivot.Top);
                widget.onAnchored = null;
            };


            var UIChangeBattleShip = UIMgr.Instance.GetUI("UIChangeBattleShip") as UIChangeBattleShipCtrl;

            // Hooking the change-ship window's open ties the next step to a tap on the highlighted
            // button.
            UIChangeBattleShip.onOpenNode += ClickBattleShip;
        }

        private void ClickBattleShip()
        {
            mBehaviorStep = 59;
            SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_button_change_ships");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);


            UIGuideMask.Instance.Close();

            UIPopMessage.Close();

            var UIChangeBattleShip = UIMgr.Instance.GetUI("UIChangeBattleShip") as UIChangeBattleShipCtrl;

            UIChangeBattleShip.onOpenNode -= ClickBattleShip;

            // Child 0 of the ship list is paired with entry 0 of GetMyNoInFormationBattleShip in
            // the click handler below.
            UIGuideMask.Instance.SetTarget(UIChangeBattleShip.gridMyBattleShipList.GetChild(0).gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            UIButton btn = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

            // Clearing first replaces any handlers the clone carries, so tapping the card runs
            // only this lambda.
            btn.onClick.Clear();

            btn.onClick.Add(new EventDelegate(() =>
            {
                mBehaviorStep = 60;
                SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_ships_card");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

                UIGuideMask.Instance.Close();

                UIChangeBattleShip.PopMessage(
                    UIChangeBattleShip.GetMyNoInFormationBattleShip[0],
                    UIChangeBattleShip.gridMyBattleShipList.GetChild(0).transform,
                    UIChangeBattleShip.gridMyBattleShipList.GetChild(0).GetComponent<UIEditFleetBattleShipItemCtrl>());

                PopGoInFormation();
            }));

        }

        private void PopGoInFormation()
        {
            var UIChangeBattleShip = UIMgr.Instance.GetUI("UIChangeBattleShip") as UIChangeBattleShipCtrl;

            var goBtnPos = UIChangeBattleShip.btnOperate.transform;

            UIGuideMask.Instance.SetTarget(goBtnPos.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            UIButton btn = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

            // Add without Clear keeps any handlers the clone already has and appends this step
            // after them.
            btn.onClick.Add(new EventDelegate(() =>
            {
                mBehaviorStep = 61;
                SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_button_use");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

                UIGuideMask.Instance.Close();

                GoInFormation();
            }));
        }

        /// <summary>
        /// Only highlights the save button. The chain continues when UIFleet opens again, and
        /// ShowGirl reports that as tap_button_save.
        /// </summary>
        private void GoInFormation()
        {
            var UIChangeBattleShip = UIMgr.Instance.GetUI("UIChangeBattleShip") as UIChangeBattleShipCtrl;

            var saveBtn = UIChangeBattleShip.btnSave.transform;

            UIGuideMask.Instance.SetTarget(saveBtn.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            UIButton btnSave = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

            var UIUIFleet = UIMgr.Instance.GetUI("UIFleet") as UIFleet;

            UIUIFleet.onOpenNode += ShowGirl;
        }

        private void ShowGirl()
        {
            mBehaviorStep = 62;

            SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_button_save");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UIGuideMask.Instance.Close();

            var UIUIFleet = UIMgr.Instance.GetUI("UIFleet") as UIFleet;

            UIUIFleet.onOpenNode -= ShowGirl;

            string str = MyLocalization.GetString("text_tuiton_add_new_battleship", true);
            // The dialog's close callback, GoToCloseUIFleet, continues the chain.
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight, "happy", str, GoToCloseUIFleet, false);
        }

        private void GoToCloseUIFleet()
        {
            mBehaviorStep = 63;
            SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "close_tips_add_new_ships");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UICharacterAndDialogCtrl.Instance.Close();

            var close = UIFleet.Instance.spriteCloseBtn.transform;

            UIGuideMask.Instance.SetTarget(close.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            UIButton btnClose = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

            // Inserting at index 0 runs this handler before the clone's other click handlers, so
            // step 64 is reported and Done runs first.
            btnClose.onClick.Insert(0, new EventDelegate(() =>
            {
                mBehaviorStep = 64;
                SDKBridge.Instance.OnEventTuitionBattleShipTakeupBehavior(mBehaviorStep, "tap_button_close_fleet");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

                UIGuideMask.Instance.Close();

                Done();
            }));
        }

        #endregion

        #region Public methods

        protected override bool CheckDone()
        {
            return false;
        }

        protected override void Enter()
        {
            // base.Enter stamps the start time that Done turns into the reported cost. The step is
            // reset before the first hint hooks UIFleet.
            base.Enter();
            mBehaviorStep = 0;
            ShowFingerOnFleetIcon();
        }
        #endregion

        #region Construct

        public TuitionChangeBattleShip() : base()
        {

        }

        #endregion

        public override string key
        {
            get
            {
                return Tkey;
            }
        }
    }
}
