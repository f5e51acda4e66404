using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game
{
	/// <summary>
	/// Binds the player's Facebook account to the game account: a Facebook login, then the game
	/// server's bind request under the bind type "facebook". A login that fails or is cancelled
	/// ends in the failure callback.
	/// </summary>
	public static class FaceBookBinding
	{
		public const string BIND_TYPE_FACEBOOK = "facebook";

		public static void Init()
		{
			FacebookUtils.Instance.Init();
		}

		/// <summary>
		/// After a successful bind the Facebook friend list is sent to the server as well.
		/// </summary>
		public static void BindFacebook(Action onSuccess, Action onFailed)
		{
			FacebookUtils.Instance.Login(delegate (FacebookUser user) {
				global::ThirdParty.ThirdPartyData.Instance.RequestBindThirdParty(BIND_TYPE_FACEBOOK, user.bindId, user.bindName, delegate (EnumBindThirdPartyResult result) {
					if (result == EnumBindThirdPartyResult.Success)
					{
						Invoke(onSuccess);
						RefreshFacebookFriendList();
					}
					else
					{
						Invoke(onFailed);
					}
				});
			}, delegate {
				Invoke(onFailed);
			});
		}

		/// <summary>
		/// Without a bound Facebook account this fails at once. A successful unbind also logs out
		/// of Facebook.
		/// </summary>
		public static void UnBindFacebook(Action onSuccess, Action onFailed)
		{
			if (!ShareData.Instance.LocalPlayer.HasBindFacebook)
			{
				Invoke(onFailed);
				return;
			}

			global::ThirdParty.ThirdPartyData.Instance.RequestUnbindThirdParty(BIND_TYPE_FACEBOOK, delegate (EnumBindThirdPartyResult result) {
				if (result == EnumBindThirdPartyResult.Success)
				{
					FacebookUtils.Instance.Logout();
					Invoke(onSuccess);
				}
				else
				{
					Invoke(onFailed);
				}
			});
		}

		/// <summary>
		/// Sends the Facebook friends of a bound account to the server; does nothing when no
		/// Facebook account is bound or the Facebook login cannot be refreshed.
		/// </summary>
		public static void RefreshFacebookFriendList()
		{
			if (!ShareData.Instance.LocalPlayer.HasBindFacebook)
			{
				return;
			}

			FacebookUtils.Instance.RefreshLogin(delegate (FacebookUser user) {
				FacebookUtils.Instance.GetFriendList(delegate (List<FacebookUser> friendList) {
					global::ThirdParty.ThirdPartyData.Instance.SyncFriendList(BIND_TYPE_FACEBOOK, new List<global::ThirdParty.ThirdPartyFriend>(friendList.ToArray()), null, null);
				}, null);
			}, null);
		}

		private static void Invoke(Action action)
		{
			if (action != null)
			{
				action();
			}
		}
	}
}
