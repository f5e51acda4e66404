/*
 * Turns a flowing glow on or off for an NGUI sprite through a UIScaleTexcoord component, which is
 * added to the sprite's object when it is absent.
 */
using UnityEngine;
namespace Telnenex.SailCraft.UICommon
{
    public class UISetSpriteEffect
    {
        public static void SetSpriteGlow(UISprite sprite)
        {
            NGUITools.AddMissingComponent<UIScaleTexcoord>(sprite.gameObject).StartFlowEffect();
            // The glow image is loaded from Resources and bound to the sprite's material under the
            // shader property _FlowTex.
            sprite.material.SetTexture("_FlowTex", Resources.Load<Texture>("UIEffect/Texture/Spritelight"));
        }
        public static void ResetSpriteGlow(UISprite sprite)
        {
            NGUITools.AddMissingComponent<UIScaleTexcoord>(sprite.gameObject).StopFlowEffect();
        }

    }
}
