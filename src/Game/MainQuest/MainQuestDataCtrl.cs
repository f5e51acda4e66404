/*
 * Fetches the player's current main quest from the server and keeps it in CurrentQuest.
 * RequestCurrentQuest stores the caller's success and failure callbacks in fields, then sends a
 * NetonMsgMainQuest built from the common payload with a timeout value of 10. The response or
 * timeout handler later reads those fields. Because the callbacks are shared fields, a second
 * request made before the first answers replaces the first caller's callbacks.
 */
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using System;
using System.Collections;

namespace Telnenex.SailCraft.Game.MainQuest
{
    public class MainQuestDataCtrl
    {
        public MainQuestDataCtrl()
        {
        }

        public MainQuestItem CurrentQuest { get; set; }

        public void RequestCurrentQuest(Action requestCurrentQuestSucceed = null, Action requestCurrentQuestFailed = null)
        {
            mRequestCurrentQuestSucceed = requestCurrentQuestSucceed;
            mRequestCurrentQuestFailed = requestCurrentQuestFailed;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgMainQuest msgSearch = new NetonMsgMainQuest(payload);
            NetonUtils.SendNetonMsg(msgSearch,
                OnReqeustCurrentQuestResponse,
                10f,
                OnRequestCurrentQuestTimedout);
        }

        #region private members
        private Action mRequestCurrentQuestSucceed = null;
        private Action mRequestCurrentQuestFailed = null;
        #endregion

        #region callback methods
        private void OnReqeustCurrentQuestResponse(NetonTalk talk)
        {
            // A CheckResponseSucc result of 0 counts as success. The quest comes from
            // data.main_mission, and CurrentQuest may still end up null when Parse rejects the
            // table.
            if (UI.UIUtils.CheckResponseSucc(talk) == 0)
            {
                NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable retHashtable = responseMsg.GetPayloadHashtable();

                Hashtable dataHashtable = Utils.Utils.LoadHashtable(retHashtable, "data");
                Hashtable mainMission = Utils.Utils.LoadHashtable(dataHashtable, "main_mission");
                MainQuestItem mainQuest = MainQuestItem.Parse(mainMission);
                this.CurrentQuest = mainQuest;                
            }
            else
            {
                // On an error response the cached quest is cleared, and the server's msg text is
                // shown as a red fading hint.
                this.CurrentQuest = null;
                // The hint text is read from the response payload's "msg" key.
                Hashtable responseTable = talk.GetResponseMsg().GetPayloadHashtable();
                string errMsg = Utils.Utils.LoadString(responseTable, "msg");
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(errMsg, UnityEngine.Vector3.zero, Telnenex.SailCraft.Common.ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1, 300, true);
            }

            // The success callback runs after both a success and an error response. Only a timeout
            // reaches the failure callback. Listeners on OnMainQuestStatusChanged are then
            // notified in either case.
            if (mRequestCurrentQuestSucceed != null)
                mRequestCurrentQuestSucceed();

            // notify game player
            if (ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged != null)
            {
                ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged();
            }
        }

        /// <summary>
        /// Runs only on timeout. CurrentQuest keeps its previous value and OnMainQuestStatusChanged
        /// is not raised.
        /// </summary>
        private void OnRequestCurrentQuestTimedout(NetonTalk talk)
        {
            if (mRequestCurrentQuestFailed != null)
                mRequestCurrentQuestFailed();
        }
        #endregion
    }
}
