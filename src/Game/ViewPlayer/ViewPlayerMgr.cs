/*
 * Fetches another player's details from the server. RequestPlayerInfo stores the caller's success
 * and failure callbacks and sends a user-detail request with the target uin.
 * OnRequestPlayerInfoResponse then either calls the failure callback, or builds a PlayerModel,
 * adds it to RoomMgr and passes it to the success callback.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.ViewPlayer
{
    public class ViewPlayerMgr
    {
        private static ViewPlayerMgr mInstance;

        public static ViewPlayerMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ViewPlayerMgr();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Only one pair of callbacks is held. Each new request replaces them, so a response to an
        /// earlier request reports through the latest pair.
        /// </summary>
        private System.Action<PlayerModel> mOnRequestPlayerInfoSucceed;
        private Action mOnRequestPlayerInfoFailed;

        private ViewPlayerMgr()
        {
        }

        public void RequestPlayerInfo(int viewPlayerUin, System.Action<PlayerModel> requestPlayerInfoSucceed,
            Action requestPlayerInfoFailed)
        {
            mOnRequestPlayerInfoSucceed = requestPlayerInfoSucceed;
            mOnRequestPlayerInfoFailed = requestPlayerInfoFailed;
            Hashtable hash = NetonUtils.CreatePayloadWithCommonParams();
            hash.Add("targetuin", viewPlayerUin);
            NetonMsgGetUserDetailRequest msg = new NetonMsgGetUserDetailRequest(hash);
            NetonUtils.SendNetonMsg(msg, OnRequestPlayerInfoResponse);
        }

        private void OnRequestPlayerInfoResponse(NetonTalk talk)
        {
            int resultCode = UIUtils.CheckResponseSucc(talk);
            // Any non-zero result from CheckResponseSucc counts as failure, and nothing is built
            // or registered.
            if (resultCode != 0)
            {
                if (mOnRequestPlayerInfoFailed != null)
                {
                    mOnRequestPlayerInfoFailed();
                }
                return;
            }
            NetonMsg receiveMsg = talk.GetResponseMsg();
            Hashtable receiveHash = receiveMsg.GetPayloadHashtable();
            Hashtable data = Utils.Utils.LoadHashtable(receiveHash, "data");
            Hashtable shipsHashtable = Utils.Utils.LoadHashtable(data, "ships");

            // The model is registered in RoomMgr before the callback runs, so the callback can
            // already find it there.
            PlayerModel viewPlayerModel = new PlayerModel(data);
            RoomMgr.Instance.AddPlayer(viewPlayerModel);

            if (mOnRequestPlayerInfoSucceed != null)
            {
                mOnRequestPlayerInfoSucceed(viewPlayerModel);
            }
        }
    }
}
