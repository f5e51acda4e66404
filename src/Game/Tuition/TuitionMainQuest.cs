/*
 * Points the player at the town HUD main-quest button with a guide pop message. On tap, it
 * completes the tutorial and then forwards to the HUD's own main-quest handler. Done is overridden
 * to report step 66 before the base logic. Every completion path, including IsDone and
 * TuitionMgr.DoneTuition, therefore sends that event.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionMainQuest : TuitionInterface
    {
        public const string Tkey = "TuitionMainQuest";

        public TuitionMainQuest() : base()
        {

        }

        public override string key
        {
            get
            {
                return Tkey;
            }
        }

        /// <summary>
        /// Counts as done once the current quest's Protype.Number is above 1. For example, Number 2
        /// makes IsDone call Done, while Number 1 or a null quest leaves it false.
        /// </summary>
        protected override bool CheckDone()
        {
            if (ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest != null
                && ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest.Protype.Number > 1)
            {
                return true;
            }
            return false;
        }

        protected override void Enter()
        {
            base.Enter();

            ShowMainQuestButtonHint();
        }

        public override void Done()
        {
            var mBehaviorStep = 66;
            SDKBridge.Instance.OnEventTuitionMainQuestBehavior(mBehaviorStep, "tap_button_main_quest");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            base.Done();
        }

        private void ShowMainQuestButtonHint()
        {
            Game.UI.UIGuideMask.Instance.SetTarget(UITownHud.Instance.spriteMainQuest.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            UIButton btnQuest = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

            // Clearing drops the clone's handlers, so the tap runs only OnButtonMainQuestClick,
            // which then calls the HUD handler itself.
            btnQuest.onClick.Clear();
            btnQuest.onClick.Add(new EventDelegate(OnButtonMainQuestClick));

            Game.UI.UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                    MyLocalization.GetString("text_mainquest_tip", true),
                                                    UITownHud.Instance.spriteMainQuest.transform,
                                                    Vector3.down * 16 + Vector3.right * 42,
                                                    RelativePivot.Right,
                                                    false,
                                                    null);
        }

        /// <summary>
        /// Done comes first, so the slot is freed and the callback has fired before the pop message
        /// and mask close and the quest UI opens.
        /// </summary>
        private void OnButtonMainQuestClick()
        {
            Done();

            UIPopMessage.Close();

            Game.UI.UIGuideMask.Instance.Close();
            UITownHud.Instance.OnButtonMainQuestClick();
        }
    }
}
