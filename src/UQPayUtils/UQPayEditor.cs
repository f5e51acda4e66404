/*
 * Stands in for the payment SDK in the Unity editor. No native code is called; the few methods
 * that act either post the init success notification or send a fixed response message to
 * UQPay.Instance. Login and LoginGooglePlus build a JSON payload with ret 0 and a data object of
 * userId, token, region, extInfo, channelId and channelAction. Pay always reports failure, and
 * every other method does nothing or returns 0.
 */
using Telnenex.SailCraft.Notification;
using UnityEngine;

namespace Telnenex.SailCraft.UQPayUtils
{
    public class UQPayEditor : IUQPay
    {
        public UQPayEditor()
        {
        }

        public override void Init(bool debug, bool logEnabled, params string[] productIds)
        {
            // Posts success at once, so code waiting for OnUQPayInit proceeds without any
            // configuration being applied.
            NotificationCenter.GetInstance().PostNotification("OnUQPayInit",true);
        }

        public override void Login()
        {
            // Doubled braces are escapes in string.Format and come out as single braces, producing
            // a JSON object; channelId is inserted unquoted, as a number.
            string param = string.Format("{{\"ret\":0, \"data\":{{\"userId\":\"{0}\", \"token\":\"{1}\", \"region\":\"{2}\", \"extInfo\":\"{3}\", \"channelId\":{4}, \"channelAction\":\"{5}\"}}}}",
                                         "1001b4:c3f696d6f9355610060371710", "abc01b4:ce:f6:96:d6:f9355610060371710", "null", "_#b4:ce:f6:96:d6:f9355610060371710", 10000, "test");
            UQPay.Instance.SendMessage("OnLogin", param);
        }

        public override void LoginGooglePlus()
        {
			// Same payload shape as Login, but userId is the device id from NetonUtils, channelId
			// is 0 and channelAction is "UQ".
			string param = string.Format("{{\"ret\":0, \"data\":{{\"userId\":\"{0}\", \"token\":\"{1}\", \"region\":\"{2}\", \"extInfo\":\"{3}\", \"channelId\":{4}, \"channelAction\":\"{5}\"}}}}",
						MELVITIA.Neton.NetonUtils.GetDeviceId(), "c04ddd24bca745a1c0e9279f5bb86d81", "null", "_#b4:ce:f6:96:d6:f9355610060371710", 0, "UQ");
            UQPay.Instance.SendMessage("OnLogin", param);
        }

        public override void InitChannelInfo()
        {

        }

        public override void Logout()
        {
            UQPay.Instance.SendMessage("OnLogOut", "0");
        }

        public override void SubmitChannelData(int tag, string roleId, string roleName, string roleLevel, string zoneId, string zoneName, 
                                               string balance, string partyName, string vipLevel, string roleCreateTime)
        {
        }

        public override void GetGooglePrice(string[] goodsIdArray)
        {
            LoggerSingleton<AppLogger>.Info("Editor GetGooglePrice.");
        }

        public override void Pay(string userId, string productId, string productDesc, string productName, string markMsg, double amount)
        {
            // Every editor purchase is reported as failed with an empty payload; no purchase
            // succeeds here.
            UQPay.Instance.SendMessage("OnPayFailed", string.Empty);
        }

        public override void AntiAddiction(string userId)
        {

        }

        public override int GetDefaultCurrency()
        {
            return 0;
        }
        
        public override void TrackEvent(int tag, string productId, double price, string currency, string itemName, int itemNum)
        {

        }

        public override void SetNotifyUrl(string notifyUrl)
        {
        }

        public override void OpenCS()
        {

        }

        public override void OpenFAQs()
        {

        }

        public override void OpenArtificialCS()
        {

        }

        public override void LoginByDeviceToken()
        {
        }

        public override void BindThirdParty()
        {
        }

        public override void ReplaceDeviceToken()
        {
        }

        public override void ReplaceGPUqUserId2GSUqUserId()
        {
        }
    }
}
