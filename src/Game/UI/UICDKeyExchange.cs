/*
 * Runs a dialog holding an input field and a hint label; opening it clears the input before the
 * base dialog opens, and the close button closes the dialog.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.UI
{
    // CDKEY兑换界面
    public class UICDKeyExchange : UIDialog
    {
        public UIInput inputExchangeHint;
        public UILabel labelExchangeHint;

        #region override
        public override void OnDialogOpen()
        {
            // reset
            inputExchangeHint.value = string.Empty;

            base.OnDialogOpen();
        }

        #endregion

        public void OnExchangeInputSubmit()
        {
        }

        public void OnButtonExchangeClick()
        {
        }

        public void OnButtonCloseClick()
        {
            Close();
        }
    }
}
