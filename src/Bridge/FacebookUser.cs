/*
 * Declares a user type that inherits from ThirdPartyFriend and adds no members of its own.
 */
namespace Telnenex.SailCraft.Bridge
{
    public class FacebookUser : ThirdParty.ThirdPartyFriend
    {
    }

}
