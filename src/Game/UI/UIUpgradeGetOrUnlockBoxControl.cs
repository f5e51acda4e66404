/*
 * BoxItem holds a box type and a display count string. UIUpgradeGetOrUnlockBoxControl copies the
 * item's icon name and count into its sprite and label each time an item is assigned.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class BoxItem{
		public enum BoxType{
			UnlockShip,
			GetBox,
			Unother
		}
		private string number;
		private BoxType type;
		public BoxItem (BoxType type,string num)
		{
			this.type = type;
			this.number = num;
		}
		public string BoxIcon {
			get {
				string iconSpriteStr=string.Empty;
				return iconSpriteStr;
			}
		}
		public string BoxNum{
			get {
				return this.number;
			}
		}

	}
	public class UIUpgradeGetOrUnlockBoxControl : MonoBehaviour {
		private BoxItem mBoxItem;

		public UISprite boxIcon;
		public UILabel boxNumber;
		void Start () {
		
		}

		void Update () {
		
		}

		public void SetBoxItem(BoxItem boxItem){
			// A null item is ignored, so the previously shown item stays on screen.
			if (boxItem == null) {
				return;
			}
			this.mBoxItem = boxItem;
			Refresh();
		}

		void Refresh(){
			this.boxIcon.spriteName = this.mBoxItem.BoxIcon;
			this.boxNumber.text = this.mBoxItem.BoxNum;
		}

	}
}
