/*
 * Declares ShipViewMgr, which derives from VO parameterized by itself and adds nothing beyond an
 * empty public constructor.
 */
using UnityEngine;

using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Base;


namespace Telnenex.SailCraft.Game.Ships
{
    public class ShipViewMgr : VO<ShipViewMgr>
    {
        public ShipViewMgr()
        {

        }
    }
}
