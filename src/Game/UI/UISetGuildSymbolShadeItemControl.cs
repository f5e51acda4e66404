/*
 * One shade option in the symbol dialog; displays the sprite name given.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI {
    public class UISetGuildSymbolShadeItemControl : MonoBehaviour {

        public UISprite spriteBackground;

        public void SetSpriteName(string spriteName) {
            spriteBackground.spriteName = spriteName;
        }
    }
}
