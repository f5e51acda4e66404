/*
 * Wraps the Facebook Unity SDK behind one shared instance: SDK start-up, login and token refresh,
 * paged friend loading, profile pictures, invites, link sharing and analytics events. Each
 * asynchronous request stores the caller's success and failure delegates in fields, and the
 * matching private callback reads them when the SDK answers, so a new request of the same kind
 * replaces the delegates of one still pending. Login and refresh both fill one cached current
 * user, which later calls return at once while the SDK still reports a session. Friends pile up in
 * a single list across pages until the last page fires the success delegate.
 */
namespace Telnenex.SailCraft.Bridge
{
    using Facebook.Unity;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.UICommon;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class FacebookUtils
    {
        /// <summary>
        /// Holds the single instance that Instance creates on first read; the private constructor
        /// leaves that property as the only way to get one.
        /// </summary>
        private static FacebookUtils mInstance;
        /// <summary>
        /// Collects friends across every page of one request; GetFriendList clears it,
        /// RequestNextPage does not, and both FriendList and the success delegate hand out this
        /// same list object.
        /// </summary>
        private List<FacebookUser> mFriendList = new List<FacebookUser>();
        /// <summary>
        /// Null until the first successful login or refresh; after that the same object is reused
        /// and its fields overwritten.
        /// </summary>
        private FacebookUser mCurrentUser;
        /// <summary>
        /// These pairs hold the delegates of the latest refresh, login and friend request; each is
        /// read only by its matching callback, and a null entry means that outcome is ignored.
        /// </summary>
        private UserDelegate mOnRefreshLoginSuccess;
        private VoidDelegate mOnRefreshLoginFailed;
        private UserDelegate mOnLoginSuccess;
        private VoidDelegate mOnLoginFailed;
        private FriendDelegate mOnRequestFriendSuccess;
        private VoidDelegate mOnRqquestFriendFailed;

        private FacebookUtils()
        {
        }

        /// <summary>
        /// Starts a fresh fetch: the list is emptied and delegates stored before the request, since
        /// FriendListCallback reads them and may chain further pages before either fires.
        /// </summary>
        public void GetFriendList(FriendDelegate onSuccess, VoidDelegate onFailed)
        {
            this.mOnRequestFriendSuccess = onSuccess;
            this.mOnRqquestFriendFailed = onFailed;
            this.mFriendList.Clear();
            // At most 30 friends per page; RequestNextPage sends the same limit.
            Dictionary<string, string> dictionary = new Dictionary<string, string> {
                { 
                    "limit",
                    "30"
                }
            };
            FB.API("/me/friends", Facebook.Unity.HttpMethod.GET, new FacebookDelegate<IGraphResult>(this.FriendListCallback), dictionary);
        }

        /// <summary>
        /// Fetches a large picture for the given id; callback runs even on error, then with a null
        /// texture, so the caller can still match the reply to facebookId.
        /// </summary>
        public void GetProtrait(string facebookId, Action<UITextureOnline.TextureType, string, Texture2D> callback)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            FB.API(string.Format("/{0}/picture?type=large", facebookId), Facebook.Unity.HttpMethod.GET, delegate (IGraphResult result) {
                Texture2D texture = null;
                if (string.IsNullOrEmpty(result.Error))
                {
                    texture = result.Texture;
                }
                if (callback != null)
                {
                    callback(UITextureOnline.TextureType.Facebook, facebookId, texture);
                }
            }, dictionary);
        }

        /// <summary>
        /// When the SDK is already up, InitCallback never runs, so ActivateApp is called here
        /// directly to still record the activation.
        /// </summary>
        public void Init()
        {
            if (!FB.IsInitialized)
            {
                FB.Init(new InitDelegate(this.InitCallback), new HideUnityDelegate(this.OnHideUnity), null);
            }
            else
            {
                AppLogger.Info("Facebook is already initialized", new object[0]);
                FB.ActivateApp();
            }
        }

        /// <summary>
        /// FB.Init calls back on failure too, so IsInitialized is checked again before activating.
        /// </summary>
        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                AppLogger.Info("Facebook init success.", new object[0]);
                FB.ActivateApp();
            }
            else
            {
                AppLogger.Warn("Failed to Initialize the Facebook SDK", new object[0]);
            }
        }

        /// <summary>
        /// Opens the mobile app invite with no preview image and only logs the raw result; nothing
        /// reaches the caller. ShareLink below works the same way.
        /// </summary>
        public static void Invite()
        {
            FB.Mobile.AppInvite(new Uri("https://www.sailgame.example/sailcraft_invite_from_facebook.html?id=65534"), null, delegate (IAppInviteResult result) {
                AppLogger.Info(result.RawResult, new object[0]);
            });
        }

        /// <summary>
        /// Appends one FacebookUser per entry of the data array without clearing the list, so
        /// successive pages add up; FriendListCallback calls it only when a data key exists.
        /// </summary>
        public void LoadFriends(IGraphResult result)
        {
            List<object> list = result.ResultDictionary["data"] as List<object>;
            foreach (object obj2 in list)
            {
                Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
                FacebookUser item = new FacebookUser();
                dictionary.TryGetValue<string>("id", ref item.bindId);
                dictionary.TryGetValue<string>("name", ref item.bindName);
                this.mFriendList.Add(item);
            }
        }

        /// <summary>
        /// With a session and a cached user, returns that user without contacting Facebook;
        /// otherwise stores the delegates and requests profile, email and friends read permissions,
        /// leaving AuthCallback to report the outcome.
        /// </summary>
        public void Login(UserDelegate onSuccess, VoidDelegate onFailed = null)
        {
            if (FB.IsLoggedIn && (this.mCurrentUser != null))
            {
                if (onSuccess != null)
                {
                    onSuccess(this.mCurrentUser);
                }
            }
            else
            {
                this.mOnLoginSuccess = onSuccess;
                this.mOnLoginFailed = onFailed;
                List<string> permissions = new List<string> { 
                    "public_profile",
                    "email",
                    "user_friends"
                };
                FB.LogInWithReadPermissions(permissions, new FacebookDelegate<ILoginResult>(this.AuthCallback));
            }
        }

        /// <summary>
        /// Leaves mCurrentUser set, but Login and RefreshLogin ignore it until FB.IsLoggedIn is
        /// true again.
        /// </summary>
        public void Logout()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }

        /// <summary>
        /// These event hooks log fixed app-event names with no value or parameters.
        /// </summary>
        public void OnCreateRole()
        {
            FB.LogAppEvent("rolecreated", null, null);
        }

        public void OnGuildFinished()
        {
            FB.LogAppEvent("tutorial_complete", null, null);
        }

        private void OnHideUnity(bool isGameShown)
        {
        }

        public void OnLogin()
        {
            FB.LogAppEvent("login", null, null);
        }

        /// <summary>
        /// The name carries the local player's level, so level 12 logs "level_12".
        /// </summary>
        public void OnPlayerLevelUp()
        {
            FB.LogAppEvent(string.Format("level_{0}", ShareData.Instance.LocalPlayer.Level), null, null);
        }

        /// <summary>
        /// Sends the amount widened to double and the currency as parameters; productName is not
        /// sent.
        /// </summary>
        public void OnPurchased(string productName, float amount, string currency)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> {
                { 
                    "amount",
                    Convert.ToDouble(amount)
                },
                { 
                    "currency",
                    currency
                }
            };
            FB.LogAppEvent("pay", null, parameters);
        }

        /// <summary>
        /// Same short-circuit as Login, but otherwise refreshes the existing access token instead
        /// of showing a login dialog.
        /// </summary>
        public void RefreshLogin(UserDelegate onSuccess, VoidDelegate onFailed = null)
        {
            if (FB.IsLoggedIn && (this.mCurrentUser != null))
            {
                if (onSuccess != null)
                {
                    onSuccess(this.mCurrentUser);
                }
            }
            else
            {
                this.mOnRefreshLoginSuccess = onSuccess;
                this.mOnRefreshLoginFailed = onFailed;
                FB.Mobile.RefreshCurrentAccessToken(new FacebookDelegate<IAccessTokenRefreshResult>(this.RefreshCallback));
            }
        }

        /// <summary>
        /// Requests the page after nextPageCursor and routes the reply back to FriendListCallback,
        /// which closes the paging loop.
        /// </summary>
        public void RequestNextPage(string nextPageCursor)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string> {
                { 
                    "limit",
                    "30"
                },
                { 
                    "after",
                    nextPageCursor
                }
            };
            FB.API("/me/friends", Facebook.Unity.HttpMethod.GET, new FacebookDelegate<IGraphResult>(this.FriendListCallback), dictionary);
        }

        public static void ShareLink()
        {
            FB.ShareLink(new Uri("https://www.sailgame.example/sailcraft_invite_from_facebook.html"), "SailCraft", "The NBest Game,hahahahaha", null, delegate (IShareResult result) {
                AppLogger.Info(result.RawResult, new object[0]);
            });
        }

        /// <summary>
        /// Each successful page is added; if paging has a next link the after cursor is requested,
        /// and only when no next link or no paging block remains does the success delegate get the
        /// whole list. For 70 friends that is three requests: 30, 30, then 10 with no next link. An
        /// error on any page calls the failure delegate, leaving earlier pages in mFriendList.
        /// </summary>
        private void FriendListCallback(IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                if (result.ResultDictionary.ContainsKey("data"))
                {
                    this.LoadFriends(result);
                }
                if (result.ResultDictionary.ContainsKey("paging"))
                {
                    Dictionary<string, object> dictionary = result.ResultDictionary["paging"] as Dictionary<string, object>;
                    // The presence of "next" alone decides whether to continue; the cursor itself
                    // is read from cursors.after.
                    if (dictionary.ContainsKey("next"))
                    {
                        Dictionary<string, object> dictionary2 = dictionary["cursors"] as Dictionary<string, object>;
                        string nextPageCursor = dictionary2["after"] as string;
                        this.RequestNextPage(nextPageCursor);
                    }
                    else if (this.mOnRequestFriendSuccess != null)
                    {
                        this.mOnRequestFriendSuccess(this.mFriendList);
                    }
                }
                else if (this.mOnRequestFriendSuccess != null)
                {
                    this.mOnRequestFriendSuccess(this.mFriendList);
                }
            }
            else if (this.mOnRqquestFriendFailed != null)
            {
                this.mOnRqquestFriendFailed();
            }
        }

        private void AuthCallback(ILoginResult result)
        {
            // Success is judged by FB.IsLoggedIn rather than the result's own fields; the id comes
            // from user_id and the name is blanked, as no name is fetched here.
            if (FB.IsLoggedIn)
            {
                AccessToken currentAccessToken = AccessToken.CurrentAccessToken;
                if (this.mCurrentUser == null)
                {
                    this.mCurrentUser = new FacebookUser();
                }
                this.mCurrentUser.bindId = result.ResultDictionary["user_id"] as string;
                this.mCurrentUser.bindName = string.Empty;
                if (this.mOnLoginSuccess != null)
                {
                    this.mOnLoginSuccess(this.mCurrentUser);
                }
            }
            else if (this.mOnLoginFailed != null)
            {
                this.mOnLoginFailed();
            }
        }

        private void RefreshCallback(IAccessTokenRefreshResult result)
        {
            // Success needs both a session and a user_id in the result; either missing falls
            // through to the failure delegate, possibly after a user object was created.
            if (FB.IsLoggedIn)
            {
                if (this.mCurrentUser == null)
                {
                    this.mCurrentUser = new FacebookUser();
                }
                if ((result.ResultDictionary != null) && result.ResultDictionary.ContainsKey("user_id"))
                {
                    this.mCurrentUser.bindId = result.ResultDictionary["user_id"] as string;
                    this.mCurrentUser.bindName = string.Empty;
                    if (this.mOnRefreshLoginSuccess != null)
                    {
                        this.mOnRefreshLoginSuccess(this.mCurrentUser);
                    }
                    return;
                }
            }
            if (this.mOnRefreshLoginFailed != null)
            {
                this.mOnRefreshLoginFailed();
            }
        }

        public FacebookUser CurrentUser
        {
            get
            {
                return this.mCurrentUser;
            }
        }

        public List<FacebookUser> FriendList
        {
            get
            {
                return this.mFriendList;
            }
        }

        public static FacebookUtils Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new FacebookUtils();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Receives mFriendList itself once the last page has loaded.
        /// </summary>
        public delegate void FriendDelegate(List<FacebookUser> friendList);

        public delegate void TextureDelegate(Texture2D texture);

        public delegate void UserDelegate(FacebookUser user);

        public delegate void VoidDelegate();
    }
}
