/*
 * Dialog for sending a request to join a guild. OnInit takes the target guild from its first
 * argument, and OnDialogOpen shows that guild's name and reads the local player's own guild.
 * Sending, from either the button or the input submit, trims the text and shows a red hint when it
 * is too long for its kind of text. It uses a localized default message when the text is empty,
 * sends the request with the player's uin and the guild id, then closes the dialog.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.UI.Dialog;


namespace Telnenex.SailCraft.Game.UI
{
    public class UIApplyEnterGuild : UIDialog
    {
        //guild name
        public UILabel labelGuildName;
        //message input
        public UIInput inputContent;
        //send button
        public Transform transButtonSend;

        Guild mMyGuild;
        Guild mViewedGuild = new Guild(null);
        // request content
        string mContentStr = string.Empty;

        /// <summary>
        /// With no arguments the placeholder Guild created above remains; 'as' yields null when the
        /// first argument is not a Guild.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param.Length > 0)
            {
                mViewedGuild = param[0] as Guild;
            }

            return base.OnInit();
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            labelGuildName.text = mViewedGuild.guildName;
            mMyGuild = ShareData.Instance.LocalPlayer.MyGuild;
        }


        public void OnSendContentInputSubmit()
        {
            mContentStr = inputContent.value.Trim();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(mContentStr);
            AppLogger.Info(string.Format("content bytes length " + bytes.Length));
            string promptStr = string.Empty;
            //single byte character like english, number
            if (!string.IsNullOrEmpty(mContentStr))
            {
                // The character count matches the UTF-8 byte count only when every character is
                // ASCII. "hello" gives 5 and 5, so the 90 limit applies; "héllo" gives 5 and 6, so
                // the 40 limit applies.
                if (mContentStr.Length == bytes.Length)
                {

                    if (mContentStr.Length > 90)
                    {
                        promptStr = MyLocalization.GetString("text_apply_enterguild_beyond90", true);
                        showPromptText(promptStr);
                    }
                }
                else
                {
                    if (mContentStr.Length > 40)
                    {
                        //notice user input is up to 40
                        promptStr = MyLocalization.GetString("text_apply_enterguild_beyond40", true);
                        showPromptText(promptStr);
                    }
                }
            }
            else
            {
                // Empty or whitespace-only input is replaced by the localized default request
                // text.
                mContentStr = MyLocalization.GetString("text_apply_enterguild", true);
            }

            SendContentToSever(mContentStr);
            //put back to the player
            inputContent.value = string.Empty;
            inputContent.isSelected = false;

        }

        /// <summary>
        /// The hint appears at the dialog's world position, and only while the dialog's GameObject
        /// is active.
        /// </summary>
        void showPromptText(string promptText)
        {
            // check if the ApplyGuild Dialog exist.
            if (gameObject != null && gameObject.activeSelf)
            {
                //set the position for prompt text
                Vector3 worldPoint = gameObject.transform.position;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(promptText, worldPoint, ColorUtils.red);
            }
        }



        void SendContentToSever(string content)
        {
            Debug.Log("sent content to sever: " + content);
            // The request carries the local player's uin, the viewed guild's id and the text.
            // Close runs right after the request is issued without waiting for the reply, and the
            // reply callback only logs.
            GuildUtils.RequestEnterGuildToSever(ShareData.Instance.LocalPlayer.Uin, this.mViewedGuild.GuildId, content, CallBackResponseEnterGuild);
            Close();
        }

        void CallBackResponseEnterGuild()
        {
            Debug.Log("CallBackResponseEnterGuild:...");
        }

        #region UI Callbacks

        public void OnButtonCloseClick()
        {
            Close();
        }

        public void OnButtonSendClick()
        {
            OnSendContentInputSubmit();
        }

        #endregion

    }
}
