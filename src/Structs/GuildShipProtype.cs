/*
 * Guild ship level data with no fields of its own; all of its values come from the function ship
 * loader.
 */
using System;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class GuildShipProtype:FunctionShipBaseProtype
    {
        public GuildShipProtype()
        {
        }
    }
}
