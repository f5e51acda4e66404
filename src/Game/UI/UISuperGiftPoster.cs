/*
 * Shows the super gifts as a carousel of poster items. When there is more than one gift, the
 * scroll view is given Int32.MaxValue virtual items and each virtual index is mapped onto the gift
 * list modulo its size, so scrolling and the arrow buttons wrap around endlessly. With one or no
 * gifts the real count is used and the arrows are hidden. The item-init delegate stays hooked for
 * the component's lifetime, while the "giftspackage.changed" observer is active only between
 * OnOpenNode and OnCloseNode, and each refresh re-centers on virtual index 0.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Shop;


namespace Telnenex.SailCraft.Game.UI {
    public class UISuperGiftPoster : UINode {
        public UIGrid gridItems;
        public UISuperGiftPosterItemControl itemPrefab;
        public UILabel labelTitle;
        public UIButton buttonLeft;
        public UIButton buttonRight;
        public UIScrollView scrollView;
        public UICenterOnChild centerOnChild;
        public UISuperScrollViewImpl superScrollViewImpl;

        public List<UISuperGiftPosterItemControl> items = new List<UISuperGiftPosterItemControl>();
        private int currentIndex = 0;
        
        void Awake() {
            // Subscribed here and removed in OnDestroy, so the scroll view calls
            // OnSuperGiftItemInit whenever it fills an item.
            superScrollViewImpl._onInitializeItemDelegate += OnSuperGiftItemInit;
        }

        void OnDestroy() {
            superScrollViewImpl._onInitializeItemDelegate -= OnSuperGiftItemInit;
        }
        
        public override void OnOpenNode() {
            base.OnOpenNode();
            RefreshUI();
            NotificationCenter.GetInstance().AddObsever("giftspackage.changed", OnSuperGiftsDataChanged);
        }

        public override void OnCloseNode() {
            NotificationCenter.GetInstance().RemoveObsever("giftspackage.changed", OnSuperGiftsDataChanged);
            base.OnCloseNode();
        }

        private void RefreshUI() {
            if (PackageData.Instance.SuperIAPGifts.Count > 1) {
                superScrollViewImpl.RefreshScrollView(Int32.MaxValue, true);
                buttonLeft.gameObject.SetActive(true);
                buttonRight.gameObject.SetActive(true);
            }
            else { 
                superScrollViewImpl.RefreshScrollView(PackageData.Instance.SuperIAPGifts.Count, true);
                buttonLeft.gameObject.SetActive(false);
                buttonRight.gameObject.SetActive(false);
            }
            // Re-centers on virtual index 0 after every refresh; nothing is centered if the scroll
            // view returns no item there, such as when there are no gifts.
            UISuperScrollViewItem item = superScrollViewImpl.GetItem(0);
            if (item != null)
            {
                centerOnChild.CenterOn(item.transform);
            }
        }

        private void OnSuperGiftsDataChanged(params object[] args) {
            RefreshUI();
        }

        private void OnSuperGiftItemInit(GameObject go, int finalIndex) {
            // With no gifts the modulo would divide by zero, so the item is left unset and a
            // warning is logged instead.
            if (PackageData.Instance.SuperIAPGifts.Count > 0)
            {
                // Negative virtual indices wrap around the list. For example, with 3 gifts, finalIndex
                // -4 maps to ((-4 % 3) + 3) % 3 = 2.
                int count = PackageData.Instance.SuperIAPGifts.Count;
                int index = ((finalIndex % count) + count) % count;
                UISuperGiftPosterItemControl itemScript = go.GetComponent<UISuperGiftPosterItemControl>();
                itemScript.SetData(PackageData.Instance.SuperIAPGifts[index]);
            }
            else {
                AppLogger.Warn("SuperGiftItemInit faild SuperIAPGifts count is illegal");
            }
        }

        public void OnButtonLeftClick() {
            // Nothing happens until some item is centered.
            if (centerOnChild.centeredObject == null)
                return;
            
            UISuperScrollViewItem selfitem = centerOnChild.centeredObject.GetComponent<UISuperScrollViewItem>();
            // Moves to the neighbouring virtual index; because indices wrap, stepping left from
            // the first gift reaches the last one.
            UISuperScrollViewItem item = superScrollViewImpl.GetItem(selfitem.finalIndex - 1);
            if (item != null) {
                centerOnChild.CenterOn(item.transform);
            }
        }

        public void OnButtonRightClick() {
            if (centerOnChild.centeredObject == null)
                return;

            UISuperScrollViewItem selfitem = centerOnChild.centeredObject.GetComponent<UISuperScrollViewItem>();
            // Works like the left button, but moves one virtual index forward.
            UISuperScrollViewItem item = superScrollViewImpl.GetItem(selfitem.finalIndex + 1);
            if (item != null)
            {
                centerOnChild.CenterOn(item.transform);
            }
        }
    }
}
