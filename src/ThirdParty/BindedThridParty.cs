using System.Collections;
using UnityEngine;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Utils;
using Utils = Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UQPayUtils;
#if FACEBOOK
using Facebook.Unity;
#endif

namespace ThirdParty
{
    public class BindedThridParty
    {
        public string bindType;
        public string bindId;
        public string bindName;

        public void Parse(Hashtable data)
        {
            bindId = Utils.Utils.LoadString(data, "id");
            bindName = Utils.Utils.LoadString(data, "name");
            bindType = Utils.Utils.LoadString(data, "bindtype");
        }

    }
    
    public class ThirdPartyFriend
    {
        public string bindType;
        public string bindId;
        public string bindName;
    }

}
