// Stand-in for the Unity engine: Social (there is no game-centre service: the local user is not signed in)
namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get { return NotSignedIn.Instance; } }

        sealed class NotSignedIn : SocialPlatforms.ILocalUser
        {
            internal static readonly NotSignedIn Instance = new NotSignedIn();
            public string id { get { return ""; } }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }
}
