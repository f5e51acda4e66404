/*
 * Maps a button's sprite name to a UIGuild.GuildRelateButtonType and passes that type to UIGuild
 * when the button is clicked. Until SetData picks a match, clicks use the default Member type.
 */
using UnityEngine;
using MELVITIA.Neton;
using System;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIGuildRelateButton : MonoBehaviour
    {
        public UIButton button;
        /// <summary>
        /// Defaults to Member; an unrecognised name in SetData leaves the previous value in place.
        /// </summary>
        UIGuild.GuildRelateButtonType buttonType = UIGuild.GuildRelateButtonType.Member;

        public void SetData (string buttonName)
        {
            // The sprite is applied even when the name matches none of the four known buttons.
            button.normalSprite = buttonName;

            if(string.Equals (buttonName, "btn_guild_member"))
            {
                buttonType = UIGuild.GuildRelateButtonType.Member;
            }
            else if(string.Equals (buttonName, "btn_guild_setting"))
            {
                buttonType = UIGuild.GuildRelateButtonType.Setting;
            }
            else if (string.Equals (buttonName, "btn_search_guild"))
            {
                buttonType = UIGuild.GuildRelateButtonType.Search;
            }
            else if(string.Equals (buttonName, "btn_exit_guild"))
            {
                buttonType = UIGuild.GuildRelateButtonType.Exit;
            }
        }

        public void OnItemClick()
        {
            // Forwards the type chosen by SetData to the shared UIGuild instance, which must exist
            // when the click arrives.
            UIGuild.Instance.OnGuildRelateButtonClick (buttonType);
        }
    }
}
