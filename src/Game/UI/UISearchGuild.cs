/*
 * Search panel of the guild dialog, holding two lists: one search result and the recommended
 * guilds handed in by the main dialog. Awake binds each scroll view's item init and click
 * delegates and starts with the search button disabled. Typing enables the button for text that is
 * neither empty nor the placeholder. A search shows its single hit or a no-result label. Clicking
 * a recommended guild fetches its details before opening UIPersonGuildInfo. Both lists are hidden
 * whenever the local player's guild has an id, and disabling the panel clears the input.
 */
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 搜索公会界面
    /// </summary>
    public class UISearchGuild : MonoBehaviour
    {
        /// <summary>
        /// 搜索到的公会
        /// </summary>
        public Transform contentSearchGuildScrollview;

        /// <summary>
        /// 搜索到的公会  可拖动
        /// </summary>
        public UIScrollView scrollviewSearchGuild;

        /// <summary>
        /// 搜索到的公会  item排序和实现
        /// </summary>
        private UISuperScrollViewImpl superScrollviewImplSearchGuild;

        /// <summary>
        /// 推荐公会
        /// </summary>
        public Transform contentGuildCommondScrollview;

        /// <summary>
        /// 推荐公会 可拖动
        /// </summary>
        public UIScrollView scrollviewGuildCommond;

        /// <summary>
        /// 推荐公会 item排序和实现
        /// </summary>
        private UISuperScrollViewImpl superScrollviewImplGuildCommond;

        /// <summary>
        /// 输入框
        /// </summary>
        public UIInput inputSearch;

        /// <summary>
        /// 输入字
        /// </summary>
        public UILabel labelSearch;

        /// <summary>
        /// 提示信息
        /// </summary>
        public UILabel labelReminder;

        /// <summary>
        /// 没有搜到 提示
        /// </summary>
        public UILabel labelNoResult;

        /// <summary>
        /// 输入框
        /// </summary>
        public UISprite transSearchButton;

        /// <summary>
        /// 搜索按钮
        /// </summary>
        public BoxCollider boxColliderSearchButton;

        /// <summary>
        /// 当前界面搜索的公会列表
        /// </summary>
        private List<Guild> mSearchGuildList;

        /// <summary>
        /// 推荐公会列表
        /// </summary>
        private List<Guild> mGuildCommondList;

        /// <summary>
        /// 加载条件
        /// </summary>
        private bool isStart;

        /// <summary>
        /// 当前角色信息
        /// </summary>
        private PlayerModel mLocalPlayer
        {
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// Awake
        /// </summary>
        void Awake()
        {
            Init();
        }

        /// <summary>
        /// 初始化各种事件
        /// </summary>
        private void Init()
        {
            //搜索到的公会
            superScrollviewImplSearchGuild = scrollviewSearchGuild.GetComponent<UISuperScrollViewImpl>();
            // The component is taken from the scroll view's own GameObject, so a
            // UISuperScrollViewImpl must sit on that same object.
            superScrollviewImplSearchGuild._onInitializeItemDelegate = InitSearchGuildItem;
            superScrollviewImplSearchGuild._onClickItemDelegate = ClickSearchGuildItem;

            //推荐公会
            superScrollviewImplGuildCommond = scrollviewGuildCommond.GetComponent<UISuperScrollViewImpl>();
            superScrollviewImplGuildCommond._onInitializeItemDelegate = InitGuildCommondItem;
            superScrollviewImplGuildCommond._onClickItemDelegate = ClickGuildCommondItem;

            //按钮处理
            boxColliderSearchButton.enabled = false;
            // Search starts disabled until OnChangeInputSearchClick sees usable text.
            transSearchButton.grey = true; 

            //创建保存查到的公会列表
            mSearchGuildList = new List<Guild>();
        }

        /// <summary>
        /// 设置推荐公会列表
        /// </summary>
        /// <param name="list">List.</param>
        public void SetGuildCommondList(List<Guild> list)
        {
            // Keeps a reference, not a copy. UIGuildMain clears and refills this list, and
            // RefreshInfo redraws it.
            mGuildCommondList = list;
            RefreshInfo();
        }

        /// <summary>
        /// 激活回调函数
        /// </summary>
        void OnEnable()
        {
            // On first activation OnEnable runs before Start, which is why RefreshInfo checks
            // isStart before rebuilding the list.
            RefreshInfo();
        }

        /// <summary>
        /// 隐藏回调函数
        /// </summary>
        void OnDisable()
        {
            ClearDate();
        }

        /// <summary>
        /// 当输入框的改变时，判断搜索按钮的状态
        /// </summary>
        public void OnChangeInputSearchClick()
        {
            // The button is enabled only when the label text is neither empty nor the localised
            // text_guild_id placeholder; whitespace alone still counts as text.
            if (labelSearch.text != string.Empty && labelSearch.text != MyLocalization.GetString("text_guild_id"))
            {
                boxColliderSearchButton.enabled = true;
                transSearchButton.grey = false;
            }
            else
            {
                boxColliderSearchButton.enabled = false;
                transSearchButton.grey = true;
            }
        }

        /// <summary>
        /// 开始时真正加载推荐公会TAB
        /// </summary>
        void Start()
        {
            //加载推荐公会列表
            isStart = true;
            // When a guild id is present, both lists stay hidden.
            if (mLocalPlayer.MyGuild.guildId != null)
            {
                //搜索，推荐公会界面不显示
                contentSearchGuildScrollview.gameObject.SetActive(false);
                contentGuildCommondScrollview.gameObject.SetActive(false);
                return;
            }
            contentSearchGuildScrollview.gameObject.SetActive(false);
            contentGuildCommondScrollview.gameObject.SetActive(true);
            // Recommendations may not have arrived yet. A null list shows zero rows until
            // SetGuildCommondList supplies one.
            if (null != mGuildCommondList)
            {
                superScrollviewImplGuildCommond.RefreshScrollView(mGuildCommondList.Count, true);
            }
            else
            {
                superScrollviewImplGuildCommond.RefreshScrollView(0, true);
            }
                
        }

        /// <summary>
        /// 刷新界面显示
        /// </summary>
        private void RefreshInfo()
        {
            //显示提示语
            labelReminder.text = MyLocalization.GetString("text_searchguild_searchtip");
            //隐藏搜索为空
            labelNoResult.gameObject.SetActive(false);

            //关闭菜单
            UIPopMenu_Personal.Close();

            // Resets the hint and no-result labels, then shows the recommend list only when the
            // player has no guild id; otherwise both lists are hidden.
            if (mLocalPlayer.MyGuild.guildId == null)
            {
                //防止重复加载
                //为了防止查找不到时没有推荐TAB可以查看
                if (isStart)
                {
                    // Before Start has run, isStart is false and the list is not rebuilt here;
                    // Start performs that first load.
                    if (null != superScrollviewImplGuildCommond && null != mGuildCommondList)
                    {
                        superScrollviewImplGuildCommond.RefreshScrollView(mGuildCommondList.Count, true);
                    }
                    else
                    {
                        superScrollviewImplGuildCommond.RefreshScrollView(0, true);
                    }
                }

                // In this branch the recommend list is the one shown, and any earlier search
                // result is hidden.
                contentSearchGuildScrollview.gameObject.SetActive(false);
                contentGuildCommondScrollview.gameObject.SetActive(true);

            }
            else
            {
                contentSearchGuildScrollview.gameObject.SetActive(false);
                contentGuildCommondScrollview.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// 输入确定处理
        /// </summary>
        public void OnGuildUIInput_SearchGuildSubmit()
        {
            if (!string.IsNullOrEmpty(labelSearch.text.Trim()))
            {
            }
        }
        public void OnButtonSearchClick()
        {
            // Sends the label text as typed, without trimming; OnSearchGuildResponse receives the
            // result.
            GuildUtils.RequestGuild(labelSearch.text, OnSearchGuildResponse);
        }

        private void OnSearchGuildResponse(Guild guild)
        {
            // A null guild shows the no-result label and hides both lists, so the recommend list
            // stays hidden until RefreshInfo runs again.
            if (null == guild)
            {
                labelNoResult.text = MyLocalization.GetString("text_searchguild_noresult");
                labelNoResult.gameObject.SetActive(true);
                contentSearchGuildScrollview.gameObject.SetActive(false);
                contentGuildCommondScrollview.gameObject.SetActive(false);
                return;
            }
                
            // The result list holds only this one guild, so its scroll view is rebuilt with a
            // single row.
            mSearchGuildList.Clear();
            mSearchGuildList.Add(guild);

            superScrollviewImplSearchGuild.RefreshScrollView(mSearchGuildList.Count, true);
            contentSearchGuildScrollview.gameObject.SetActive(true);
            contentGuildCommondScrollview.gameObject.SetActive(false);
            labelNoResult.gameObject.SetActive(false);
        }

        /// <summary>
        /// 初始化搜索公会列表项
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void InitSearchGuildItem(GameObject go, int finalIndex)
        {
            if (null == mSearchGuildList)
            {
                return;
            }

            if (finalIndex < 0 || finalIndex >= mSearchGuildList.Count)
            {
                return;
            }

            Guild guild = mSearchGuildList[finalIndex];
            UISearchGuildItemControl item = go.GetComponent<UISearchGuildItemControl>();
            // Search rows use Refresh, while recommend rows use RefreshGuildRecommondData on the
            // same item control.
            item.Refresh(guild);
        }

        /// <summary>
        /// 查找公会列表点击处理
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void ClickSearchGuildItem(GameObject go, int finalIndex)
        {
            // A search row opens the details dialog directly with the listed guild; a recommended
            // row is fetched again first.
            Guild g = mSearchGuildList[finalIndex];
            UIDialogManager.Instance.OpenDialog("UIPersonGuildInfo", true, null, g);
        }

        /// <summary>
        /// 初始化公会推荐列表项
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void InitGuildCommondItem(GameObject go, int finalIndex)
        {
            if (null == mGuildCommondList)
            {
                return;
            }

            if (finalIndex < 0 || finalIndex >= mGuildCommondList.Count)
            {
                return;
            }

            Guild guild = mGuildCommondList[finalIndex];
            UISearchGuildItemControl item = go.GetComponent<UISearchGuildItemControl>();
            item.RefreshGuildRecommondData(guild);
        }

        /// <summary>
        /// 点击公会推荐列表回调
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="finalIndex">Final index.</param>
        private void ClickGuildCommondItem(GameObject go, int finalIndex)
        {
            Guild g = mGuildCommondList[finalIndex];
            // The recommended entry is requested again by guildId, and the dialog opens with the
            // fetched guild, not with the list entry.
            GuildUtils.RequestGuild(g.guildId, OnRequestGuildResponse);
        }

        private void OnRequestGuildResponse(Guild guild)
        {
            if (null == guild)
            {
                labelNoResult.text = MyLocalization.GetString("text_searchguild_noresult");
                labelNoResult.gameObject.SetActive(true);
                contentSearchGuildScrollview.gameObject.SetActive(false);
                contentGuildCommondScrollview.gameObject.SetActive(false);
                return;
            }

            mSearchGuildList.Clear();
            UIDialogManager.Instance.OpenDialog("UIPersonGuildInfo", true, null, guild);
        }

        /// <summary>
        /// 清空输入框
        /// </summary>
        public void ClearDate()
        {
            // Called from OnDisable, so the typed text is reset whenever the panel is hidden.
            inputSearch.value = null;
        }

    }
}
