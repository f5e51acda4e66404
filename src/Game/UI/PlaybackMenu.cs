/*
 * Lets the player replay a stored battle from either side. SetData supplies the battle log entry,
 * and each button handler requests the battle's playback data from the server. The response hands
 * that data to Commander with the uin whose view is shown. A loading indicator keyed by
 * KEY_REQUEST_PLAYBACK_INFO_LOADING is hidden on response, on timeout and when the component is
 * disabled.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.Logic;
using MELVITIA.Neton;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.UI
{
    public class PlaybackMenu : MonoBehaviour
    {
        public const string KEY_REQUEST_PLAYBACK_INFO_LOADING = "key_request_playback_info_loading";
        private BattleLogInfo mBattleInfo;

        /// <summary>
        /// Set in Awake, so Instace is null until a copy has woken and then points at the most
        /// recently woken one.
        /// </summary>
        private static PlaybackMenu mInstance;

        public static PlaybackMenu Instace
        {
            get { return mInstance; }
        }

        private int mViewPlayerUin;

        public int ViewPlayerUin
        {
            get
            {
                // Zero means no side has been chosen yet and falls back to the local player.
                return mViewPlayerUin != 0 ? mViewPlayerUin : ShareData.Instance.LocalPlayer.Uin;
            }
        }

        private void Awake()
        {
            mInstance = this;
        }

        public void SetData(BattleLogInfo info)
        {
            mBattleInfo = info;
        }

        public void OnButtonPlaybackSelfClick()
        {
            if (mBattleInfo != null)
            {
                RequestPlayback(mBattleInfo.battleId, ShareData.Instance.LocalPlayer.Uin);
            }
        }

        public void OnButtonPlaybackRivalClick()
        {
            if (mBattleInfo != null)
            {
                // Only the rival request shows the loading indicator.
                UILoading.Instance.Show(KEY_REQUEST_PLAYBACK_INFO_LOADING, 0, -1);
                RequestPlayback(mBattleInfo.battleId, mBattleInfo.rivalUin);
            }
        }

        private void RequestPlayback(string battleId, int uin)
        {
            // Stored before the request so the response callback can pass the chosen side to
            // Commander.Playback.
            mViewPlayerUin = uin;
            Commander.Instance.RequestPlaybackData(battleId, OnRequestPlaybackResponse, OnRequestPlaybackResponseTimeout);
        }

        private void OnRequestPlaybackResponse(NetonTalk talk)
        {
            UILoading.Instance.Hide(KEY_REQUEST_PLAYBACK_INFO_LOADING);
            Hashtable hashtable = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable data = Telnenex.SailCraft.Utils.Utils.LoadHashtable(hashtable, "data");
            Commander.Instance.Playback(data, mViewPlayerUin);
        }

        private void OnRequestPlaybackResponseTimeout(NetonTalk talk)
        {
            UILoading.Instance.Hide(KEY_REQUEST_PLAYBACK_INFO_LOADING);
        }

        private void OnDisable()
        {
            UILoading.Instance.Hide(KEY_REQUEST_PLAYBACK_INFO_LOADING);
        }
    }
}
