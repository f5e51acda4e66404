/*
 * Lets the player choose a guild symbol from three layers (background, shade and pattern), each
 * shown as a scrollable grid of sprites. OnInit stores a copy of the symbol passed to Open. On
 * open, RefreshUI sizes each grid to one child per sprite name from GuildSymbolMgr, names the
 * children in list order, hooks each grid's centering callback and, after a short wait, sends
 * OnClick to the child matching the current symbol. Each centering callback copies the centered
 * sprite into a preview sprite and updates that layer's "n/total" label. OK builds a new symbol
 * from the three preview sprites and hands it to whichever guild dialogs are open.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI {
    public class UISetGuildSymbol : UIDialog {

        #region Fields
        public UILabel labelBackgroundIndex;
        public UIGrid gridBackgroundItems;
        public GameObject backgroundItemPrefab;

        public UILabel labelShadeIndex;
        public UIGrid gridShadeItems;
        public GameObject shadeItemPrefab;

        public UILabel labelPatternIndex;
        public UIGrid gridPatternItems;
        public GameObject patternItemPrefab;

        public UISprite spriteBackgroundSymbol;
        public UISprite spriteShadeSymbol;
        public UISprite spritePatternSymbol;

        /// <summary>
        /// Symbol to preselect; stays null when no argument was passed, and then every layer starts
        /// at its first item.
        /// </summary>
        GuildSymbol mGuildSymbol;
        #endregion

        #region Methods

        public override bool OnInit(params object[] args) {
            // Only the first argument is read; Open puts the symbol there.
            if (args != null && args.Length > 0) {
                var guildSymbol = args[0] as GuildSymbol;
                mGuildSymbol = new GuildSymbol(guildSymbol);
            }
            return base.OnInit(args);
        }

        public override void OnDialogOpen() {
            base.OnDialogOpen();

            RefreshUI();
        }

        private void RefreshUI() {
            var backgroundIndex = 0;
            var shadeIndex = 0;
            var patternIndex = 0;
            var backgroundList = GuildSymbolMgr.Instance.BackgroundSpriteNameList;
            // Makes the grid hold exactly one child per background name, either by destroying
            // children from index Count upward or by adding prefab copies; e.g. 7 children and 5
            // names destroys the two extra ones.
            if (gridBackgroundItems.transform.childCount > backgroundList.Count) {
                while (gridBackgroundItems.transform.childCount > backgroundList.Count) {
                    NGUITools.Destroy(gridBackgroundItems.transform.GetChild(backgroundList.Count).gameObject);
                }
            } else {
                while (gridBackgroundItems.transform.childCount < backgroundList.Count) {
                    NGUITools.AddChild(gridBackgroundItems.gameObject, backgroundItemPrefab);
                }
            }

            // Children and names now line up one to one, so child i shows backgroundList[i]; the
            // preselection below and the index labels depend on this order.
            for (int i = 0; i < gridBackgroundItems.transform.childCount; i++) {
                var item = gridBackgroundItems.transform.GetChild(i).GetComponent<UISetGuildSymbolBackgroundItemControl>();
                item.SetSpriteName(backgroundList[i]);
            }

            gridBackgroundItems.repositionNow = true;
            // Assigning with = replaces the handler from an earlier open, so reopening the dialog
            // does not stack callbacks.
            gridBackgroundItems.GetComponent<UICenterOnChild>().onCenter = OnGridBackgroundCenterOnChild;

            var shadeList = GuildSymbolMgr.Instance.ShadeSpriteNameList;
            // Same resizing and naming as the background grid, driven by the shade list.
            if (gridShadeItems.transform.childCount > shadeList.Count) {
                while (gridShadeItems.transform.childCount > shadeList.Count) {
                    NGUITools.Destroy(gridShadeItems.transform.GetChild(shadeList.Count).gameObject);
                }
            } else {
                while (gridShadeItems.transform.childCount < shadeList.Count) {
                    NGUITools.AddChild(gridShadeItems.gameObject, shadeItemPrefab);
                }
            }

            for (int i = 0; i < gridShadeItems.transform.childCount; i++) {
                var item = gridShadeItems.transform.GetChild(i).GetComponent<UISetGuildSymbolShadeItemControl>();
                item.SetSpriteName(shadeList[i]);
            }

            gridShadeItems.repositionNow = true;
            gridShadeItems.GetComponent<UICenterOnChild>().onCenter = OnGridShadeCenterOnChild;


            // Same again for the pattern grid.
            var patternList = GuildSymbolMgr.Instance.PatternSpriteNameList;
            if (gridPatternItems.transform.childCount > patternList.Count) {
                while (gridPatternItems.transform.childCount > patternList.Count) {
                    NGUITools.Destroy(gridPatternItems.transform.GetChild(patternList.Count).gameObject);
                }
            } else {
                while (gridPatternItems.transform.childCount < patternList.Count) {
                    NGUITools.AddChild(gridPatternItems.gameObject, patternItemPrefab);
                }
            }

            for (int i = 0; i < gridPatternItems.transform.childCount; i++) {
                var item = gridPatternItems.transform.GetChild(i).GetComponent<UISetGuildSymbolPatternItemControl>();
                item.SetSpriteName(patternList[i]);
            }

            gridPatternItems.repositionNow = true;
            gridPatternItems.GetComponent<UICenterOnChild>().onCenter = OnGridPatternCenterOnChild;

            // IndexOf gives -1 for a name that is not in the list, and Mathf.Max turns that into
            // 0, so an unknown pattern preselects the first item and shows "1/N".
            if (mGuildSymbol != null) {
                backgroundIndex = Mathf.Max(0, backgroundList.IndexOf(mGuildSymbol.background));
                shadeIndex = Mathf.Max(0, shadeList.IndexOf(mGuildSymbol.shade));
                patternIndex = Mathf.Max(0, patternList.IndexOf(mGuildSymbol.pattern));

            }
            // Labels are 1-based: index 2 in a list of 10 shows "3/10".
            labelBackgroundIndex.text = string.Format("{0}/{1}", backgroundIndex + 1, backgroundList.Count);
            labelShadeIndex.text = string.Format("{0}/{1}", shadeIndex + 1, shadeList.Count);
            labelPatternIndex.text = string.Format("{0}/{1}", patternIndex + 1, patternList.Count);

            // The selection is sent from a coroutine after a 0.01 second wait, so it happens at
            // least a frame after the grids were filled and flagged for repositioning.
            StartCoroutine(ScrollSelectedItemToCenter(0.01f, backgroundIndex, shadeIndex, patternIndex));
        }

        /// <summary>
        /// Each list must be non-empty, because index 0 is used even when nothing matched and
        /// GetChild needs a child at that index.
        /// </summary>
        IEnumerator ScrollSelectedItemToCenter(float delay, int backgroundIndex, int shadeIndex, int patternIndex) {
            yield return new WaitForSeconds(delay);

            // SendMessage calls OnClick on every component of the selected child that defines it.
            gridBackgroundItems.transform.GetChild(backgroundIndex).gameObject.SendMessage("OnClick");
            gridShadeItems.transform.GetChild(shadeIndex).gameObject.SendMessage("OnClick");
            gridPatternItems.transform.GetChild(patternIndex).gameObject.SendMessage("OnClick");
        }
        #endregion

        #region EventHandler
        public void OnButtonCloseClick() {
            Close();
        }

        /// <summary>
        /// Static entry point; the symbol becomes the single dialog argument that OnInit reads.
        /// </summary>
        public static void Open(GuildSymbol guildSymbol) {
            UIDialogManager.Instance.OpenDialog("UISetGuildSymbol", true, null, new object[] { guildSymbol });
        }

        public void OnButtonOkClick() {
            // The result is read from the preview sprites, which only the centering callbacks set,
            // so it reflects the item each grid last centered.
            GuildSymbol guildSymbol = new GuildSymbol(spriteBackgroundSymbol.spriteName, spriteShadeSymbol.spriteName, spritePatternSymbol.spriteName);
            // Both dialogs are looked up first, but each receives the symbol only while
            // IsDialogOpen reports it open; either, both or neither may get it.
            UIGuildMain dialogGuildMain = UIDialogManager.Instance.GetDialog("UIGuildMain") as UIGuildMain;
            UIGuildSetting dialogGuildSetting = UIDialogManager.Instance.GetDialog("UIGuildSetting") as UIGuildSetting;
            if (UIDialogManager.Instance.IsDialogOpen("UIGuildMain")) {
                dialogGuildMain.uiCreateMyGuild.SetGuildSymbol(guildSymbol);
            }
            if (UIDialogManager.Instance.IsDialogOpen("UIGuildSetting")) {
                dialogGuildSetting.SetGuildSymbol(guildSymbol);
            }
            Close();
        }

        /// <summary>
        /// Called by the grid's UICenterOnChild with the centered child; copies its sprite into the
        /// preview and derives the label from that name's position in the list.
        /// </summary>
        public void OnGridBackgroundCenterOnChild(GameObject centeredObject) {
            var item = centeredObject.GetComponent<UISetGuildSymbolBackgroundItemControl>();
            spriteBackgroundSymbol.spriteName = item.spriteBackground.spriteName;

            // If names repeat, IndexOf returns the first match, so the label shows the earliest
            // position of that name.
            var index = GuildSymbolMgr.Instance.BackgroundSpriteNameList.IndexOf(spriteBackgroundSymbol.spriteName);
            labelBackgroundIndex.text = string.Format("{0}/{1}", index + 1, GuildSymbolMgr.Instance.BackgroundSpriteNameList.Count);
        }

        /// <summary>
        /// Same as the background handler, for the shade layer.
        /// </summary>
        public void OnGridShadeCenterOnChild(GameObject centeredObject) {
            var item = centeredObject.GetComponent<UISetGuildSymbolShadeItemControl>();
            spriteShadeSymbol.spriteName = item.spriteBackground.spriteName;
            var index = GuildSymbolMgr.Instance.ShadeSpriteNameList.IndexOf(spriteShadeSymbol.spriteName);
            labelShadeIndex.text = string.Format("{0}/{1}", index + 1, GuildSymbolMgr.Instance.ShadeSpriteNameList.Count);
        }

        /// <summary>
        /// Same as the background handler, for the pattern layer.
        /// </summary>
        public void OnGridPatternCenterOnChild(GameObject centeredObject) {
            var item = centeredObject.GetComponent<UISetGuildSymbolPatternItemControl>();
            spritePatternSymbol.spriteName = item.spriteBackground.spriteName;
            var index = GuildSymbolMgr.Instance.PatternSpriteNameList.IndexOf(spritePatternSymbol.spriteName);
            labelPatternIndex.text = string.Format("{0}/{1}", index + 1, GuildSymbolMgr.Instance.PatternSpriteNameList.Count);
        }
        #endregion
    }

}
