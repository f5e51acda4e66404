using UnityEngine;

namespace Telnenex.SailCraft.UQPayUtils
{
    /// <summary>
    /// Abstract facade over the platform SDK for login, payment, tracking and customer service.
    /// Callers reach it only through Instance.
    /// </summary>
    public abstract class IUQPay
    {
        private static IUQPay mInstance = null;

        public static IUQPay Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // Created lazily on first access, and always as UQPayAndroid, whatever
                    // platform is running.
                    mInstance = new UQPayAndroid();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// SDK初始化
        /// </summary>
        /// <param name="debug">是否为debug模式</param>
		/// <param name="logEnable">是否输出log</param>
        public abstract void Init(bool debug = false, bool logEnable = false, params string[] productIds);

        /// <summary>
        /// 提升登陆/支付/分享成功率
        /// </summary>
        public abstract void InitChannelInfo();

        /// <summary>
        /// 登录
        /// </summary>
        public abstract void Login();

        public abstract void LoginGooglePlus();

        public abstract void ReplaceGPUqUserId2GSUqUserId();

        /// <summary>
        /// 通过设备号直接登录,使用此种登陆方式需要确定游戏己授权读取手机信息
        /// 登录回调中具体返回方式与Login方法相同
        /// </summary>
        public abstract void LoginByDeviceToken();

        /// <summary>
        /// 当账号被封,又没有绑定第三方账号的情况下可以换设备进行绑定(只替换当前设备登录的misc类型的账号,不绑定第三方账号的不可替换)
        /// </summary>
        public abstract void ReplaceDeviceToken();

        /// <summary>
        /// 绑定第三方账号到GameSDK平台账号
        /// </summary>
        public abstract void BindThirdParty();

        /// <summary>
        /// 登出
        /// </summary>
        public abstract void Logout();

        /// <summary>
        /// Google Play Billing需要实时获取当前登陆的Google Play账号绑定的google play上的商品价格（每个账号、区域对不同商品的可能价格不同）
        /// 在这里获取google play上的商品价格
        /// </summary>
        public abstract void GetGooglePrice(string[] goodsIdArray);

        /// <summary>
        /// 进行一次支付
        /// </summary>
        public abstract void Pay(string userId, string productId, string productDesc, string productName, string markMsg, double amount);

		/// <summary>
		/// 设置服务器通知请求地址
		/// </summary>
		/// <param name="notifyUrl">付款完成通知地址</param>
		public abstract void SetNotifyUrl(string notifyUrl);


        public abstract void AntiAddiction(string userId);

        /// <summary>
        /// 获取默认币种.
        /// </summary>
        public abstract int GetDefaultCurrency();

        /// <summary>
        /// 渠道订单统计
        /// </summary>
        public abstract void TrackEvent(int tag, string productId, double price, string currency, string itemName, int itemNum);


        /// <summary>
        /// 角色数据更新
        /// </summary>
        public abstract void SubmitChannelData(int tag, string roleId, string roleName, string roleLevel, string zoneId, string zoneName, string balance, string partyName, string vipLevel, string roleCreateTime);


        /// <summary>
        /// 在线客服
        /// </summary>
        public abstract void OpenCS();

        /// <summary>
        /// 玩家FAQs页面
        /// </summary>
        public abstract void OpenFAQs();

        /// <summary>
        /// 玩家人工客服请求
        /// </summary>
        public abstract void OpenArtificialCS();
    }
}
