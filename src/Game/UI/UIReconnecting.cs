/*
 * Provides a reconnecting overlay as a lazily created singleton placed on the topmost UI layer.
 * The first read of Instance loads the prefab from Resources and adds it under the UIMgr root.
 * Show force-hides the loading indicator and, if the overlay is inactive, sets its layer and depth
 * before activating it. Hide deactivates it, and OnDisable gives its depth back through UIMgr.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using UnityEngine;

    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Localization;

    public class UIReconnecting : MonoBehaviour
    {
        private static UIReconnecting mInstance;

        public static bool IsActive
        {
            get
            {
                // Unlike Instance, this check never creates the overlay, so it can be queried
                // freely.
                return mInstance != null && mInstance.gameObject != null && mInstance.gameObject.activeInHierarchy;
            }
        }

        public static UIReconnecting Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject prefab = Resources.Load("UIPrefabs/menu/UIReconnecting") as GameObject;
                    GameObject go = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                    NGUITools.SetLayer(go, LayerUtils.LayerUIToppest);
                    mInstance = go.GetComponent<UIReconnecting>();
                }

                return mInstance;
            }
        }

        public UILabel labelHintReconnectText;

        private static string ReconnectingHintText
        {
            get
            {
                return MyLocalization.GetString("text_reconnecting");
            }
        }

        void Awake()
        {

        }

        void OnEnable()
        {

        }

        void Update()
        {

        }

        void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
        }

        public void Show()
        {
            // The loading indicator is force-hidden on every Show, even when the overlay is
            // already visible.
            UILoading.Instance.ForceHide();
            
            if (!gameObject.activeSelf)
            {
                NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
                // Layer and depth are set before activation, and OnDisable undoes the depth
                // change.
                UIMgr.Instance.SetLayerDepth(gameObject);
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
