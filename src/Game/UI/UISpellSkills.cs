/*
 * Shows the local player's spell skills in a recycled scroll view. Awake registers the item
 * initializer. Opening the dialog and every skill update rebuild the view with the current list
 * count. Each visible item is refreshed with its SpellSkillItem and a callback. Closing or
 * pressing back also closes UIPopMessage.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.UI.Dialog;
    using Telnenex.SailCraft.Game.UI.UIScrollItems;
    using Telnenex.SailCraft.Skill;
    using Telnenex.SailCraft.Sound;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class UISpellSkills : UIDialog
    {
        public const string UI_NAME = "UISpellSkills";
        public UISuperScrollViewImpl spellSkillSuperScrollView;

        public override void OnDialogClose()
        {
            // The pop message is closed first, so it does not stay on screen after this dialog is
            // gone.
            UIPopMessage.Close();
            base.OnDialogClose();
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            List<SpellSkillItem> spellSkillList = ShareData.Instance.LocalPlayer.SpellSkill.SpellSkillList;
            this.spellSkillSuperScrollView.RefreshScrollView(spellSkillList.Count, true);
        }

        private void InitSpellSkillsScrollViewItem(GameObject go, int finalIndex)
        {
            // The player's skill data and the index are both checked before use, so an item whose
            // index falls outside the list is left unrefreshed.
            if (ShareData.Instance.LocalPlayer.SpellSkill != null)
            {
                List<SpellSkillItem> spellSkillList = ShareData.Instance.LocalPlayer.SpellSkill.SpellSkillList;
                if ((finalIndex >= 0) && (finalIndex < spellSkillList.Count))
                {
                    UIScrollItem_SpellSkill component = go.GetComponent<UIScrollItem_SpellSkill>();
                    // OnSpellSkillUpdate is passed in, so an operation on any item rebuilds the
                    // whole view from the updated list.
                    component.Refresh(spellSkillList[finalIndex], new SpellSkillData.RequestSpellSkillOperationCallback(this.OnSpellSkillUpdate));
                }
            }
        }

        protected override void OnBackPressed()
        {
            UIPopMessage.Close();
            this.Close();
        }

        private void OnSpellSkillUpdate()
        {
            List<SpellSkillItem> spellSkillList = ShareData.Instance.LocalPlayer.SpellSkill.SpellSkillList;
            this.spellSkillSuperScrollView.RefreshScrollView(spellSkillList.Count, true);
        }

        public void OnButtonCloseClick()
        {
            this.Close();
        }

        private void Awake()
        {
            // Registered in Awake so the initializer is set before OnDialogOpen first refreshes
            // the scroll view.
            this.spellSkillSuperScrollView._onInitializeItemDelegate = new UISuperScrollViewImpl.OnItemDelegate(this.InitSpellSkillsScrollViewItem);
        }
    }
}
