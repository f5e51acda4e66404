/*
 * Implements the interface for iOS with bodies that have no effect: each void method returns
 * without doing anything, and GetDefaultCurrency returns 0. The three public support-screen
 * methods forward to a private OpenCS overload with provider 1 and helpWay 1, 3 or 2. That
 * overload is itself empty, so no call here reaches native code or sends a message.
 */
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.UQPayUtils
{
    public class UQPayIOS : IUQPay
    {
        bool mIsSetServerId = false;

        public UQPayIOS() : base()
        {

        }

        /// <summary>
        /// Unlike the editor adapter, Init posts no OnUQPayInit notification, so anything waiting
        /// for it is not signalled on iOS.
        /// </summary>
        public override void Init(bool debug = false, bool logEnabled = false, params string[] productIds)
        {

        }

        public override void Login()
        {

        }

        public override void LoginGooglePlus()
        {
        }

        public override void InitChannelInfo()
        {
        }

        public override void Logout()
        {

        }

        public override void SubmitChannelData(int tag, string roleId, string roleName, string roleLevel, string zoneId, string zoneName,
                                               string balance, string partyName, string vipLevel, string roleCreateTime)
        {

        }

        public override void GetGooglePrice(string[] goodsIdArray)
        {
        }

        public override void Pay(string userId, string productId, string productDesc, string productName, string markMsg, double amount)
        {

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
            OpenCS(1, 1, string.Empty, string.Empty);
        }

        public override void OpenFAQs()
        {
            OpenCS(1, 3, string.Empty, string.Empty);
        }

        public override void OpenArtificialCS()
        {
            OpenCS(1, 2, string.Empty, string.Empty);
        }

        private void OpenCS(int provider, int helpWay, string faqPublishId="", string sectionPublishId="")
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
