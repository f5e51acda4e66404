using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIExit : UIPopupBoxBase
    {
        private static UIExit mInstance = null;
        
        public static UIExit Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject obj = Resources.Load<GameObject>("UIPrefabs/menu/UIExit");
                    if (obj != null)
                    {
                        GameObject objShow = NGUITools.AddChild(UIMgr.Instance.root.gameObject, obj);
                        mInstance = objShow.GetComponent<UIExit>();
                        objShow.SetActive(false);
                    }
                }
                return mInstance;
            }
        }

        public void Show()
        {
        	NGUITools.SetLayer(gameObject,LayerUtils.LayerExit);
            gameObject.SetActive(true);
            TweenOnOpen();
        }

        public void OnButtonSureClick()
        {
            SDKBridge.VoidDelegate quitGame = () =>
            {
                #if UNITY_EDITOR
                if (SDKBridge.Instance is SDKBridgeMockImpl)
                {
                    (SDKBridge.Instance as SDKBridgeMockImpl).ClearGameLoginInfo();
                }
                #endif 
                Application.Quit();
            };
            
                #if UNITY_EDITOR
                if (SDKBridge.Instance is SDKBridgeMockImpl)
                {
                    quitGame();
                    return;
                }
                #endif
                if (LocalConfiguration.Instance.LoginType != LocalConfiguration.EnumLoginType.BySDK)
                {
                    quitGame();
                }
                else
                {
                    SDKBridge.Instance.Logout(onSuccess: quitGame, onFailed: quitGame);
                }
        }

        public void OnButtonCancelClick()
        {
            TweenOnClose();
        }

        protected override void OnBackPressed()
        {
            if (cycle == UICycle.Openned)
            {
                OnButtonCancelClick();
            }
        }
    }
}
