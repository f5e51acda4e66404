/*
 * Guild main dialog that fetches recommended guilds and hands them to the search panel. OnInit
 * sends the recommend request before base initialisation. The reply handler parses each entry of
 * data.guild_list into a Guild, skipping entries that do not parse, and sorts the list by medals,
 * highest first. It then passes the same list instance to UISearchGuild, which therefore sees
 * later refills. OnDialogOpen and the tab toggles switch between the own-guild and search
 * contents, and several paths close the personal pop-up menu along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 公会主界面
    /// </summary>
    public class UIGuildMain : UIDialog
    {
        /// <summary>
        ///  我的公会TAB标题的Toggle
        /// </summary>
        [SerializeField]
        private UIToggle toggleTabButtonCreateGuild;

        /// <summary>
        ///  推荐公会TAB标题的Toggle
        /// </summary>
        [SerializeField]
        private UIToggle toggleTabButtonSearchGuild;

        /// <summary>
        ///  我的公会界面
        /// </summary>
        [SerializeField]
        private GameObject tabContentCreateGuild;

        /// <summary>
        ///  推荐公会界面
        /// </summary>
        [SerializeField]
        private GameObject tabContentSearchGuild;

        /// <summary>
        /// 公会搜索(按公会名字搜索)
        /// </summary>
        [SerializeField]
        private UISearchGuild uiSearchGuild;

        /// <summary>
        /// 没有 公会时显示的对象
        /// </summary>
        public UICreateMyGuild uiCreateMyGuild;

        /// <summary>
        /// 推荐公会列表
        /// </summary>
        private List<Guild> mGuildCommondList = new List<Guild>();

        /// <summary>
        /// 角色信息
        /// </summary>
        private PlayerModel LocalPlayer
        {
            // Read on every access, so it always reflects whichever player ShareData currently
            // holds.
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="param"></param>
        public override bool OnInit(params object[] param)
        {
            //预加载搜索的公会
            PreviewSearchGuild();
            // The request goes out first and its reply is handled by ResponseGuildRecommend; param
            // is not passed on, and base.OnInit is called with no arguments.
            return base.OnInit();
        }

        /// <summary>
        /// 打开处理
        /// </summary>
        public override void OnDialogOpen()
        {
            base.OnDialogOpen();

            //显示公会界面
            toggleTabButtonCreateGuild.gameObject.SetActive(true);
            // Opening always lands on the search tab. The own-guild tab button is made visible
            // again here because OnShowOnlySearchGuild may have hidden it.
            toggleTabButtonSearchGuild.Set(true);
        }

        /// <summary>
        /// 开始推荐搜索公会
        /// </summary>
        public void PreviewSearchGuild()
        {
            RequestGuildRecommend();
        }

        /// <summary>
        /// 请求推荐公会列表
        /// </summary>
        public void RequestGuildRecommend()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgGuildRecommend netonMsgRequest = new NetonMsgGuildRecommend(payload);
            // Builds a payload with only the common parameters and registers
            // ResponseGuildRecommend as the reply handler.
            NetonUtils.SendNetonMsg(netonMsgRequest, ResponseGuildRecommend);
        }

        /// <summary>
        /// 推荐公会列表返回处理
        /// </summary>
        /// <param name="talk"></param>
        private void ResponseGuildRecommend(NetonTalk talk)
        {
            // A negative result from the shared check means the reply failed; the previous list is
            // then kept untouched and nothing is redrawn.
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                return;
            }

            NetonMsgGuildRecommend msgResponse = talk.GetResponseMsg() as NetonMsgGuildRecommend;
            Hashtable response = msgResponse.GetPayloadHashtable();  
            // Expected reply shape: payload.data.guild_list, an array of guild hashtables.
            Hashtable ht = response.LoadHashtable("data");
            ArrayList guildListInfoArr = ht.LoadArrayList("guild_list");
            // The list is cleared in place rather than replaced, because UISearchGuild holds this
            // same instance after SetGuildCommondList.
            mGuildCommondList.Clear();
            // A missing guild_list leaves the list empty, which still flows on to the search panel
            // as zero rows.
            if (null != guildListInfoArr)
            {
                foreach (Hashtable itemHt in guildListInfoArr)
                {
                    Guild g = Guild.Parse(itemHt);
                    if (null != g)
                    {
                        mGuildCommondList.Add(g);
                    }
                }
            }

            mGuildCommondList.Sort(SortGuildListMember);

            PreviewShowSearchGuild();
        }

        /// <summary>
        /// 排序公会推荐成员列表
        /// </summary>
        /// <returns>The player member.</returns>
        /// <param name="member1">Member1.</param>
        /// <param name="member2">Member2.</param>
        public static int SortGuildListMember(Guild member1, Guild member2)
        {
            // Sorts in descending order. For example, medals 120 against 300 return 1, so the 300
            // guild comes first. Equal counts return 0, and List.Sort may then place those guilds
            // in either order.
            if (member1.guildMedalNum < member2.guildMedalNum)
            {
                return 1;
            }
            else if (member1.guildMedalNum > member2.guildMedalNum)
            {
                return -1;
            }
            return 0;
        }

        private void PreviewShowSearchGuild()
        {
            uiSearchGuild.gameObject.SetActive(true);
            
            // Hands over the shared list; UISearchGuild redraws its recommend view from it
            // immediately.
            uiSearchGuild.SetGuildCommondList(mGuildCommondList);

            //界面显示互相切换
            tabContentCreateGuild.SetActive(false);

            //关闭菜单
            UIPopMenu_Personal.Close();
        }

        /////////////////////////////////////
        // 事件回调函数
        /////////////////////////////////////
        /// <summary>
        /// 我的公会切换tab回掉
        /// </summary>
        public void OnTabInfoSelected()
        {
            // UIToggle.current identifies which toggle fired, so this handler reacts only to the
            // own-guild tab's change.
            if (null != UIToggle.current && UIToggle.current == toggleTabButtonCreateGuild)
            {
                tabContentCreateGuild.SetActive(toggleTabButtonCreateGuild.value);
            }
        }

        /// <summary>
        ///  公会搜索tab回掉
        /// </summary>
        public void OnTabSearchGuildSelect()
        {
            if (null != UIToggle.current && UIToggle.current == toggleTabButtonSearchGuild)
            {
                // Shows or hides the search panel to match the search tab's new value, but only
                // when that toggle fired.
                uiSearchGuild.gameObject.SetActive(toggleTabButtonSearchGuild.value);
            }
        }

        /// <summary>
        /// 关闭按钮回调
        /// </summary>
        public void OnButtonCloseClick()
        {
            Close();

            //关闭菜单
            UIPopMenu_Personal.Close();
        }

        /// <summary>
        /// Search-only view: it shows the search panel, hides the own-guild content and removes its
        /// tab button. Only search stays reachable until OnDialogOpen shows the button again.
        /// </summary>
        public void OnShowOnlySearchGuild()
        {
            //加载只是显示公会搜索界面
            uiSearchGuild.gameObject.SetActive(true);
            
            //界面显示互相切换
            tabContentCreateGuild.SetActive(false);

            //创建公会失败时会调用该函数
            toggleTabButtonCreateGuild.gameObject.SetActive(false);
        }
    }
}
