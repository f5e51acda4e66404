/*
 * One pattern option in the symbol dialog; displays the sprite name it is given.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI {
    public class UISetGuildSymbolPatternItemControl : MonoBehaviour {

        public UISprite spriteBackground;

        public void SetSpriteName(string spriteName) {
            spriteBackground.spriteName = spriteName;
        }
    }
}
