/*
 * Tutorial step that, on entering, points the guide mask at the town PVP button. It rewires the
 * mask's clone of that button so a tap reports the step, marks it done, closes the mask and then
 * opens online battle.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    /// <summary>
    /// 进入第二次战斗
    /// </summary>
    public class TuitionStartPVP : TuitionInterface
    {
        public const string Tkey = "TuitionStartPVP";//Tuition标识
        public override string key
        {
            get
            {
                return Tkey;
            }
        }

        protected override bool CheckDone()
        {
            // Never reports itself complete, so the step only ends through Done() in the click
            // handler.
            return false;
        }

        protected override void Enter()
        {
            base.Enter();
            ShowPVPBattleButtonHint();
        }

        private void ShowPVPBattleButtonHint()
        {
            UIGuideMask.Instance.SetTarget(UITownHud.Instance.spritePVP.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);
            UIButton PVPbutton = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();
            // The mask shows a cloned copy of the button, and its existing click handlers are
            // cleared so only this step's handler runs on tap.
            PVPbutton.onClick.Clear();
            PVPbutton.onClick.Add(new EventDelegate(OnButtonPVPBattleClick));
        }

        private void OnButtonPVPBattleClick()
        {
            int tuitionId = 65;
            SDKBridge.Instance.OnEventTuitionThirdBattleBehavior(tuitionId, "tap_button_battle_second");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionId);
            Done();
            UIGuideMask.Instance.Close();
            UITownHud.Instance.OnButtonOnlineBattleClick();
        }
    }
}
