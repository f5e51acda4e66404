/*
 * Builds server connection settings from a decoded Hashtable: gateway address and port, plus the
 * host and port used to check for asset-bundle updates.
 */
using UnityEngine;
using System.Collections;
namespace Telnenex.SailCraft.Utils
{
	public class ServerEnvInfo
	{
		public string gatewayIPAddress;

		public int gatewayPort;

		public string assetBundleCheckUpdateHost;

		public int assetBundleCheckUpdatePort;

		/// <summary>
		/// Key strings must match those in the source table exactly; values come through the Utils
		/// loaders.
		/// </summary>
		public static ServerEnvInfo Parse(Hashtable hashtable)
		{
			ServerEnvInfo serverEnvInfo = new ServerEnvInfo();
			serverEnvInfo.gatewayIPAddress = Utils.LoadString(hashtable, "gateway_ip");
			serverEnvInfo.gatewayPort = Utils.LoadInt(hashtable, "gateway_port");
			serverEnvInfo.assetBundleCheckUpdateHost = Utils.LoadString(hashtable, "asset_bundle_check_update_host");
			serverEnvInfo.assetBundleCheckUpdatePort = Utils.LoadInt(hashtable, "asset_bundle_check_update_port");
			return serverEnvInfo;
		}
	}
}
