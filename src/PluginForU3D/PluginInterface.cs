/*
 * MonoBehaviour that turns text messages from the plugin into NotificationCenter posts and records
 * which quick action the app was launched with. Awake stores the instance and subscribes to the
 * LaunchWithQuickAction notification, and OnDestroy and OnApplicationQuit unsubscribe from it. The
 * chosen action is kept in the static quickActionType.
 */
using UnityEngine;
using System;

using Telnenex.SailCraft.Notification;

namespace Telnenex.SailCraft.PluginForU3D
{
    public class PluginInterface : MonoBehaviour
    {
        public enum EQuickActionType
        {
            eCollectCoin,
            eCollectDiamond,
            eFightOffline,
            eFightOnline,
            eNone,
        }

        /// <summary>
        /// Being static, this value outlives the component. It stays eNone until a recognised
        /// action string arrives.
        /// </summary>
        public static EQuickActionType quickActionType = EQuickActionType.eNone;


        public delegate void IAPDelegate(string transcation);

        private IAPDelegate iapDelegate;
        private IntPtr clsPtr = IntPtr.Zero;
        private IntPtr objPtr = IntPtr.Zero;	

        private static PluginInterface _instance;

        public static PluginInterface Instance
        {
            get
            {
                return _instance;
            }
        }



        private static bool bInit = false;

        void Awake()
        {
            // Each Awake overwrites the stored instance, so if there are several copies, Instance
            // refers to the one that woke last.
            _instance = this;

            NotificationCenter.GetInstance().AddObsever("LaunchWithQuickAction", OnLaunckWithQuickAction);
        }

        void OnDestroy()
        {
            NotificationCenter.GetInstance().RemoveObsever("LaunchWithQuickAction", OnLaunckWithQuickAction);
        }

        void OnApplicationQuit()
        {
            NotificationCenter.GetInstance().RemoveObsever("LaunchWithQuickAction", OnLaunckWithQuickAction);
        }

        public static void InitIAPDelegate(string appId)
        {

        }

        public static void RequstProductInfo(string s, IAPDelegate callback)
        {

        }

        public static void BuyProduct(string s, IAPDelegate callback)
        {

        }

        private void OnLaunckWithQuickAction(params System.Object[] param)
        {
            // The parameters are cast to a string array, and index 1 must hold the action string.
            // Strings that match none of the four known actions leave quickActionType unchanged.
            string[] arr = (string[])param;
            string quickAction = arr[1];
            LoggerSingleton<AppLogger>.Info("quick action");
            if (quickAction == "quickaction.collectcoin")
            {
                quickActionType = EQuickActionType.eCollectCoin;
            }
            else if (quickAction == "quickaction.collectdiamond")
            {
                quickActionType = EQuickActionType.eCollectDiamond;
            }
            else if (quickAction == "quickaction.fightoffline")
            {
                quickActionType = EQuickActionType.eFightOffline;
            }
            else if (quickAction == "quickaction.fightonline")
            {
                quickActionType = EQuickActionType.eFightOnline;
            }
        }

        void MessageFromPlugin(string message)
        {
            LoggerSingleton<AppLogger>.Info("Message From Plugin : " + message);
            // Example: "LaunchWithQuickAction^quickaction.collectcoin" splits into two pieces. It
            // is posted under the first piece together with the whole array, which places the
            // action string at index 1.
            string[] strArr = message.Split('^');
            NotificationCenter.GetInstance().PostNotification(strArr[0], strArr);
        }


	
        void Start()
        {
		
        }
    }
}
