/*
 * Provides one lazily created UI panel that parents floating info labels. On first access it
 * builds a GameObject named Float Info under the UI root with unit scale, zero position and the UI
 * layer. It then adds this component and a UIPanel at depth -1, and Layer reports that object's
 * layer.
 */
using Telnenex.SailCraft.Common;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class FloatInfoPanel : MonoBehaviour
    {
        private static FloatInfoPanel mInstance;
        public static FloatInfoPanel Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject floatInfoRoot = new GameObject();
                    floatInfoRoot.transform.parent = UIMgr.Instance.root;
                    floatInfoRoot.transform.localScale = Vector3.one;
                    floatInfoRoot.transform.localPosition = Vector3.zero;
                    floatInfoRoot.layer = LayerUtils.LayerUI;
                    floatInfoRoot.name = "Float Info";
                    mInstance = NGUITools.AddMissingComponent<FloatInfoPanel>(floatInfoRoot);
                    mInstance.mPanel = NGUITools.AddMissingComponent<UIPanel>(floatInfoRoot);
                    mInstance.mPanel.depth = -1;
                }

                return mInstance;
            }
        }

        private UIPanel mPanel;
        public UIPanel Panel { get { return mPanel; } }

        public int Layer
        {
            get { return gameObject.layer; }
        }
    }
}
