/*
 * Forwards clicks on a scroll list entry to the nearest ancestor UINode, which receives a
 * "ClickScrollItem" message carrying this entry's GameObject.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIScrollItem : MonoBehaviour
    {
        private GameObject _main = null;

        void Start()
        {
            // The owner is looked up once in Start; if no ancestor has a UINode, Click does
            // nothing.
            if(_main == null)
            {
                UINode node = transform.GetComponentInParent<UINode>();
                if(node != null)
                    _main = node.gameObject;
            }

            _btnSprite = gameObject.GetComponent<UISprite>();
        }
        public void Click()
        {
            if(_main != null)
                _main.SendMessage("ClickScrollItem", gameObject);
        }

        private UISprite _btnSprite = null;
        public void SetChecked(bool val)
        {
        }
    }
}
