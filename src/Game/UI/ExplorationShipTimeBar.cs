/*
 * Creates time-bar widgets from a prefab under one shared UI panel and ties each bar to its
 * follow-position control. CreateTimeBar builds the panel only on its first call, under the UI
 * root, and then adds a new prefab instance to it on every call. Each instance subscribes to its
 * control's forward-change event in Awake, starts following in Start and unsubscribes in
 * OnDestroy.
 */
using UnityEngine;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.UI
{
    public class ExplorationShipTimeBar : MonoBehaviour
    {
        /// <summary>
        /// All bars share this panel. CreateTimeBar builds it lazily and reuses it afterwards.
        /// </summary>
        private static UIPanel TimeBarPanel;

        public UIProgressBar progressBar;
        public UILabel labelRestTime;
        public UIFollowPosition controlFollowPosition;
        public UIFollowScale controlFollowScale;

        void Awake()
        {
            controlFollowPosition.onForwardChanged += OnForwardChanged;

        }

        void Start()
        {
            controlFollowPosition.Follow();
        }

        void OnDestroy()
        {
            controlFollowPosition.onForwardChanged -= OnForwardChanged;
        }

        private void OnForwardChanged(bool forward)
        {
        }

        public static ExplorationShipTimeBar CreateTimeBar()
        {
            if (TimeBarPanel == null)
            {
                var newPanelObject = new GameObject("ExplorationShipTimeBar");
                newPanelObject.transform.parent = UIMgr.Instance.root;
                newPanelObject.layer = UIMgr.Instance.root.gameObject.layer;
                newPanelObject.transform.localScale = Vector3.one;
                newPanelObject.transform.rotation = Quaternion.identity;
                TimeBarPanel = newPanelObject.AddComponent<UIPanel>();
            }
            var prefab = Resources.Load<GameObject>("UIPrefabs/other/ExplorationShipTimeBar");
            GameObject go = NGUITools.AddChild(TimeBarPanel.gameObject, prefab);

            ExplorationShipTimeBar ctrl = go.GetComponent<ExplorationShipTimeBar>();
            // A prefab without this component is still instantiated. In that case the error is
            // logged and null is returned.
            if (ctrl == null)
            {
                LoggerSingleton<AppLogger>.Error("Did you changed this prefab? It miss this component.");
            }

            return ctrl;
        }
    }
}
