/*
 * Settings panel opened over the battle HUD that shows and flips three switches: music on or off,
 * sound on or off, and whether skill-casting effects play. It also offers a surrender or exit
 * button. On open it picks battle or playback content from UIBattleHud.IsPlayBack and repaints
 * every switch from SoundManager, SettingsData and GameStateMachine. Each toggle handler writes
 * the new value to the shared singleton and calls SetCurrentUIState to repaint that switch, so the
 * shown state and the stored value change together.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.UICommon;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIBattleHudSet : UIDialog
    {
        public UISprite musicSwitch;

        public UILabel musicOpneLabel;

        public UILabel musicCloseLabel;

        public UISprite soundSwitch;

        public UILabel soundOpenLabel;

        public UILabel soundCloseLabel;

        public UISprite effectSwitch;

        public UILabel EffectOpenLabel;

        public UILabel EffectCloseLabel;

        public UILabel labelExitButton;

        public GameObject battleContent;

        public GameObject playbackContent;

        /// <summary>
        /// Colour for the label of whichever option is inactive, at 60% brightness; the active
        /// label is white.
        /// </summary>
        Color grayColor = new Color(0.6f, 0.6f, 0.6f, 1);

        const string OpenSpriteName = "img_battlehud_open";

        const string CloseSpriteName = "img_battlehud_close";

        PlayerModel LocalPlayer
        {
            get { return BattleProcess.Instance.LocalPlayer; }
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            // NGUITools.SetLayer applies the layer to this object and all its children, so the
            // whole dialog moves to the topmost UI layer.
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            // In a replay the playback content is shown instead of the battle content, and never
            // both together.
            if(UIBattleHud.IsPlayBack == true)
            {
                battleContent.SetActive(false);
                playbackContent.SetActive(true);
            }
            else
            {
                battleContent.SetActive(true);
                playbackContent.SetActive(false);
            }
            
            // Repaint on every open, since volumes or the skip flag may have changed since the
            // dialog was last shown.
            RefreshUIState();
        }

        void RefreshUIState()
        {
            if(SoundManager.Instance.MusicVolume > 0)
            {
                SetCurrentUIState(musicOpneLabel, musicCloseLabel, musicSwitch, true);
            }
            else
            {
                SetCurrentUIState(musicOpneLabel, musicCloseLabel, musicSwitch, false);
            }

            if(SoundManager.Instance.SoundVolume > 0)
            {
                SetCurrentUIState(soundOpenLabel, soundCloseLabel, soundSwitch, true);
            }
            else
            {
                SetCurrentUIState(soundOpenLabel, soundCloseLabel, soundSwitch, false);
            }

            // The mapping is inverted here: skipping the casting stage shows the effects switch as
            // off.
            if(SettingsData.Instance.ShouldSkipSkillCastingStage)
            {
                SetCurrentUIState(EffectOpenLabel, EffectCloseLabel, effectSwitch, false);
            }
            else
            {
                SetCurrentUIState(EffectOpenLabel, EffectCloseLabel, effectSwitch, true);
             }

            // During the guide the exit button's parent and its children are greyed;
            // OnButtonforSurrenderClick also ignores clicks in that state.
            if (GameStateMachine.Instance.InGuide)
            {
                labelExitButton.transform.parent.gameObject.SetSelfAndChildrenGray();
            }
            else
            {
                labelExitButton.transform.parent.gameObject.SetSelfAndChildrenNormal();
            }
        }


        public void SetMusic()
        {
            float volume = SoundManager.Instance.MusicVolume;
            // Any volume above zero counts as on. In the else branch the volume read above is zero
            // or below, so turning music back on always sets it to 1.0.
            if (SoundManager.Instance.MusicVolume > 0)
            {
                SetCurrentUIState(musicOpneLabel, musicCloseLabel, musicSwitch, false);
                SoundManager.Instance.MusicVolume = 0.0f; 
            }
            else
            {
                if (volume <= 0)
                {
                    volume = 1.0f;
                }
                SetCurrentUIState(musicOpneLabel, musicCloseLabel, musicSwitch, true);
                SoundManager.Instance.MusicVolume = volume;
            }
        }

        public void SetSound()
        {
            float volume = SoundManager.Instance.SoundVolume;

            // Same toggle as music: any positive volume turns sound off, and turning it on sets
            // the volume to 1.0.
            if (SoundManager.Instance.SoundVolume > 0)
            {
                SetCurrentUIState(soundOpenLabel, soundCloseLabel, soundSwitch, false);
                SoundManager.Instance.SoundVolume = 0.0f;
            }
            else
            {
                if (volume <= 0)
                {
                    volume = 1.0f;
                }
                SoundManager.Instance.SoundVolume = 1.0f;
                SetCurrentUIState(soundOpenLabel, soundCloseLabel, soundSwitch, true);
            }
        }

        public void SetEffect()
        {
            // Flips the skip flag, and the switch shows open when the flag becomes false.
            if (!SettingsData.Instance.ShouldSkipSkillCastingStage)
            {
                SetCurrentUIState(EffectOpenLabel, EffectCloseLabel, effectSwitch, false);
                SettingsData.Instance.ShouldSkipSkillCastingStage = true;
            }
            else
            {

                SetCurrentUIState(EffectOpenLabel, EffectCloseLabel, effectSwitch, true);
                SettingsData.Instance.ShouldSkipSkillCastingStage = false;
            }
        }

        public void OnButtonforSurrenderClick()
        {
            // Clicks do nothing while the guide runs, which matches the greyed button.
            if (GameStateMachine.Instance.InGuide)
            {
                return;
            }

            // If no battle HUD instance exists, the click does nothing.
            if (UIBattleHud.Instance != null)
            {
                if (UIBattleHud.Instance.CanExitBattle())
                {
                    UIBattleHud.Instance.ReallyExitBattle();
                }
                else
                {
                    // When the HUD refuses the exit, a red localized hint is shown at Vector3.zero
                    // instead.
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_onlyyourturn_tosurrender"), Vector3.zero, ColorUtils.red);
                }
            }
            
        }

        /// <summary>
        /// Shared by every switch: the active option's label turns white, the other turns grey, and
        /// the switch sprite is swapped. IsOpen defaults to true.
        /// </summary>
        void SetCurrentUIState(UILabel openLabel,UILabel closeLabel,UISprite swithSprite ,bool IsOpen = true)
        {
            if (IsOpen)
            {
                openLabel.color = Color.white;
                closeLabel.color = grayColor;
                swithSprite.spriteName = OpenSpriteName;
            }
            else
            {
                openLabel.color = grayColor;
                closeLabel.color = Color.white;
                swithSprite.spriteName = CloseSpriteName;
            }
        }

        protected override void OnBackPressed()
        {
            // A back press is ignored unless the dialog is in the Openned cycle state, so Close
            // runs only on a fully opened dialog.
            if (cycle != UICycle.Openned)
            {
                return;
            }
            Close();
        }



        /// <summary>
        /// Public entry for the close button; it closes without checking the cycle state, unlike
        /// the back press.
        /// </summary>
        public void CloseButton()
        {
            Close();
        }
    }
}
