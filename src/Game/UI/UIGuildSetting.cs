/*
 * Edits the local player's guild settings (join type, required medal count, symbol and
 * description) and sends them to the server in one save request. OnInit copies the type, medal
 * limit and symbol from the local guild into fields, OnDialogOpen draws them, and the arrow
 * handlers and SetGuildSymbol change only those copies and their labels. OnButtonSaveClick checks
 * the description for sensitive words and sends op 2 with the copies. SendSaveGuildResponse then
 * loads the server's reply into the local guild, refreshes the guild dialog if it is open, and
 * closes. Closing without saving leaves the local guild object untouched.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using MELVITIA.Neton;
using Telnenex;
using System.Collections;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIGuildSetting : UIDialog
    {
        public UILabel labelGuildName;
        public UIInput inputGuildDescribe;
        public UILabel labelGuildDescribe;
        public UILabel labelGuildType;
        public UILabel labelGuildRequireCup;
        public UISprite spriteGuildIconBackground;
        public UISprite spriteGuildIconShade;
        public UISprite spriteGuildIconPattern;
        /// <summary>
        /// Pending symbol shown in the icon sprites and sent on save; the guild's own symbol
        /// changes only through the server reply.
        /// </summary>
        GuildSymbol mGuildSymbol;

        int mCurrentGuildType;//工会入会类型
        int mCurrentGuildMedalCountLimit;//工会入会勋章数

        private Guild LocalPlayerGuild
        {
            get
            {
                return ShareData.Instance.LocalPlayer.MyGuild;
            }
        }

        /// <summary>
        /// Seeds the working copies from the local guild; the arguments are not read.
        /// </summary>
        public override bool OnInit(params object[] args)
        {
            mCurrentGuildType = ShareData.Instance.LocalPlayer.MyGuild.guildType;

            mCurrentGuildMedalCountLimit = LocalPlayerGuild.medalLimit;

            mGuildSymbol = ShareData.Instance.LocalPlayer.MyGuild.guildSymbol;

            return base.OnInit();
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();

            RefreshUI();
        }

        /// <summary>
        /// Name and description come from the guild object, while symbol, type and medal limit come
        /// from the working copies set in OnInit.
        /// </summary>
        void RefreshUI()
        {           
            labelGuildName.text = LocalPlayerGuild.guildName;

            RefreshGuildSymbol();

            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(mCurrentGuildType);

            labelGuildRequireCup.text = mCurrentGuildMedalCountLimit.ToString();

            inputGuildDescribe.value = LocalPlayerGuild.guildDesc;
        }

        //关闭窗口
        public void OnButtonCloseClick()
        {
            Close();
        }

        //点击工会图标
        public void OnButtonBrowesClick()
        {
            // Opens the symbol picker with the guild's saved symbol rather than the pending
            // mGuildSymbol.
            UISetGuildSymbol.Open(LocalPlayerGuild.guildSymbol);
        }

        /// <summary>
        /// Changes only the pending symbol and its sprites; nothing reaches the server until
        /// OnButtonSaveClick serialises mGuildSymbol.
        /// </summary>
        public void SetGuildSymbol(GuildSymbol guildSymbol)
        {
            this.mGuildSymbol = guildSymbol;
            RefreshGuildSymbol();
        }

        void RefreshGuildSymbol()
        {
            spriteGuildIconBackground.spriteName = mGuildSymbol.background;
            spriteGuildIconShade.spriteName = mGuildSymbol.shade;
            spriteGuildIconPattern.spriteName = mGuildSymbol.pattern;
        }

        //工会类型 自由加入 需接受邀请 正在招募 右按钮
        public void OnButtonGuildTypeRightClick()
        {
            // Cycles the join type through 1, 2, 3 and back to 1; 0 steps to 1, and a value above
            // 3 is left as it is.
            if (mCurrentGuildType < 3)
            {
                mCurrentGuildType++;
            }
            else if (mCurrentGuildType == 3)
            {
                mCurrentGuildType = 1;
            }
            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(mCurrentGuildType);
        }
        //工会类型 自由加入 需接受邀请 正在招募 左按钮
        public void OnButtonGuildTypeLeftClick()
        {
            // Cycles the other way: 3, 2, 1, then back to 3; a value of 0 or less is left as it
            // is.
            if (mCurrentGuildType > 1)
            {
                mCurrentGuildType--;
            }
            else if (mCurrentGuildType == 1)
            {
                mCurrentGuildType = 3;
            }
            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(mCurrentGuildType);
        }

        //所需勋章数 右按钮
        public void OnButtonGuildRequireCupRightClick()
        {
            // Stops at 4200, stepping 200 below 1000 and 100 from 1000 up: 0, 200, …, 800, 1000,
            // 1100, …, 4200. A value under 0 cannot move up.
            if (mCurrentGuildMedalCountLimit >= 0 && mCurrentGuildMedalCountLimit < 4200)
            {
                if (mCurrentGuildMedalCountLimit >= 1000)
                {
                    mCurrentGuildMedalCountLimit += 100;
                }
                else
                {
                    mCurrentGuildMedalCountLimit += 200;
                }
                labelGuildRequireCup.text = mCurrentGuildMedalCountLimit.ToString();
            }
        }
        //所需勋章数 左按钮
        public void OnButtonGuildRequireCupLeftClick()
        {
            // Mirrors the right button: above 1000 it drops 100, and at or below 1000 it drops
            // 200. So 1100 goes to 1000, 1000 goes to 800, and nothing happens at 0.
            if (mCurrentGuildMedalCountLimit > 0 && mCurrentGuildMedalCountLimit <= 4200)
            {
                if (mCurrentGuildMedalCountLimit > 1000)
                {
                    mCurrentGuildMedalCountLimit -= 100;
                }
                else
                {
                    mCurrentGuildMedalCountLimit -= 200;
                }
                labelGuildRequireCup.text = mCurrentGuildMedalCountLimit.ToString();
            }
        }

        public void OnGuildDescriptionInputSubmit()
        {
            // Precision matching against the sensitive-word library. A hit restores the saved
            // description and shows a red hint; a miss just ends the edit by deselecting the
            // field.
            bool isContainSensitiveWord = SensitiveWordMgr.Instance.Match(inputGuildDescribe.value, SensitiveWordMgr.SensitiveWordLibraryType.Precision);
            if (isContainSensitiveWord)
            {
                inputGuildDescribe.value = LocalPlayerGuild.guildDesc;
                var dialogPoss = Vector3.zero;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_contain_sensitiveword"), dialogPoss, ColorUtils.red, true, 50);
                return;
            }
            else
            {
                inputGuildDescribe.isSelected = false;
            }
        }

        public void OnButtonSaveClick()
        {
            // Checked again because Save can be pressed without a submit; on a hit nothing is
            // sent.
            bool isContainSensitiveWord = SensitiveWordMgr.Instance.Match(inputGuildDescribe.value, SensitiveWordMgr.SensitiveWordLibraryType.Precision);
            if (isContainSensitiveWord)
            {
                inputGuildDescribe.value = LocalPlayerGuild.guildDesc;
                var dialogPoss = Vector3.zero;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_contain_sensitiveword"), dialogPoss, ColorUtils.red, true, 50);
                return;
            }
            Hashtable netParams = NetonUtils.CreatePayloadWithCommonParams();
            // The unchanged guild name goes with the edited values, and guild_join_condition
            // carries the medal limit.
            netParams.Add("op", 2);
            netParams.Add("guild_id", LocalPlayerGuild.GuildId);
            netParams.Add("guild_name", LocalPlayerGuild.guildName);
            netParams.Add("guild_symbol", mGuildSymbol.ToJsonString());       //工会图标
            netParams.Add("guild_desc", inputGuildDescribe.value);
            netParams.Add("guild_type", mCurrentGuildType);
            netParams.Add("guild_join_condition", mCurrentGuildMedalCountLimit);

            NetonMsgGuild msg = new NetonMsgGuild(netParams);
            NetonUtils.SendNetonMsg(msg, SendSaveGuildResponse);
        }

        void SendSaveGuildResponse(NetonTalk talk)
        {
            // A negative result leaves the dialog open and the local guild unchanged.
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                return;
            }
            NetonMsgGuild netMsgGuild = talk.GetResponseMsg() as NetonMsgGuild;

            Hashtable responseData = netMsgGuild.GetPayloadHashtable();
            Hashtable res_userinfo = responseData["data"] as Hashtable;
            // The reply's data table replaces the guild's base info, so the server's values, not
            // the working copies, become the new state.
            LocalPlayerGuild.LoadBaseInfo(res_userinfo);

            if (UIGuild.IsActive())
            {
                UIGuild.Instance.RefreshGuildInfo();
            }
            Close();
        }

        public static void Open()
        {
            UIDialogManager.Instance.OpenDialog("UIGuildSetting", true);
        }
    }
}
