/*
 * Handles animation events for the versus intro. It plays a one-shot sound and shows the texture
 * for whichever side holds the turn. When the animation ends, it hides both textures and hands
 * control back to beginAnimation.
 */
using UnityEngine;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.Battle;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    public class VSAnimationEffectEvent : MonoBehaviour
    {
        public UIBattleHud_BeginAnimation beginAnimation;
        public UITexture textureMyFirst, textureRivalFirst;
        public void EnableWhoTurn()
        {
            var player = BattleProcess.Instance.LocalPlayer;
            SoundManager.Instance.PlaySoundEffect("sfx_vs_end_once");
            // The local player's Uin is compared with the Uin of the player in turn, and any
            // mismatch shows the rival texture.
            if (player.Uin == BattleProcess.Instance.GetPlayerUinInTurn())
            {
                textureMyFirst.gameObject.SetActive(true);
            }
            else
            {
                textureRivalFirst.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Both textures are hidden before the owner is notified, so nothing from this intro stays
        /// visible in the following phase.
        /// </summary>
        public void OnfinishAnimation()
        {
            textureMyFirst.gameObject.SetActive(false);
            textureRivalFirst.gameObject.SetActive(false);
            beginAnimation.OnFinishAnimation();
        }
        
    }
}
