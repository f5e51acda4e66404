/*
 * Battle HUD panel for the local player, showing medal count and medal sprite, ship count, fleet
 * HP, per-round energy regen, and current energy as both a label and a slider. Refresh copies a
 * PlayerModel and the energy figures into cached fields, then redraws them all through RefreshUI.
 * Each Set method changes one cached value and its widgets. Energy ratios use the capacity cached
 * by the last Refresh, so Refresh must run before SetCurrentEnergy can show a sensible bar. Energy
 * changes can tween the slider and float a localized hint above it, but only while the component
 * is enabled.
 */
#region using directives

using System.Text;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using UnityEngine;

#endregion

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    public class UIBattleHud_LocalPlayerInfo : MonoBehaviour
    {
        [SerializeField]
        private UILabel labelShipNum;
        [SerializeField]
        private UILabel labelHP;

        [SerializeField]
        private UILabel labelEnergyRegenPerRound;
        [SerializeField]
        private UILabel labelEnergyPercent;
        [SerializeField]
        public UISlider sliderEnergy;
        [SerializeField]
        private UILabel labelTrophy;

        [SerializeField]
        private UISprite spriteMicroPhone;

        [SerializeField]
        private UISprite spriteTrophy;
        /// <summary>
        /// Sprite used once the medal count reaches the league threshold in the global config;
        /// trophy is used below it.
        /// </summary>
        private const string LeagueTrophy = "img_league_medal";
        private const string trophy = "img_medal";

        private int mShipNum;
        private int mHP;

        private int mCurrentEnergy;
        private int mEnergyCapacity;
        private int mEnergyRegenPerRound;

        /// <summary>
        /// Tracks OnEnable and OnDisable so that SetCurrentEnergy only starts tweens and hint text
        /// while this component is active.
        /// </summary>
        private bool mEnabled;

        #region Unity_Functions

        void Awake()
        {
        }

        void OnEnable()
        {
            mEnabled = true;
        }

        void OnDisable()
        {
            mEnabled = false;
        }

        #endregion

        #region UI Control Functions

        /// <summary>
        /// A null player leaves every widget unchanged. Medals at or above settlementLeagueMedal
        /// switch to the league sprite. With no current formation, ship count and HP both show 0.
        /// </summary>
        public void Refresh(PlayerModel player, int currentEnergy, int energyLimit,int energyRegenPerRound)
        {
            if (player == null)
                return;

            labelTrophy.text = player.MedalNum.ToString();
	        if (player.MedalNum >= Telnenex.SailCraft.Common.SailCraftGlobalConfig.Instance.settlementLeagueMedal) {
                spriteTrophy.spriteName = LeagueTrophy;
	        } else {
                spriteTrophy.spriteName = trophy;
	        }
            if (player.CurrentBattleFormation == null)
            {
                mShipNum = 0;
                mHP = 0;
            }
            else
            {
                mShipNum = player.CurrentBattleFormation.ShipFormationList.Count;
                mHP = player.CurrentBattleFormation.FleetHP;
            }

            mCurrentEnergy = currentEnergy;
            mEnergyCapacity = energyLimit;
            SetEnergyRegenPerRound(energyRegenPerRound);

            RefreshUI();
        }

        /// <summary>
        /// 刷新UI，舰船数，HP，EP值，EP进度条，EP恢复速度
        /// </summary>
        public void RefreshUI()
        {
            labelShipNum.text = mShipNum.ToString();
            labelHP.text = mHP.ToString();

            // Negative regen is printed with an explicit minus before its absolute value, e.g. -3
            // gives EP:-3 and 4 gives EP:+4.
            if (mEnergyRegenPerRound >= 0) {
                labelEnergyRegenPerRound.text = string.Format("EP:+{0}", mEnergyRegenPerRound);
            } else {
                labelEnergyRegenPerRound.text = string.Format("EP:-{0}", Mathf.Abs(mEnergyRegenPerRound));
            }
            
           
            labelEnergyPercent.text =string.Format("{0}/{1}",mCurrentEnergy,mEnergyCapacity);
            // Multiplying by 1f forces float division, e.g. 30 of 60 gives 0.5 instead of integer
            // 0.
            sliderEnergy.value = (mCurrentEnergy * 1f) / mEnergyCapacity;
        }

        public void SetShipNum(int shipNum)
        {
            mShipNum = shipNum;
            labelShipNum.text = mShipNum.ToString();
        }

        public void SetHP(int hp)
        {
            mHP = hp;
            labelHP.text = mHP.ToString();
        }

        /// <summary>
        /// Without animation the value is applied at once. With animation, an unchanged value just
        /// redraws. Otherwise the difference picks the hint template, e.g. 5 to 8 gives a charge
        /// hint for 3, and 8 to 2 gives a cast-cost hint for 6.
        /// </summary>
        public void SetCurrentEnergy(int currentEnergy,bool animateSlider,bool tweenHintText)
        {
            if (animateSlider == false)
            {
                mCurrentEnergy = currentEnergy;
                labelEnergyPercent.text = string.Format("{0}/{1}", mCurrentEnergy, mEnergyCapacity);
                sliderEnergy.value = (mCurrentEnergy * 1f) / mEnergyCapacity;
                return;
            }

            // judge if the current energy is different the the old one
            int deltaEnergy = (currentEnergy - mCurrentEnergy);
            if (deltaEnergy == 0)
            {
                labelEnergyPercent.text = string.Format("{0}/{1}", mCurrentEnergy, mEnergyCapacity);
                sliderEnergy.value = (mCurrentEnergy * 1f) / mEnergyCapacity;
                return;
            }

            string hintText = string.Empty;
            if (deltaEnergy > 0)
            {
                hintText = string.Format(MyLocalization.GetString("text_energy_charge_per_round_template"), deltaEnergy);
            }
            else if (deltaEnergy < 0)
            {
                hintText = string.Format(MyLocalization.GetString("text_energy_cost_to_cast_skill_template"), Mathf.Abs(deltaEnergy));
            }

            // The label jumps to the new value while the slider tweens to the new ratio over 1
            // second. When the component is disabled, the slider is set directly and no hint is
            // shown.
            if (this.mEnabled)
            {
                // tween
                mCurrentEnergy = currentEnergy;
                labelEnergyPercent.text = string.Format("{0}/{1}", mCurrentEnergy, mEnergyCapacity);
                TweenSliderValue.Begin(this.sliderEnergy.gameObject, 1, (mCurrentEnergy * 1f) / mEnergyCapacity);

                if (tweenHintText)
                {
                    LoggerSingleton<AppLogger>.Info("PlayEnergyChangeTextAnimation Per Round, HintText: {0}", hintText);
                    PlayEnergyChangeTextAnimation(hintText);
                }
            }
            else
            {
                mCurrentEnergy = currentEnergy;
                labelEnergyPercent.text = string.Format("{0}/{1}", mCurrentEnergy, mEnergyCapacity);
                sliderEnergy.value = (currentEnergy * 1f) / mEnergyCapacity;
            }
        }

        public void SetEnergyRegenPerRound(int regen)
        {
            mEnergyRegenPerRound = regen;
            if (mEnergyRegenPerRound >= 0)
            {
                labelEnergyRegenPerRound.text = string.Format("EP:+{0}", mEnergyRegenPerRound);
            }
            else
            {
                labelEnergyRegenPerRound.text = string.Format("EP:-{0}", Mathf.Abs(mEnergyRegenPerRound));
            }
        }

        public void PlayEnergyChangeTextAnimation(string hintText)
        {
            // The hint starts at the slider's foreground widget, with its world y raised by a
            // tenth of itself, e.g. y 2.0 becomes 2.2. Without that widget it starts at the world
            // origin.
            Vector3 worldPosition = Vector3.zero;
            UIWidget widget = this.sliderEnergy.foregroundWidget;
            if (widget != null)
            {
                worldPosition = widget.transform.position;
                worldPosition.y += (worldPosition.y * 0.1f);
            }

            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(hintText, worldPosition, Color.white, false, 36, UILabel.Effect.Outline, 1, 1f, 1f, 200f, false);
        }

        #endregion

        #region UI Button Event

        public void OnMicroPhoneButtonClick()
        {

        }


#endregion
    }
}
