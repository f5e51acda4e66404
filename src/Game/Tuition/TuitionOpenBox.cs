/*
 * Walks the player through opening a chest from a finished exploration ship as a chain of
 * callbacks: a dialog, a finger on the ship, the chest UI, a finger on the chest, a second dialog
 * and a finger on the close button. Each handler unsubscribes itself and subscribes the next one,
 * so the steps can only run in that order. Steps 53 to 57 are each reported to both SDKBridge and
 * the analytics sender. The ship view, chest UI and chest label are kept in fields because later
 * handlers need them.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.Tuition
{
	public class TuitionOpenBox : TuitionInterface
	{
		/// <summary>
		/// Returned by key, which Done passes to the server sync and HideFinger passes to the done
		/// event.
		/// </summary>
		public const string TKey="TuitionOpenBox"; 
        public override string key
        {
            get
            {
                return TKey;
            }
        } 


		/// <summary>
		/// Last reported step number; Enter resets it to 0 and the handlers raise it from 53 to 57.
		/// </summary>
		private int mBehaviorStep = 0;
        /// <summary>
        /// Kept so OnExplorationShipSelected can unsubscribe from the same ship it subscribed to.
        /// </summary>
        private ExplorationShipView explorationShipView;
        private UIOpenChest mUIOpenChest;
        /// <summary>
        /// Label floating over the chest; OnChestSelected destroys it and sets the field to null.
        /// </summary>
        private FloatInfoTarget mChestFloatInfoTarget;

        protected override bool CheckDone()
        {
            // Returns false only when the first exploration ship exists and its status is Finish;
            // with an empty list or any other status it returns true.
            if (ShareData.Instance.LocalFleetView.ExplorationShipViewList.Count > 0 && ShareData.Instance.LocalFleetView.ExplorationShipViewList[0].ExplorationShipModel.WorkingStatus == ExplorationShipWorkingStatus.Finish) return false;
            return true;
        }

		protected override void Enter ()
		{
			base.Enter ();

			mBehaviorStep = 0;
            // Closing the dialog calls ShowFingerOnExplorationShip, which starts the chain.
            ShowGirl();

        }

        private void ShowGirl()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight, "idle", MyLocalization.GetString("text_tuition_openbox_tips_has_box", true), ShowFingerOnExplorationShip, false);
        }

        private void ShowFingerOnExplorationShip()
        {
            mBehaviorStep = 53;
            SDKBridge.Instance.OnEventTuitionOpenBoxBehavior(mBehaviorStep, "close_tips_chest");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            if(ShareData.Instance.LocalFleetView.ExplorationShipViewList.Count>0)
            {
                // Camera movement stays off while the finger points at the ship and is turned back
                // on once the ship is selected.
                Commander.Instance.EnableMoveCamera=false;

                UICharacterAndDialogCtrl.Instance.Close();
                explorationShipView=ShareData.Instance.LocalFleetView.ExplorationShipViewList[0];
                UIGuideMask.Instance.SetTarget(explorationShipView.ShipGameObject,UIGuideMask.FingerRelativePivot.BottomRight,Vector3.zero,0,true,new GameObject[]{});
                // Binds the ShipComponent on the mask's cloned object to the same ship view as the
                // real ship.
                ShipComponent shipComponent=UIGuideMask.Instance.ClonedObject.GetComponent<ShipComponent>();
                shipComponent.SetShipView(explorationShipView);
                explorationShipView.onShipSelected+=OnExplorationShipSelected;

            }
            else
            {
                // No handler is subscribed here, so the chain stops after this log.
                LoggerSingleton<AppLogger>.Error("There is no exploration ships founded.");
            }
        }

        void OnExplorationShipSelected()
        {
            mBehaviorStep = 54;
            SDKBridge.Instance.OnEventTuitionOpenBoxBehavior(mBehaviorStep, "tap_chest_on_ship");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UIGuideMask.Instance.Close();
            Commander.Instance.EnableMoveCamera=true;
            // Unsubscribing before calling OnShipSelected keeps this handler from running again if
            // that call raises onShipSelected.
            explorationShipView.onShipSelected-=OnExplorationShipSelected;
            explorationShipView.OnShipSelected();

            // Both handlers attach to the UIOpenChest instance that UIMgr returns by name; the
            // cast result is used without a null check.
            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            uiOpenChest.onOpenNode+=OnUIOpenChestOpen;
            uiOpenChest.onEnterAnimationCompleted+=OnUIOpenChestEnterCompleted;
        }

        void OnUIOpenChestOpen()
        {
            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            uiOpenChest.onOpenNode-=OnUIOpenChestOpen;

            // Done runs as soon as the open node fires, while the chest and close steps still run
            // through their own subscriptions.
            Done();
        }

        public override void Done()
        {
            // The manager's state is cleared only if this tuition is current, but the key is
            // synced to the server either way.
            if (TuitionMgr.Instance.CurrentTuition == this)
            {
                TuitionMgr.Instance.IsInTuition = false;
                TuitionMgr.Instance.ResetCurrentTuition();
            }
            TuitionMgr.Instance.SyncTuitionStateToServer(key);
        }

        void OnUIOpenChestEnterCompleted()
        {
            mUIOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            mUIOpenChest.onEnterAnimationCompleted-=OnUIOpenChestEnterCompleted;

            UIGuideMask.Instance.SetTarget(mUIOpenChest.Box.gameObject,UIGuideMask.FingerRelativePivot.BottomRight,Vector3.zero,0,true,new GameObject[]{});
            mUIOpenChest.onChestSelected+=OnChestSelected;
            mChestFloatInfoTarget = FloatInfoTarget.Get(mUIOpenChest.Box.gameObject);
            // The child named "name01" of the chest box is the anchor the floating label follows.
            Transform socket = mUIOpenChest.Box.Find("name01");
            mChestFloatInfoTarget.Target = socket;
            // The label text is the localized name of the opened chest's prototype.
            string description = MyLocalization.GetString(mUIOpenChest.OpenedChestInfo.ChestProtype.NameKey, true);
            mChestFloatInfoTarget.ShowCommonFloatInfo(Vector3.zero, 1f, 1f, description, string.Empty, Color.white, Color.white,String.Empty,String.Empty);
            mChestFloatInfoTarget.FloatInfo.labelTitle.fontSize = 43;
            mChestFloatInfoTarget.FloatInfo.labelTitle.applyGradient = true;
            // Colors are given as 0–255 channel values divided by 255, e.g. 248/255 ≈ 0.973.
            mChestFloatInfoTarget.FloatInfo.labelTitle.gradientTop = new Color(248f / 255f, 243f / 255f, 181f / 255f, 1f);
            mChestFloatInfoTarget.FloatInfo.labelTitle.gradientBottom = new Color(156f / 255f, 111f / 255f, 69f / 255f, 1f);
            mChestFloatInfoTarget.FloatInfo.labelTitle.effectStyle = UILabel.Effect.Outline8;
            mChestFloatInfoTarget.FloatInfo.labelTitle.effectColor = new Color(84f / 255f, 56f / 255f, 7f / 255);
            mChestFloatInfoTarget.FloatInfo.labelTitle.effectDistance = new Vector2(1002f, 1002f);
        }

        void OnChestSelected()
        {
            UIGuideMask.Instance.Close();
            if (mChestFloatInfoTarget != null)
            {
                // Destroys the label component before clearing the field, so a second call skips
                // this block.
                GameObject.Destroy(mChestFloatInfoTarget);
                mChestFloatInfoTarget = null;
            }

            mBehaviorStep = 55;
            SDKBridge.Instance.OnEventTuitionOpenBoxBehavior(mBehaviorStep, "tap_chest_to_open");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            // Plays the sound effect set on the opened chest's prototype.
            SoundManager.Instance.PlaySoundEffect(mUIOpenChest.OpenedChestInfo.ChestProtype.SoundEffect);

            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            uiOpenChest.onChestSelected-=OnChestSelected;
            uiOpenChest.onOpenChestCompleted+=OnOpenChestCompleted;
        }

        void OnOpenChestCompleted()
        {
            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            uiOpenChest.onOpenChestCompleted-=OnOpenChestCompleted;

            // Closing this dialog calls ShowFingerOnCloseButton.
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight, "idle", MyLocalization.GetString("text_tuition_openbox_tips_has_newship", true), ShowFingerOnCloseButton, false);
        }

        void ShowFingerOnCloseButton()
        {
            mBehaviorStep = 56;
            SDKBridge.Instance.OnEventTuitionOpenBoxBehavior(mBehaviorStep, "close_tips_get_new_ships");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UICharacterAndDialogCtrl.Instance.Close();
            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            UIGuideMask.Instance.SetTarget(uiOpenChest.buttonClose.gameObject,UIGuideMask.FingerRelativePivot.BottomRight,Vector3.zero,0,true,new GameObject[]{});
            // Closing the chest UI calls HideFinger, the last step.
            uiOpenChest.onCloseNode+=HideFinger;
        }

        void HideFinger()
        {
            mBehaviorStep = 57;
            SDKBridge.Instance.OnEventTuitionOpenBoxBehavior(mBehaviorStep, "tap_button_close_chest");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            // Elapsed time is the current timestamp minus the start timestamp, e.g. a start of
            // 1000 and a current value of 1090 give 90 in the same unit.
            long time=TimeUtils.GetTimeStamp()-mTuitionStartTimestamp;
			SDKBridge.Instance.OnEventTuitionDone(key,time);

            UIOpenChest uiOpenChest=UIMgr.Instance.GetUI("UIOpenChest") as UIOpenChest;
            uiOpenChest.onCloseNode-=HideFinger;
            UIGuideMask.Instance.Close();

            // The completion callback runs only if one has been set.
            if(mOnTuitionDoneCallback!=null)
            {
                mOnTuitionDoneCallback();
            }
        }
	}
}
