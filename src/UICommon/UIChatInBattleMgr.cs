//===================================================
//Description ：聊天的管理器
//===================================================
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.UICommon
{
    /// <summary>
    /// Battle chat panel that builds one item per fixed message key and sends the chosen one to the
    /// server. On success it shows the message in the local player's bubble; the rival bubble is
    /// shown through EnableRivalChatContent.
    /// </summary>
    public class UIChatInBattleMgr : MonoBehaviour
    {
        public UIGrid grideChatContent;

        public GameObject myChatContent;
        public GameObject rivalChatContent;
        public Transform tranformChatContent;
        public UILabel labelMyChatContent;
        public UILabel labelRivalChatContent;
        public GameObject gameObjectUIChatInBattleItem;
        public UIButton buttonAcceptTalk;



        private bool talkActive = false;
        /// <summary>
        /// Fixed message keys; SetData turns each one into a ChatInBattleData for the current
        /// battle, one grid item per key in this order.
        /// </summary>
        private string[] contentID = new string[] { "bt_msg_good_luck", "bt_msg_hurry_up", "bt_msg_finger_slip", "bt_msg_good_game", "bt_msg_awesome", "bt_msg_fault" };
        private List<ChatInBattleData> mMyChatDataList = new List<ChatInBattleData>();
        private ChatInBattleData mSelectChatData;
        /// <summary>
        /// Updated with TimeUtils.GetTimeStamp after each successful send.
        /// </summary>
        public long lastSendTime = 0;
        /// <summary>
        /// Hides the selector and both bubbles, then rebuilds the data list from scratch, so
        /// repeated calls never duplicate entries; BattleProcess must already hold the battle id.
        /// </summary>
        public void SetData()
        {
            tranformChatContent.gameObject.SetActive(false);
            myChatContent.SetActive(false);
            rivalChatContent.SetActive(false);
            mMyChatDataList.Clear();

            for (int i = 0; i < contentID.Length; i++)
            {
                string contentId = contentID[i];

                ChatInBattleData tmpData = new ChatInBattleData(BattleProcess.Instance.GetBattleId(), contentId);
                mMyChatDataList.Add(tmpData);
            }
            talkActive = true;
            Refresh();
        }

        /// <summary>
        /// Resets the button to the talk-enabled sprite without changing
        /// UIBattleHud.Instance.talkActive. It then resizes the grid to exactly one child per item,
        /// so 8 children with 6 items destroys two from index 0, and binds the items by index.
        /// </summary>
        public void Refresh()
        {
            // 设置"开放聊天"按钮的图片
            buttonAcceptTalk.normalSprite = "btn_talk";
            // 设置chat内容
            if (grideChatContent.transform.childCount > mMyChatDataList.Count)
            {
                while (grideChatContent.transform.childCount > mMyChatDataList.Count)
                {
                    NGUITools.Destroy(grideChatContent.GetChild(0));
                }
            }
            else
            {
                while (grideChatContent.transform.childCount < mMyChatDataList.Count)
                {
                    NGUITools.AddChild(grideChatContent.gameObject, gameObjectUIChatInBattleItem);
                }
            }
            for (int i = 0; i < mMyChatDataList.Count; i++)
            {
                UIChatInBattle target = grideChatContent.GetChild(i).GetComponent<UIChatInBattle>();
                if (target != null)
                {
                    target.SetData(mMyChatDataList[i],this);
                }
            }
            grideChatContent.repositionNow = true;
        }
        private void EnableMyChatContent(ChatInBattleData chatData)
        {
            labelMyChatContent.text = MyLocalization.GetString(chatData.TextKey);
            myChatContent.SetActive(true);
        }
        public void EnableRivalChatContent(ChatInBattleData chatData)
        {
            labelRivalChatContent.text = MyLocalization.GetString(chatData.TextKey);
            rivalChatContent.SetActive(true);
        }
        #region 消息响应
        /// <summary>
        /// The sprite name doubles as the toggle state: btn_no_talk means muted, and each click
        /// flips both the sprite and UIBattleHud.Instance.talkActive.
        /// </summary>
        public void OnOpenTalkButtonClick()
        {

            if (buttonAcceptTalk.normalSprite == "btn_no_talk")
            {
                buttonAcceptTalk.normalSprite = "btn_talk";
                UIBattleHud.Instance.talkActive = true;
            }
            else
            {
                buttonAcceptTalk.normalSprite = "btn_no_talk";
                UIBattleHud.Instance.talkActive = false;
            }
        }
        /// <summary>
        /// The selection is stored before the request because the success path reads it later; a
        /// second click before the reply replaces both the selection and the pending callback.
        /// </summary>
        public void OnItemClick(ChatInBattleData chatData)
        {
            mSelectChatData = chatData;

            RequestSendChatInBattle(chatData, SendChatContentSuccessd);
        }
        private void SendChatContentSuccessd()
        {
            lastSendTime = TimeUtils.GetTimeStamp();
            tranformChatContent.gameObject.SetActive(false);
            // An active bubble is hidden first, so showing the new text always takes it through a
            // deactivate and activate cycle.
            if (myChatContent.activeSelf)
            {
                myChatContent.SetActive(false);
            }
            EnableMyChatContent(mSelectChatData);
        }
        #endregion
        #region 网络请求
        private System.Action mCallBackSendChatMsg;
        /// <summary>
        /// The callback is kept in a single field, so only the most recent pending send can run it.
        /// </summary>
        private void RequestSendChatInBattle(ChatInBattleData chatData,System.Action callback)
        {
            mCallBackSendChatMsg = callback;
           
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("battle_id", BattleProcess.Instance.GetBattleId());
            payload.Add("content_id", chatData.ContentId);
            NetonMsgChatInBattle msg = new NetonMsgChatInBattle(payload);
            NetonUtils.SendNetonMsg(msg, ResponseChatInBattle);

        }
        /// <summary>
        /// Codes -115 and -116 each show their own localized hint, and -1 shows the same
        /// send-failure hint as -115. Each of these returns without running the stored callback,
        /// which stays set. Any other code runs the success callback once and then clears it.
        /// </summary>
        private void ResponseChatInBattle(NetonTalk talk)
        {
            int err = UIUtils.CheckResponseSucc(talk);
            if (err == -115)
            {//不在战斗
                LoggerSingleton<AppLogger>.Info("不在战斗！");
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    MyLocalization.GetString("text_send_chat_failure"),
                    Vector3.zero,
                    ColorUtils.red,
                    true,
                    50,
                    UILabel.Effect.Shadow,
                    0.5f,
                    3.0f,
                    1.0f,
                    300
                    );
                return;
            }
            else if (err == -116)
            {//达到上线
                LoggerSingleton<AppLogger>.Info("聊天达到上线！");
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    MyLocalization.GetString("text_talk_times_limit"),
                    Vector3.zero,
                    ColorUtils.red,
                    true,
                    50,
                    UILabel.Effect.Shadow,
                    0.5f,
                    3.0f,
                    1.0f,
                    300
                    );
                return;
            }
            else if (err == -1)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                  MyLocalization.GetString("text_send_chat_failure"),
                  Vector3.zero,
                  ColorUtils.red,
                  true,
                  50,
                  UILabel.Effect.Shadow,
                  0.5f,
                  3.0f,
                  1.0f,
                  300
                  );
                return;
            }
            if(mCallBackSendChatMsg!=null)
            {
                mCallBackSendChatMsg();
                mCallBackSendChatMsg = null;
            }
        }
        #endregion


        /// <summary>
        /// Hides only the message selector; the chat bubbles are left as they are.
        /// </summary>
        public void OnBackgroundClick()
        {
            tranformChatContent.gameObject.SetActive(false);
        }

    }
}
