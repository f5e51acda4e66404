/*
 * Connects Unity scripts with native purchase code and the device token: the single scene
 * component stores the callbacks passed to RequestProducts and BuyProduct, and its private
 * handlers pass native results to them. QueryPrice reads one product's price entry from a
 * Hashtable.
 */
using System.Collections;
using UnityEngine;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Bridge
{
    public class NativeBridge:MonoBehaviour
    {
        static bool bInit = false;
        VoidDelegateString _requestProducts = null;
        VoidDelegateString _buyProductCb = null;

        static NativeBridge _instance = null;

        public static NativeBridge Instance
        {
            get
            {
                return _instance;
            }
        }


        void Awake()
        {
            // Each Awake overwrites the static reference, so with two instances the last one to
            // awaken wins; Instance is null until one has awakened.
            _instance = this;
        }

        /// <summary>
        /// Private handlers like this one can be reached through Unity's by-name messaging such as
        /// SendMessage; the token is stored in PlayerPrefs and saved at once.
        /// </summary>
        void SetDeviceToken(string token)
        {
            LoggerSingleton<AppLogger>.Info("SetDeviceToken token message is "+ token);

            PlayerPrefs.SetString("device_token", token);
            PlayerPrefs.Save();
        }

        public static void InitIAPDelegate(string appId)
        {
            if (!bInit)
            {
                bInit = true;
            }
        }

        static void RequstProductInfo(string s)
        {

        }


        static void BuyProduct(string s)
        {
            using (AndroidJavaClass cls = new AndroidJavaClass("com.RSG.AndroidPlugin.AndroidPlugin"))
            {
                cls.CallStatic<int>("MessageFromUnity","test");
            }
        }


        /// <summary>
        /// Passes the raw product list string to the latest RequestProducts callback; with none
        /// stored, it is only logged.
        /// </summary>
        void ShowProducts(string productslist)
        {
            LoggerSingleton<AppLogger>.Info("iap list:" + productslist);
            if (_requestProducts != null)
            {
                _requestProducts(productslist);
            }
        }

        void ProvideContent(string transaction)
        {
            LoggerSingleton<AppLogger>.Info("iap transaction:" + transaction);
            if (_buyProductCb != null)
            {
                _buyProductCb(transaction);
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        public void RequestProducts(string product_keys, VoidDelegateString cb)
        {
            // Only one callback is held, so a second request replaces the first one's callback.
            _requestProducts = cb;
            RequstProductInfo(product_keys);
        }

        public void BuyProduct(string product, VoidDelegateString cb)
        {
            _buyProductCb = cb;
            // Resolves to the static one-argument BuyProduct, not to this overload.
            BuyProduct(product);
        }

    }

    public class QueryPrice
    {
        public string productId;
        public string price;
        public string priceNumber;
        public string title;
        public string description;

        public void Parse(Hashtable tb)
        {
            productId = Utils.Utils.LoadString(tb, "productId");
            price = Utils.Utils.LoadString(tb, "price");
            title = Utils.Utils.LoadString(tb, "title");
            description = Utils.Utils.LoadString(tb, "description");
            long v = Utils.Utils.LoadLong(tb, "price_amount_micros");
            // Micros are divided by a million as a float, and "####.##" keeps up to two decimals
            // and drops a leading zero, so 4990000 gives "4.99" and 990000 gives ".99".
            priceNumber = string.Format("{0:####.##}", v / 1000000.0f);
        }
    }
}
