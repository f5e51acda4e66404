/*
 * Shows a single shared popup that lists the resources a cost asks for and the gem price to cover
 * them, then hands the player's choice to callbacks from the caller. The static Show loads the
 * prefab under the UI root on first use, moves it to the topmost UI layer, activates it and calls
 * ShowPopup. ShowPopup stores the cost and callbacks, sizes the table to one row per cost entry
 * and colours the gem count by whether the player can pay. The exchange button checks the player's
 * gems again at click time. The close button, blur click and back press (when open) cancel;
 * ForceDismiss closes without cancelling.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI {
	public class UIGemExchangeToResource : UIPopupBoxBase {

        /// <summary>
        /// Cleared in OnDestroy so the next Show loads the prefab again.
        /// </summary>
        private static UIGemExchangeToResource mInstance = null;

		public GameObject costItemPrefab;

		public UITable tableResourceItems;

        public UILabel labelTitle;
        public UILabel labelHint;
        public UILabel labelGemCount;

        private VoidDelegate mOnExchangeCallback;
        private VoidDelegate mGemNotEnoughToExchangeCallback;
        private VoidDelegate mOnCancelCallback;
		private CostStruct mToExchangeResource;

        public UIGemExchangeToResource()
        {

        }

        private void OnDestroy()
        {
            mInstance = null;
        }

        private void ShowPopup(CostStruct costStruct,
			VoidDelegate onExchangeCallback, 
			VoidDelegate gemNotEnoughToExchangeCallback, 
			VoidDelegate onCancelCallback = null)
        {
			mToExchangeResource = costStruct;
            mOnExchangeCallback = onExchangeCallback;
			mGemNotEnoughToExchangeCallback = gemNotEnoughToExchangeCallback;
            mOnCancelCallback = onCancelCallback;

            labelTitle.text = MyLocalization.GetString("text_resource_not_enough_title");

			CommonCost[] commonCosts = mToExchangeResource.ToCommonCostItems();
			if (tableResourceItems.transform.childCount > commonCosts.Length)
			{
				while (tableResourceItems.transform.childCount > commonCosts.Length)
				{
					// Removes surplus rows from the end. For example, 5 rows for 3 costs removes
					// the row at index 3 until 3 rows remain.
					NGUITools.Destroy(tableResourceItems.transform.GetChild(commonCosts.Length));
				}
			}
			else if (tableResourceItems.transform.childCount < commonCosts.Length)
			{
				// Adds only the missing rows. For example, 1 row for 4 costs adds 3 prefab copies.
				int max = commonCosts.Length - tableResourceItems.transform.childCount;
				for (int i = 0; i < max; i++)
				{
					NGUITools.AddChild(tableResourceItems.gameObject, costItemPrefab);
				}	
			}

			// After resizing, row i shows cost i, so each row needs a
			// UIGemExchangeToResource_ResourceItemCtrl.
			for (int i = 0; i < commonCosts.Length; i++)
			{
				Transform childTrans = tableResourceItems.transform.GetChild(i);
				CommonCost costItem = commonCosts[i];
				childTrans.GetComponent<UIGemExchangeToResource_ResourceItemCtrl>().SetData(costItem);
			}
			// Lays the table out again after rows were added or removed.
			tableResourceItems.repositionNow = true;

			int exchangeGem = GameUtils.GetExchangeToGemCount(commonCosts);
			labelHint.text = MyLocalization.GetString("text_buyresource_des");
			labelGemCount.text = exchangeGem.ToString();

			// The red colour only warns the player; the binding check happens on click.
			if (ShareData.Instance.LocalPlayer.Gem >= exchangeGem)
			{
				labelGemCount.color = Color.white;
			}
			else
			{
				labelGemCount.color = ColorUtils.red;
			}

            TweenOnOpen();
        }

        public void OnButtonExchangeClick()
        {
			// The popup starts closing before either callback runs.
			TweenOnClose();

			// The price is worked out again from the stored cost, so a gem count that changed
			// since opening still counts.
			CommonCost[] commonCosts = mToExchangeResource.ToCommonCostItems();
			int exchangeGem = GameUtils.GetExchangeToGemCount(commonCosts);
			
			if (ShareData.Instance.LocalPlayer.Gem >= exchangeGem)
			{
				if (mOnExchangeCallback != null)
				{
					mOnExchangeCallback.Invoke();
				}
			}
			else
			{
				if (mGemNotEnoughToExchangeCallback != null)
				{
					mGemNotEnoughToExchangeCallback.Invoke();
				}
				else
				{
					// With no shortage callback, a message box offers a trip to the gem shop.
					UIMessageBox.Instance.Show(
						UIMessageBox.Not_Enough_Gem,
						UIMessageBox.Buy_Gem_Hint,
						UIMessageBox.Btn_Go_Shop,
						() => {
							UIMyShop.OpenShop(MyShopSubType.TYPE_GEM);
						});
				}
			}
        }

        protected override void OnBackPressed()
        {
            // A back press is ignored unless the popup is fully open, for example while it is
            // still tweening.
            if (cycle == UICycle.Openned)
            {
                Close();
            }
        }

        public void Close()
        {
            TweenOnClose();
            if(mOnCancelCallback != null)
            {
                mOnCancelCallback.Invoke();
            }
        }

        public void OnButtonCloseClick()
        {
            Close();
        }

        public static void Show(
			CostStruct costStruct,
			VoidDelegate onExchangeCallback, 
			VoidDelegate gemNotEnoughGotoShopCallback = null, 
			VoidDelegate onCancelCallback = null)
        {
            // The instance is reused, so the prefab is loaded only once while it lives.
            if(mInstance == null)
            {
                GameObject loadObj = Resources.Load<GameObject>("UIPrefabs/menu/UIGemExchangeToResource");
                if(loadObj != null)
                {
                    GameObject obj = NGUITools.AddChild(UIMgr.Instance.root.gameObject, loadObj);
                    mInstance = obj.GetComponent<UIGemExchangeToResource>();
                }
            }
            NGUITools.SetLayer(mInstance.gameObject, LayerUtils.LayerUIToppest);
            if(mInstance.gameObject.activeSelf == false)
            {
                mInstance.gameObject.SetActive(true);
            }
            mInstance.ShowPopup(
                costStruct, 
                onExchangeCallback, 
                gemNotEnoughGotoShopCallback,
                onCancelCallback);
        }

        /// <summary>
        /// Unlike Close, this does not invoke the cancel callback.
        /// </summary>
        public static void ForceDismiss()
        {
            if(mInstance != null && 
                mInstance.gameObject != null &&
                mInstance.gameObject.activeSelf)
            {
                mInstance.TweenOnClose();
            }
        }

        /// <summary>
        /// A tap outside the box counts as a cancel.
        /// </summary>
        protected override void OnBlurClick()
        {
            OnButtonCloseClick();
        }
    }

}
