/*
 * Shows a single toast label, either at a fixed UI position or tracking a 3D object. On first use,
 * Instance creates the object from a prefab under the UI root and leaves it inactive. ShowToast
 * sets the text and position and activates the object. While a target is set, Update converts its
 * world position to UI space every frame, and Dismiss hides the toast again.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class UIToastText : MonoBehaviour
    {
        private static UIToastText mInstance;
        public UILabel labelToastText;
        private Transform mFollowed3DTarget;

        public static UIToastText Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject prefab = Resources.Load("UIPrefabs/other/UIToastText") as GameObject;
                    GameObject obj = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                    obj.SetActive(false);
                    mInstance = obj.GetComponent<UIToastText>();
                }
                return mInstance;
            }
        }

        private void Start()
        {
            
        }

        private void Update()
        {
            if (mFollowed3DTarget != null)
            {
                Vector3 followTargetVec;
                UIUtils.WorldPosition2UIPosition(mFollowed3DTarget.position, out followTargetVec);
                labelToastText.transform.position = followTargetVec;                
            }
        }

        public void ShowToast(string toastText, Vector3 positionInUI)
        {
            // Clearing the target stops Update from moving the label away from the given position.
            mFollowed3DTarget = null;
            labelToastText.text = toastText;
            labelToastText.transform.position = positionInUI;
            gameObject.SetActive(true);
        }

        public void ShowToast(string toastText, Transform followed3DTarget)
        {
            labelToastText.text = toastText;
            mFollowed3DTarget = followed3DTarget;
            Vector3 followTargetVec;
            // The label is placed at the target right away, before the first Update.
            // followed3DTarget must not be null, since its position is read here.
            UIUtils.WorldPosition2UIPosition(mFollowed3DTarget.position, out followTargetVec);
            labelToastText.transform.position = followTargetVec;
            gameObject.SetActive(true);
        }

        public void Dismiss()
        {
            gameObject.SetActive(false);
        }
    }
}
