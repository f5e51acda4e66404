/*
 * Holds the quality icon sprite and count label for one ship entry in a chest.
 */
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using UnityEngine;
using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI {
	public class UIChestShipItemControl : MonoBehaviour {
		public UISprite spriteShipQualityIcon;
		public UILabel labelShipCount;
	}
}
