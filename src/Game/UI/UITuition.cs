/*
 * Publishes its own transform through the static root when it wakes, so other code can find or
 * parent objects under it without holding a reference.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace Telnenex.SailCraft.Game.UI
{
    public class UITuition : UINode
    {
		public static Transform root;
    
		private void Awake()
        {
            // If several instances wake, root points at the last one.
            root = this.transform;
        }

        void InitUI()
        {
        }

        public override void OnOpenNode()
        {
        }

        public override void OnCloseNode()
        {
        }
    }
}
