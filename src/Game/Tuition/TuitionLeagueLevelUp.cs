/*
 * Highlights the league window's close button once the window's enter animation finishes. The
 * cloned button's click is replaced with one that reports a behavior event, closes the guide mask
 * and closes the window. Enter only subscribes to the animation event; the handler unsubscribes
 * itself and places the hint. Done is called right after the hint is placed, without waiting for
 * the click.
 */
using UnityEngine;
using MELVITIA.Neton;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionLeagueLevelUp : TuitionInterface
    {
        /// <summary>
        /// TuitionMgr maps this key to bit index 1 but holds no instance under it.
        /// </summary>
        public const string TKey = "TuitionLeagueLevelUp";

        public TuitionLeagueLevelUp() : base()
        {

        }

        public override string key
        {
            get
            {
                return TKey;
            }
        }

        protected override bool CheckDone()
        {
            return false;
        }

        protected override void Enter()
        {
            base.Enter();

            var uiLeague = UIMgr.Instance.GetUI("UILeague") as Game.UI.UILeagueCtrl;

            uiLeague.onEnterAnimationCompleted += OnUILeagueOpen;
        }

        private void OnUILeagueOpen()
        {
            var uiLeague = UIMgr.Instance.GetUI("UILeague") as Game.UI.UILeagueCtrl;

            uiLeague.onEnterAnimationCompleted -= OnUILeagueOpen;

            ShowCloseButtonHint();
        }

        private void ShowCloseButtonHint()
        {
            var uiLeague = UIMgr.Instance.GetUI("UILeague") as Game.UI.UILeagueCtrl;

            // If UILeague is absent, no hint is shown, yet Done still runs below.
            if (uiLeague != null)
            {
                Game.UI.UIGuideMask.Instance.SetTarget(uiLeague.buttonClose.gameObject, Game.UI.UIGuideMask.FingerRelativePivot.BottomRight);

                UIButton closeBtn = Game.UI.UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();

                // Clearing before Add makes the close click run only OnButtonCloseClick.
                closeBtn.onClick.Clear();
                closeBtn.onClick.Add(new EventDelegate(OnButtonCloseClick));
            }

            Done();
        }

        private void OnButtonCloseClick()
        {
            SDKBridge.Instance.OnEventTuitionLeagueUpgradeBehavior(1, "click_close_btn");

            Game.UI.UIGuideMask.Instance.Close();

            var uiLeague = UIMgr.Instance.GetUI("UILeague") as Game.UI.UILeagueCtrl;

            if (uiLeague != null)
            {
                uiLeague.Close();
            }
        }
    }
}
