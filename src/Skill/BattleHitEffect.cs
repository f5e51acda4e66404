/*
 * Presents how skills resolve on the battle chessboards: release effects, trigger effects, hit,
 * miss and shield effects, combo feedback, and the objects that skills set on cells. The public
 * coroutines PlaySkillReleaseFX, PlaySkillTriggerFX and PlaySkillHitFX each take a CastingParams
 * and a SkillChainInfo and pace themselves with WaitForSeconds, so a caller can yield on them one
 * after another. Cell-state sync is handed to Commander.HandleHitCellsStatusChanged from inside
 * PlaySkillHitFX. Set-installation objects are created and registered through
 * PlaceSkillSetInstallationObjects and rebuilt from battle status through
 * SyncSetInstallationObjectsStatus. Both players are read from BattleProcess.Instance on every
 * access, and the only cached state is the main camera component used for screen shakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Skill
{
    using Camera = UnityEngine.Camera;
    /// <summary>
    /// 战斗中和攻击命中相关的特效
    /// </summary>
    public class BattleHitEffect
	{
        /// <summary>
        /// Combo thresholds, compared against the running hit count with &gt;=. 3, 7 and 10 select
        /// the slight, mild and heavy shake in PlayComboHitScreenShake. 3 and 7 select the
        /// blood-only and the blood-plus-crack overlays in PlayBloodCrackScreenEffect. All five
        /// tier values also act as exact counts that play the surprise voice line in
        /// PlayComboHitSoundEffect.
        /// </summary>
        public const int GOOD_COMBO_HIT_TIMES_MIN = 3;

        public const int GREAT_COMBO_HIT_TIMES_MIN = 7;

        public const int PERFECT_COMBO_HIT_TIMES_MIN = 10;

        /// <summary>
        /// AMAZING and AWESOME are used only as exact matches in PlayComboHitSoundEffect. Shakes
        /// stop growing at PERFECT, and overlays stop growing at GREAT.
        /// </summary>
        public const int AMAZING_COMBO_HIT_TIMES_MIN = 15;

        public const int AWESOME_COMBO_HIT_TIMES_MIN = 20;

        /// <summary>
        /// Lower bound for the cheer voice on counts that are not exact tier values, used when the
        /// local player is not the target. With 8, combos of 8, 9, 11 to 14, 16 to 19 and 21 upward
        /// cheer. Combos of 10, 15 and 20 play the surprise line instead.
        /// </summary>
        public const int CONTINUE_PLAY_COMBO_HIT_SOUND_TIMES_MIN = 8;

        /// <summary>
        /// Backing field for Instance. It is assigned only in that getter, so every caller that
        /// goes through Instance shares one object and its cached camera.
        /// </summary>
        private static BattleHitEffect mInstance = null;

        /// <summary>
        /// MainCamera component taken from Camera.main on the first shake. It is looked up again
        /// only while the field compares equal to null, so both shake helpers reuse the first
        /// lookup.
        /// </summary>
        private Telnenex.SailCraft.Game.Camera.MainCamera mMainCamera = null;

        /// <summary>
        /// Empty; the only per-instance state is the lazily filled camera field.
        /// </summary>
        public BattleHitEffect()
        {
        }

		/// <summary>
		/// Creates the shared instance on the first read; each later read returns that same object.
		/// </summary>
		public static BattleHitEffect Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new BattleHitEffect();
				}

				return mInstance;
			}
		}

		/// <summary>
		/// LocalPlayer and RivalPlayer are read through BattleProcess.Instance on every access and
		/// are not cached. Every Uin comparison in this class therefore uses the players of the
		/// battle that is current at that moment.
		/// </summary>
		public Telnenex.SailCraft.Game.ShipModels.PlayerModel LocalPlayer
		{
			get
			{
				return Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayer;
			}
		}

		public Telnenex.SailCraft.Game.ShipModels.PlayerModel RivalPlayer
		{
			get
			{
				return Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayer;
			}
		}

        /// <summary>
        /// Shake used when a shield takes the blow, whether it survives or is broken without
        /// penetration. It is always the slight shake, whatever the combo, and its returned
        /// duration is dropped, so the hit coroutine does not wait for it.
        /// </summary>
        private void PlayHitShieldScreenShake()
        {
            if (mMainCamera == null)
            {
                // Camera.main is resolved only here and in PlayComboHitScreenShake. Both helpers
                // fill the same field, so whichever runs first does the lookup.
                mMainCamera = Camera.main.GetComponent<Telnenex.SailCraft.Game.Camera.MainCamera>();
            }

            mMainCamera.ShakeSlightly();
        }

        /// <summary>
        /// Picks the strongest shake whose threshold the combo reaches and returns the duration the
        /// camera method reports, which PlaySkillHitFX then waits out. Example: combo 8 is below 10
        /// but at least 7, so ShakeMildly runs. Combo 2 matches no tier, so no shake runs and 0
        /// comes back, which makes the caller skip its wait.
        /// </summary>
        private float PlayComboHitScreenShake(int comboHitTimes)
        {
            if (mMainCamera == null)
            {
                mMainCamera = Camera.main.GetComponent<Telnenex.SailCraft.Game.Camera.MainCamera>();
            }

            if (comboHitTimes >= Telnenex.SailCraft.Skill.BattleHitEffect.PERFECT_COMBO_HIT_TIMES_MIN)
            {
                return mMainCamera.ShakeHeavily();
            }
            else if (comboHitTimes >= Telnenex.SailCraft.Skill.BattleHitEffect.GREAT_COMBO_HIT_TIMES_MIN)
            {
                return mMainCamera.ShakeMildly();
            }
            else if (comboHitTimes >= Telnenex.SailCraft.Skill.BattleHitEffect.GOOD_COMBO_HIT_TIMES_MIN)
            {
                return mMainCamera.ShakeSlightly();
            }

            return 0.0f;
        }

        /// <summary>
        /// Coroutine wrapper that shows a mark only after the hit effect reaches its key frame.
        /// PlaySkillHitFX starts it on Playground without waiting for it, so the grid loop goes on
        /// at once and the mark appears later on its own.
        /// </summary>
        private IEnumerator PlayMarkFXAtRivalPlayerChessboardCellDelay(GridPos hitGrid, SkillChainInfo skillChainInfo, string fxPrefabName, Telnenex.SailCraft.Game.Battle.FXType type, float delay)
        {
            // The wait happens before any state is read, so the owner check in
            // PlayMarkFXAtRivalPlayerChessboardCell uses the players as they are when the delay
            // ends.
            yield return new WaitForSeconds(delay); 

            PlayMarkFXAtRivalPlayerChessboardCell(hitGrid, skillChainInfo, fxPrefabName, type);
        }

        /// <summary>
        /// Spawns a lasting mark effect on one cell and registers it with BattleFXMgr under the
        /// grid's setInstallationObjectKey. Because of that key, SyncSetInstallionObjectDead can
        /// later clear it with ClearFXWithKey. The owner of the board is the chain's target, or its
        /// caster for cast-to-self skills. Nothing happens unless that owner is the rival, so these
        /// marks only ever go on the rival's board. It serves both the shield loop from
        /// PlaySkillHitFX and the antiair loop from PlaySkillReleaseFX.
        /// </summary>
        private void PlayMarkFXAtRivalPlayerChessboardCell(GridPos hitGrid, SkillChainInfo skillChainInfo, string fxPrefabName, Telnenex.SailCraft.Game.Battle.FXType type)
        {
            int skillId = skillChainInfo.skillId;
            int skillOwnerPlayerUin = skillChainInfo.targetPlayerUin;
            if (Skill.CastToSelf(skillId))
            {
                skillOwnerPlayerUin = skillChainInfo.casterPlayerUin;
            }

            if (skillOwnerPlayerUin == this.RivalPlayer.Uin)
            {
                // PlaySkillFX can return null. In that case no FXItem is made and nothing is
                // registered under the key.
                Transform fxTransform = Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, fxPrefabName);

                if (fxTransform != null)
                {
                    Telnenex.SailCraft.Game.Battle.FXItem markFX = Telnenex.SailCraft.Game.Battle.FXItem.CreateFXItem(fxTransform, type, fxPrefabName);
                    LoggerSingleton<AppLogger>.Warn("PlayMarkFXAtRivalPlayerChessboardCell {0} with key {1}", fxTransform.name, hitGrid.setInstallationObjectKey);
                    Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.AddFXWithKey(hitGrid.setInstallationObjectKey, markFX);
                }
            }
        }

        /// <summary>
        /// Removes both scouting mark types, Investigate and Perception, from one cell of the given
        /// player's board. It is called once a cell resolves to hit, miss or exclude, so a resolved
        /// cell does not keep showing a scouting mark.
        /// </summary>
        private void ClearMarkupFX(int targetChessboardOwnerPlayerUin, GridPos grid)
        {
            Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.ClearCellFXOfType(targetChessboardOwnerPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, Telnenex.SailCraft.Game.Battle.FXType.Investigate);
            Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.ClearCellFXOfType(targetChessboardOwnerPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, Telnenex.SailCraft.Game.Battle.FXType.Perception);
        }

        /// <summary>
        /// Full-screen overlay for the local player taking a combo. A count of 7 or more plays
        /// blood and crack once each, 3 to 6 plays blood only, and below 3 plays nothing. Example:
        /// combo 5 gives blood only.
        /// </summary>
        private void PlayBloodCrackScreenEffect(int comboHitTimes)
        {
            if (comboHitTimes >= Telnenex.SailCraft.Skill.BattleHitEffect.GREAT_COMBO_HIT_TIMES_MIN)
            {
                Telnenex.SailCraft.Game.UI.UIFullScreenEffect.Instance.PlayBloodEffectInTimes(1);
                Telnenex.SailCraft.Game.UI.UIFullScreenEffect.Instance.PlayCrackEffectInTimes(1);
            }
            else if (comboHitTimes >= Telnenex.SailCraft.Skill.BattleHitEffect.GOOD_COMBO_HIT_TIMES_MIN)
            {
                Telnenex.SailCraft.Game.UI.UIFullScreenEffect.Instance.PlayBloodEffectInTimes(1);
            }
        }

        /// <summary>
        /// Crowd voice reaction to a combo. When the local player is the target, only the boo can
        /// play, and only from 7 upward. Otherwise, exact tier counts play surprise and other
        /// counts from 8 upward play cheer. Examples: combo 7 against the rival plays surprise,
        /// combo 9 plays cheer, combo 5 is silent.
        /// </summary>
        private void PlayComboHitSoundEffect(SkillChainInfo skillChainInfo, int comboHitTimes)
        {
            if (skillChainInfo.targetPlayerUin == LocalPlayer.Uin)
            {
                if (comboHitTimes >= GREAT_COMBO_HIT_TIMES_MIN)
                {
                    Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("vo_audience_boo_once");
                }
            }
            else
            {
                if (comboHitTimes == GOOD_COMBO_HIT_TIMES_MIN 
                    || comboHitTimes == GREAT_COMBO_HIT_TIMES_MIN
                    || comboHitTimes == PERFECT_COMBO_HIT_TIMES_MIN
                    || comboHitTimes == AMAZING_COMBO_HIT_TIMES_MIN
                    || comboHitTimes == AWESOME_COMBO_HIT_TIMES_MIN)
                {
                    Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("vo_audience_surprise_once");
                }
                else if (comboHitTimes >= CONTINUE_PLAY_COMBO_HIT_SOUND_TIMES_MIN)
                {
                    Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("vo_audience_cheer_once");
                }
            }
        }

        /// <summary>
        /// A shield counts as destroyed when any entry in the chain's deadObjectList carries the
        /// same set-installation key. A null or empty list means nothing died. Keys are compared as
        /// strings with ==, which compares values.
        /// </summary>
        private bool ShieldHasBeenDestroyed(SkillChainInfo skillChainInfo, string setInstallationObjectKey)
        {
            if (skillChainInfo.deadObjectList == null || skillChainInfo.deadObjectList.Count == 0)
                return false;

            foreach (DeadObjectInfo deadInfo in skillChainInfo.deadObjectList)
            {
                if (deadInfo.deadSetInstallationKey == setInstallationObjectKey)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sound helper that accepts a null info and does nothing with it. A positive delay goes
        /// through the delayed player; a delay of zero or less plays at once.
        /// </summary>
        private void PlaySkillSFX(Structs.SkillSFXInfo skillSFX)
        {
            if (skillSFX == null)
                return;

            if (skillSFX.delay > 0)
            {
                Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffectWithDelayed(skillSFX.sfxName, skillSFX.delay);
            }
            else
            {
                Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect(skillSFX.sfxName);
            }
        }

        /// <summary>
        /// Returns the water, ship or set-installation hit entries that share a cell with a shield
        /// entry whose shield died in this chain. PlaySkillHitFX leaves these out of its first pass
        /// and plays them in a second pass, after the shield's own effect. Cells are matched by
        /// column and row only. If two destroyed shield entries share one cell, the same grid is
        /// added twice.
        /// </summary>
        private List<GridPos> FindHitGridsUnderDestroyedShield(SkillChainInfo skillChainInfo)
        {
            List<GridPos> hitGridList = skillChainInfo.hitTargetGridList;

            List<GridPos> destoryedShieldGridList = new List<GridPos>();
            // The destroyed-shield list is filled only when the chain reports at least one dead
            // object. With no deaths it stays empty, and the second loop then adds nothing.
            if (skillChainInfo.deadObjectList.Count > 0)
            {
                for (int i = 0; i < hitGridList.Count; i++)
                {
                    GridPos hitGrid = hitGridList[i];
                    EHitTargetType hitTargetType = (EHitTargetType)hitGrid.hitTargetType;
                    if (hitTargetType == EHitTargetType.eShield 
                        && ShieldHasBeenDestroyed(skillChainInfo, hitGrid.setInstallationObjectKey))
                    {
                        destoryedShieldGridList.Add(hitGrid);
                    }
                }
            }

            List<GridPos> gridUnderDestroyedShieldList = new List<GridPos>();

            // Only non-shield targets are tested, each against every destroyed shield, by board
            // coordinates.
            for (int i = 0; i < hitGridList.Count; i++)
            {
                GridPos hitGrid = hitGridList[i];
                EHitTargetType hitTargetType = (EHitTargetType)hitGrid.hitTargetType;
                if (hitTargetType == EHitTargetType.eWater
                    || hitTargetType == EHitTargetType.eShip
                    || hitTargetType == EHitTargetType.eSetInstallationObject)
                {
                    for (int k = 0; k < destoryedShieldGridList.Count; k++)
                    {
                        var shieldGrid = destoryedShieldGridList[k];
                        if (shieldGrid.colIndexInChessboard == hitGrid.colIndexInChessboard
                            && shieldGrid.rowIndexInChessboard == hitGrid.rowIndexInChessboard)
                        {
                            gridUnderDestroyedShieldList.Add(hitGrid);
                        }
                    }
                }
            }

            return gridUnderDestroyedShieldList;
        }

        /// <summary>
        /// Scans every hit grid and keeps the largest delay and the largest duration among the
        /// effects those grid statuses will play, starting from delay 0, duration 0.1 and key frame
        /// 0.1. keyFrameProgress always comes from the effect that set the winning duration, so the
        /// two stay paired. Example: a hit effect of delay 0.2, duration 1.0, key 0.4 and a miss
        /// effect of delay 0.5, duration 0.6 give delay 0.5, duration 1.0, key 0.4.
        /// </summary>
        private void GetPlaySkillHitFXTimeParams(SkillChainInfo skillChainInfo,
            out float delay, out float duration, out float keyFrameProgress)
        {
            // If no matching effect has a duration above 0.1, these defaults stay in place. The
            // caller then gets 0.1 × 0.1 = 0.01 s as its text and key-frame delay.
            delay = 0;
            duration = 0.1f;
            keyFrameProgress = 0.1f;

            Structs.SkillEffectInfo skillEffect = skillChainInfo.SkillEffect;
            List<GridPos> hitGridList = skillChainInfo.hitTargetGridList;

            foreach (GridPos grid in hitGridList)
            {
                Telnenex.SailCraft.Game.Logic.EGridStatus status = grid.status;
                if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit)
                {
                    if (skillEffect.hitFX != null)
                    {
                        if (skillEffect.hitFX.delay > delay)
                        {
                            delay = skillEffect.hitFX.delay;
                        }

                        if (skillEffect.hitFX.duration > duration)
                        {
                            duration = skillEffect.hitFX.duration;
                            // The key frame is replaced only together with a longer duration. An
                            // effect that has a later delay but a shorter duration therefore does
                            // not change the key frame.
                            keyFrameProgress = skillEffect.hitFX.keyFrameProgress;
                        }
                    }
                }
                else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EMiss)
                {
                    if (skillEffect.missFX != null)
                    {
                        if (skillEffect.missFX.delay > delay)
                        {
                            delay = skillEffect.missFX.delay;
                        }

                        if (skillEffect.missFX.duration > duration)
                        {
                            duration = skillEffect.missFX.duration;
                            keyFrameProgress = skillEffect.missFX.keyFrameProgress;
                        }
                    }
                }
                else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.ENone)
                {
                    // ENone grids are treated as grids facing a shield. The defensive effect
                    // counts when it exists, and the penetrate effect is considered only when
                    // there is no defensive effect.
                    if (skillEffect.beDefensiveFX != null)
                    {
                        if (skillEffect.beDefensiveFX.delay > delay)
                        {
                            delay = skillEffect.beDefensiveFX.delay;
                        }

                        if (skillEffect.beDefensiveFX.duration > duration)
                        {
                            duration = skillEffect.beDefensiveFX.duration;
                            keyFrameProgress = skillEffect.beDefensiveFX.keyFrameProgress;
                        }
                    }
                    else if (skillEffect.penetrateFX != null)
                    {
                        if (skillEffect.penetrateFX.delay > delay)
                        {
                            delay = skillEffect.penetrateFX.delay;
                        }

                        if (skillEffect.penetrateFX.duration > duration)
                        {
                            duration = skillEffect.penetrateFX.duration;
                            keyFrameProgress = skillEffect.penetrateFX.keyFrameProgress;
                        }
                    }
                }
                else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EInvestigate
                    || status == Telnenex.SailCraft.Game.Logic.EGridStatus.EPerception)
                {
                    // Mark effects raise only the delay; their duration and key frame are never
                    // compared.
                    if (skillEffect.markFX != null)
                    {
                        if (skillEffect.markFX.delay > delay)
                        {
                            delay = skillEffect.markFX.delay;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays everything that follows a skill landing, and each branch waits on
        /// Commander.HandleHitCellsStatusChanged to sync the board. Early exits: with no hit grids
        /// it only syncs. Lifeboat skills play a fixed explosion per grid and then sync. A chain
        /// without effect data syncs, clears marks and, for torpedoes, still plays combo feedback.
        /// Cast-to-self skills show field effects and sync. Every other chain goes through the
        /// shield-aware, timed sequence in the last branch. needPlayComboHitAnimation only gates
        /// the shake, the HUD combo, the overlays and the crowd sounds.
        /// </summary>
        public IEnumerator PlaySkillHitFX(CastingParams castingParams, SkillChainInfo skillChainInfo, bool needPlayComboHitAnimation)
        {
            string skillName = Skill.GetSkillName(skillChainInfo.skillId);
            LoggerSingleton<AppLogger>.Debug("Player {0} PlaySkillHitFX of skill: {1}", skillChainInfo.casterPlayerUin, skillName);
            List<GridPos> hitGridList = skillChainInfo.hitTargetGridList;

            // With nothing hit, the cell states still have to be synced, so this branch runs the
            // sync on Playground, waits for it and ends.
            if (hitGridList == null || hitGridList.Count == 0)
            {
                yield return Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleHitCellsStatusChanged(skillChainInfo));

                LoggerSingleton<AppLogger>.Debug("Player {0} skill: {1} hit no grid, just handle cell status changed", skillChainInfo.casterPlayerUin, skillName);
                yield break;
            }

            // Lifeboat chains ignore their effect data. They play the ship_explosion_once prefab
            // on the caster's board at each grid before syncing.
            if (Skill.IsLifeboat(skillChainInfo.skillId))
            {
                for (int i = 0; i < hitGridList.Count; i++)
                {
                    var grid = hitGridList[i];
                    Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo.casterPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, "ship_explosion_once");
                }

                yield return Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleHitCellsStatusChanged(skillChainInfo));

                yield break;
            }

            Structs.SkillEffectInfo skillEffect = skillChainInfo.SkillEffect;
            if (skillEffect == null)
            {
                LoggerSingleton<AppLogger>.Debug("Player {0} effect of skill: {1} is null", skillChainInfo.casterPlayerUin, skillName);

                yield return Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleHitCellsStatusChanged(skillChainInfo));

                // Marks are cleared after the sync and only for excluded, hit or missed cells;
                // cells with other statuses keep their scouting marks.
                for (int i = 0; i < skillChainInfo.hitTargetGridList.Count; i++)
                {
                    var hitGrid = skillChainInfo.hitTargetGridList[i];
                    if (hitGrid.status == Telnenex.SailCraft.Game.Logic.EGridStatus.EExclude
                        || hitGrid.status == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit
                        || hitGrid.status == Telnenex.SailCraft.Game.Logic.EGridStatus.EMiss)
                    {
                        ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                    }
                }

                if (Skill.IsTorpedo(skillChainInfo.skillId))
                {
                    // Torpedoes have no effect data here but still get combo feedback, using the
                    // caster's running action combo from the turn data rather than a count of
                    // grids.
                    int comboHitTimes = castingParams.playerTurnDataDict[skillChainInfo.casterPlayerUin].currentActionCombo;

                    if (needPlayComboHitAnimation)
                    {
                        float screenShakeDuration = PlayComboHitScreenShake(comboHitTimes);
                        Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.PlayComboHitAnimation(castingParams);

                        int skillCastTargetPlayer = skillChainInfo.targetPlayerUin;
                        // The overlay needs both this chain's target and the overall cast's target
                        // to be the local player.
                        if (skillCastTargetPlayer == LocalPlayer.Uin && castingParams.targetPlayerUin == LocalPlayer.Uin)
                        {
                            PlayBloodCrackScreenEffect(comboHitTimes);
                        }

                        PlayComboHitSoundEffect(skillChainInfo, comboHitTimes);

                        // Waiting out the shake keeps the next step from starting during it. A
                        // combo under 3 returns 0, so no wait happens.
                        if (screenShakeDuration > 0)
                        {
                            yield return new WaitForSeconds(screenShakeDuration);
                        }
                    }
                }

                yield break;
            }

            if (Skill.CastToSelf(skillChainInfo.skillId))
            {
                // play field fx
                if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin
                    || Telnenex.SailCraft.Game.UI.UIBattleHud.IsPlayBack)
                {
                    // Field effects of self-cast skills are shown only when the local player is
                    // the caster or during playback. Without a fieldFX nothing is drawn, but the
                    // sync below still runs.
                    if (skillEffect.fieldFX != null)
                    {
                        SkillChainInfo antiAirTriggerSkillChainInfo;
                        // An antiair chain triggered by another skill skips its field effect. The
                        // countered airstrike in PlaySkillReleaseFX places the field_antiair_loop
                        // mark for that case.
                        if (Skill.IsAntiair(skillChainInfo.skillId)
                            && Skill.SkillBeTriggeredByOtherSkill(skillChainInfo, castingParams, out antiAirTriggerSkillChainInfo))
                        {
                            LoggerSingleton<AppLogger>.Warn("AntiAir Skill: {0} triggered by Skill: {1}",
                                skillName, Skill.GetSkillName(antiAirTriggerSkillChainInfo.skillId));
                            // Do not play field effect, otherwise there will be two antiair fx
                        }
                        else
                        {
                            LoggerSingleton<AppLogger>.Info("Cast skill {0} to self with fieldFx {1}",
                                skillChainInfo.skillId, skillEffect.fieldFX);
                            // Self-cast field effects go on every hit grid, one call per grid.
                            foreach (GridPos hitGrid in hitGridList)
                            {
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFieldEffect(skillChainInfo, skillEffect.fieldFX, hitGrid);
                            }
                        }
                    }
                }

                // sync battle status
                yield return Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleHitCellsStatusChanged(skillChainInfo));
            }
            else
            {
                // Shield-aware sequence. Grids under a destroyed shield are collected first so
                // that the first pass can leave them out and the second pass can play them after
                // the shield breaks.
                List<GridPos> hitGridsUnderDestroyedShield = FindHitGridsUnderDestroyedShield(skillChainInfo);

                // Becomes true once any grid has status EHit, including grids under a destroyed
                // shield and shield grids. All combo feedback at the end depends on it.
                bool skillHitCells = false;
                // Counts unshielded hits in the first pass, but after each grid it is replaced by
                // the caster's running action combo unless this chain was triggered by another
                // skill. Hits under destroyed shields are then added on top in the second pass.
                // Example: running combo 5 plus 2 hits under a broken shield gives 7 for an
                // untriggered chain.
                int comboHitTimes = 0;

                float hitFXDelayToPlay = 0;
                float hitFXPlayDuration = 0;
                float keyFrameProgress = 0;
                // These three values drive the rest of the timing: the start delay, the hint text
                // delay, the key-frame wait and the final padding.
                GetPlaySkillHitFXTimeParams(skillChainInfo, out hitFXDelayToPlay, out hitFXPlayDuration, out keyFrameProgress);
                // Hint text appears at the key frame of the longest effect. Example: duration 1.0
                // and key frame 0.4 show the text 0.4 s after the effects start.
                float delayToPlaySkillHitTextAnimation = hitFXPlayDuration * keyFrameProgress;
                // With a destroyed shield, the shield effects play at once and the start delay is
                // added into the text delay instead of being waited out. Example: 0.5 + 1.0 × 0.4
                // = 0.9 s. Otherwise the coroutine waits the delay first, so all first-pass
                // effects start together.
                if (hitGridsUnderDestroyedShield.Count > 0)
                {
                    delayToPlaySkillHitTextAnimation = hitFXDelayToPlay + hitFXPlayDuration * keyFrameProgress;
                }
                else
                {
                    yield return new WaitForSeconds(hitFXDelayToPlay);
                }

                // First pass over every grid: shields, unshielded hits and misses, scouting marks
                // and exclusions. Hits and misses under a destroyed shield are skipped here and
                // replayed in the second pass.
                foreach (GridPos hitGrid in hitGridList)
                {
                    Telnenex.SailCraft.Game.Logic.EGridStatus status = hitGrid.status;
                    if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit)
                    {
                        skillHitCells = true;
                    }

                    EHitTargetType hitTargetType = (EHitTargetType)hitGrid.hitTargetType;
                    if (hitTargetType == EHitTargetType.eShield)
                    {
                        // A: shield has been destroyed
                        if (ShieldHasBeenDestroyed(skillChainInfo, hitGrid.setInstallationObjectKey))
                        {
                            // A broken shield plays the penetrate effect with its hint text when
                            // the skill defines one. Without it, the defensive effect plays with a
                            // slight shake and no hint text. If neither effect exists, only the
                            // log line is written.
                            if (skillEffect.penetrateFX != null)
                            {
                                LoggerSingleton<AppLogger>.Debug("Skill {0} penetrated the shield: {1}", skillName, hitGrid.setInstallationObjectKey);

                                string penetrateHintText = skillEffect.penetrateFX.hintTextKey;
                                // A missing hint key falls back to a fixed shield-piercing key.
                                // The intact-shield branch falls back to its own shield key in the
                                // same way.
                                if (string.IsNullOrEmpty(penetrateHintText))
                                {
                                    penetrateHintText = "text_hint_shieldpiercing";
                                }
                                string skillHitHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(penetrateHintText, true);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    skillHitHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.penetrateFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.penetrateSFX);
                            }
                            else
                            {
                                LoggerSingleton<AppLogger>.Debug("Skill {0} destroyed the shield: {1}", skillName, hitGrid.setInstallationObjectKey);
                                if (skillEffect.beDefensiveFX != null)
                                {
                                    PlayHitShieldScreenShake();
                                    Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.beDefensiveFX.fxPrefabName);
                                    PlaySkillSFX(skillEffect.beDefensiveSFX);
                                }
                            }
                        }
                        else  // B: shield is still here
                        {
                            // Shield still standing: the defensive effect, shake and hint play
                            // only when beDefensiveFX exists, but the shield loop mark is
                            // scheduled in every case.
                            if (skillEffect.beDefensiveFX != null)
                            {
                                PlayHitShieldScreenShake();

                                string defenseHintText = skillEffect.beDefensiveFX.hintTextKey;
								if (string.IsNullOrEmpty(defenseHintText))
								{
									defenseHintText = "text_hint_shield";
								}
								string defenseHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(defenseHintText, true);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    defenseHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.beDefensiveFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.beDefensiveSFX);
                            }

                            // The loop mark is timed to the hit effect's key frame, for example
                            // 0.5 + 1.0 × 0.4 = 0.9 s. It appears only when the target is the
                            // rival, as PlayMarkFXAtRivalPlayerChessboardCell decides.
                            float delay = hitFXDelayToPlay + hitFXPlayDuration * keyFrameProgress;
                            Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(PlayMarkFXAtRivalPlayerChessboardCellDelay(hitGrid, skillChainInfo, "field_shieldcreater_loop", Telnenex.SailCraft.Game.Battle.FXType.Shield, delay));
                        }
                    }
                    else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit)
                    {
                        // Hits under a destroyed shield are neither counted nor shown here; the
                        // second pass handles both.
                        if (!hitGridsUnderDestroyedShield.Contains(hitGrid))
                        {
                            comboHitTimes++;

                            if (skillEffect.hitFX != null)
                            {
                                string hitHintTextKey = skillEffect.hitFX.hintTextKey;
                                string skillHitHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(hitHintTextKey, false);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    skillHitHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.hitFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.hitSFX);
                            }

                            // Marks are cleared even when no hitFX is defined, so a resolved cell
                            // always drops its scouting marks.
                            ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                        }
                    }
                    else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EMiss)
                    {
                        if (!hitGridsUnderDestroyedShield.Contains(hitGrid))
                        {
                            if (skillEffect.missFX != null)
                            {
                                string missHintTextKey = skillEffect.missFX.hintTextKey;
                                string skillMissHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(missHintTextKey, false);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    skillMissHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.missFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.missSFX);
                            }

                            ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                        }
                    }
                    else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EInvestigate)
                    {
                        // A scouting mark is added at most once per cell and prefab: an existing
                        // effect of the same prefab at that cell blocks a second one. The new mark
                        // is registered for the cell as Investigate, so ClearMarkupFX removes it
                        // when the cell later resolves.
                        if (skillEffect.markFX != null && !Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.HasFXAtCell(
                                skillChainInfo.targetPlayerUin, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard, skillEffect.markFX.fxPrefabName))
                        {
                            Transform fxTransform = Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.markFX.fxPrefabName);
                            if (fxTransform != null)
                            {
                                Telnenex.SailCraft.Game.Battle.FXItem markFX = Telnenex.SailCraft.Game.Battle.FXItem.CreateFXItem(fxTransform, Telnenex.SailCraft.Game.Battle.FXType.Investigate, skillEffect.markFX.fxPrefabName);
                                Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.AddCellFX(skillChainInfo.targetPlayerUin, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard, markFX);
                            }    
                        }
                    }
                    else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EPerception)
                    {
                        // Same as the Investigate case, but registered as Perception; both types
                        // are cleared together by ClearMarkupFX.
                        if (skillEffect.markFX != null && !Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.HasFXAtCell(
                            skillChainInfo.targetPlayerUin, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard, skillEffect.markFX.fxPrefabName))
                        {
                            Transform fxTransform = Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.markFX.fxPrefabName);
                            if (fxTransform != null)
                            {
                                Telnenex.SailCraft.Game.Battle.FXItem markFX = Telnenex.SailCraft.Game.Battle.FXItem.CreateFXItem(fxTransform, Telnenex.SailCraft.Game.Battle.FXType.Perception, skillEffect.markFX.fxPrefabName);
                                Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.AddCellFX(skillChainInfo.targetPlayerUin, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard, markFX);
                            }
                        }
                    }
                    else if (status == Telnenex.SailCraft.Game.Logic.EGridStatus.EExclude)
                    {
                        LoggerSingleton<AppLogger>.Debug("Exclude Cell: ({0}, {1}) in Playground.HandleHitCellStatusChanged", hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard);
                        string fxName;
                        // Exclusion uses the blue disappear effect on the local player's own board
                        // and the red one on the rival's board. It also clears the cell's marks.
                        if (skillChainInfo.targetPlayerUin == LocalPlayer.Uin)
                        {
                            fxName = "effect_disappear_blue_once";
                        }
                        else
                        {
                            fxName = "effect_disappear_red_once";
                        }

                        Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo.targetPlayerUin, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard, fxName);

                        ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                    }

                    SkillChainInfo otherSkillInfo;
                    // Runs for every grid, so the last iteration decides the value. For an
                    // untriggered chain that value is the turn's running combo and the per-hit
                    // increments above are discarded. A triggered chain keeps its own count.
                    if (!Skill.SkillBeTriggeredByOtherSkill(skillChainInfo, castingParams, out otherSkillInfo))
                    {
                        // 被触发技能在触发技触发时一并结算了
                        comboHitTimes = castingParams.playerTurnDataDict[skillChainInfo.casterPlayerUin].currentActionCombo;
                    }
                }

                // Second pass for grids under destroyed shields. Their effects' delay and duration
                // are merged into the running maxima, the coroutine waits that delay, and then the
                // hit or miss effects play. The text delay is recomputed from each grid's own
                // effect, so text here follows that effect rather than the longest one.
                if (hitGridsUnderDestroyedShield.Count > 0)
                {
                    foreach (var hitGrid in hitGridsUnderDestroyedShield)
                    {
                        Telnenex.SailCraft.Game.Logic.EGridStatus hitGridStat = hitGrid.status;

                        if (hitGridStat == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit)
                        {
                            if (skillEffect.hitFX != null)
                            {
                                if (skillEffect.hitFX.delay > hitFXDelayToPlay)
                                {
                                    hitFXDelayToPlay = skillEffect.hitFX.delay;
                                }

                                if (skillEffect.hitFX.duration > hitFXPlayDuration)
                                {
                                    hitFXPlayDuration = skillEffect.hitFX.duration;
                                    keyFrameProgress = skillEffect.hitFX.keyFrameProgress;
                                }
                            }
                        }
                        else if (hitGridStat == Telnenex.SailCraft.Game.Logic.EGridStatus.EMiss)
                        {
                            if (skillEffect.missFX != null)
                            {
                                if (skillEffect.missFX.delay > hitFXDelayToPlay)
                                {
                                    hitFXDelayToPlay = skillEffect.missFX.delay;
                                }

                                if (skillEffect.missFX.duration > hitFXPlayDuration)
                                {
                                    hitFXPlayDuration = skillEffect.missFX.duration;
                                    keyFrameProgress = skillEffect.missFX.keyFrameProgress;
                                }
                            }
                        }
                    }

                    // The start delay was not waited when a shield broke, so this is where the
                    // wait happens, after the shield effects have already begun.
                    yield return new WaitForSeconds(hitFXDelayToPlay);

                    foreach (var hitGrid in hitGridsUnderDestroyedShield)
                    {
                        Telnenex.SailCraft.Game.Logic.EGridStatus grisStat = hitGrid.status;
                        if (grisStat == Telnenex.SailCraft.Game.Logic.EGridStatus.EHit)
                        {
                            // Hits under a destroyed shield add to the combo here, on top of
                            // whatever the first pass left.
                            comboHitTimes++;
                            if (skillEffect.hitFX != null)
                            {
                                string hitGridUnderShieldHintTextKey = skillEffect.hitFX.hintTextKey;
                                string skillHitHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(hitGridUnderShieldHintTextKey, false);
                                delayToPlaySkillHitTextAnimation = skillEffect.hitFX.duration * skillEffect.hitFX.keyFrameProgress;
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    skillHitHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.hitFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.hitSFX);
                            }

                            ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                        }
                        else if (grisStat == Telnenex.SailCraft.Game.Logic.EGridStatus.EMiss)
                        {
                            if (skillEffect.missFX != null)
                            {
                                string hitGridUnderShieldHintTextKey = skillEffect.missFX.hintTextKey;
                                string skillHitHintStr = Telnenex.SailCraft.Localization.MyLocalization.GetString(hitGridUnderShieldHintTextKey, false);
                                delayToPlaySkillHitTextAnimation = skillEffect.missFX.duration * skillEffect.missFX.keyFrameProgress;
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillTextAnimationDelayed(skillChainInfo, hitGrid.colIndexInChessboard, hitGrid.rowIndexInChessboard,
                                    skillHitHintStr, false, delayToPlaySkillHitTextAnimation);
                                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillChainInfo, hitGrid, skillEffect.missFX.fxPrefabName);
                                PlaySkillSFX(skillEffect.missSFX);
                            }

                            ClearMarkupFX(skillChainInfo.targetPlayerUin, hitGrid);
                        }
                    }
                }

                // Board owner for the local ship hit animation and the overlay: the target, or the
                // caster for cast-to-self skills, resolved the same way as in
                // PlayMarkFXAtRivalPlayerChessboardCell.
                int skillCastTargetPlayer = skillChainInfo.targetPlayerUin;
                if (Skill.CastToSelf(skillChainInfo.skillId))
                {
                    skillCastTargetPlayer = skillChainInfo.casterPlayerUin;
                }

                // Waits until the key frame of the longest effect before the local ships react and
                // the board syncs. Example: duration 1.0 with key frame 0.4 waits 0.4 s. A key
                // frame of 0 skips the wait and leaves the value at 0 for the padding below.
                float delayedForHitFXKeyFrame = 0;
                if (keyFrameProgress > 0)
                {
                    delayedForHitFXKeyFrame = hitFXPlayDuration * keyFrameProgress;
                    LoggerSingleton<AppLogger>.Debug("Delay for hit fx key frame wit custom keyFrameProgress: {0}, duration: {1}", keyFrameProgress, delayedForHitFXKeyFrame);
                    yield return new WaitForSeconds(delayedForHitFXKeyFrame);
                }

                // Only the local player's own ships play a hit animation, and only when their
                // board is the one being hit.
                if (skillCastTargetPlayer == LocalPlayer.Uin 
                    && hitGridList != null && hitGridList.Count > 0)
                {
                    Telnenex.SailCraft.Game.Logic.Playground.Instance.LocalPlayerHitShipsPlayHitAnimation(hitGridList);
                }

                // The sync runs after the key-frame wait, so cell states change when the effects
                // peak, and it finishes before any combo feedback.
                yield return Telnenex.SailCraft.Game.Logic.Playground.Instance.StartCoroutine(Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleHitCellsStatusChanged(skillChainInfo));

                float screenShakeDuration = 0;
                // Combo feedback needs both the caller's flag and at least one EHit grid. The
                // overlay also needs the local player to be the target and the rival to be the
                // overall caster.
                if (needPlayComboHitAnimation)
                {
                    if (skillHitCells)
                    {
                        screenShakeDuration = PlayComboHitScreenShake(comboHitTimes);
                        Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.PlayComboHitAnimation(castingParams);

                        if (skillCastTargetPlayer == LocalPlayer.Uin 
                            && castingParams.casterPlayerUin == RivalPlayer.Uin)
                        {
                            PlayBloodCrackScreenEffect(comboHitTimes);
                        }

                        PlayComboHitSoundEffect(skillChainInfo, comboHitTimes);

                        if (screenShakeDuration > 0)
                        {
                            yield return new WaitForSeconds(screenShakeDuration);
                        }
                    }
                }

                // Pads the tail so that it lasts at least the longest effect's duration. Example:
                // duration 1.0, key-frame wait 0.4 and shake 0.3 wait 0.3 s more. With a shake of
                // 0.8 the sum passes 1.0 and no extra wait happens.
                if (hitFXPlayDuration > screenShakeDuration + delayedForHitFXKeyFrame)
                {
                    yield return new WaitForSeconds(hitFXPlayDuration - delayedForHitFXKeyFrame - screenShakeDuration);
                }
            }
        }

        /// <summary>
        /// Takes a freshly created object. If no object with the grid's set-installation key is
        /// registered yet, it attaches the status component, places the object on the board,
        /// registers it with BattleSetInstallationObjectMgr and marks the cells it takes. If the
        /// key is already registered, the new object is destroyed, so placing twice with one key
        /// keeps the first object. A null object is ignored.
        /// </summary>
        private void PlaceSetInstallationObject(GridPos grid, SkillChainInfo skillChainInfo, GameObject setInstallationGameObject)
        {
            if (setInstallationGameObject == null)
            {
                return;
            }

            LoggerSingleton<AppLogger>.Debug("PlaceSetInstallationObject at cell: ({0}, {1}), skill: {2}, Installation GameObject: {3}",
                grid.colIndexInChessboard, grid.rowIndexInChessboard, skillChainInfo.skillId, setInstallationGameObject.name);

            // The object is named after its key before the duplicate check, including copies that
            // are destroyed below.
            setInstallationGameObject.name = grid.setInstallationObjectKey;
            LoggerSingleton<AppLogger>.Debug("Change SetInstallationGameObject name to {0}", setInstallationGameObject.name);

            string setInstallationObjKey = grid.setInstallationObjectKey;
            if (!Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ContainsSetInstallationGameObject(setInstallationObjKey))
            {
                // set installation object int instance
                int colIndexInChessboard = grid.colIndexInChessboard;
                int rowIndexInChessboard = grid.rowIndexInChessboard;

                Telnenex.SailCraft.Game.Battle.BattleStatus relatedPlayerBattleStatus = skillChainInfo.casterPlayerUin == LocalPlayer.Uin
                    ? Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayerBattleStatus
                    : Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayerBattleStatus;

                // The owner is always the chain's caster; the board used for marking cells is
                // chosen separately below.
                int installationOwnPlayerUin = skillChainInfo.casterPlayerUin;

                // The owner's battle status is resolved for every skill; cast-to-self skills also
                // set the object's visibility here.
                if (Skill.CastToSelf(skillChainInfo.skillId))
                {
                    // The local player's own objects are always shown. The rival's objects are
                    // shown only during playback.
                    if (installationOwnPlayerUin == LocalPlayer.Uin)   // 己方逻辑
                    {
                        setInstallationGameObject.SetActive(true);

                        relatedPlayerBattleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayerBattleStatus;
                    }
                    else // 敌方逻辑
                    {
                        setInstallationGameObject.SetActive(Telnenex.SailCraft.Game.UI.UIBattleHud.IsPlayBack);

                        relatedPlayerBattleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayerBattleStatus;
                    }
                }

                // Without a status entry for this key, the object gets no
                // SetInstallationComponent. During playback the rival's objects are switched to
                // transparent.
                if (relatedPlayerBattleStatus != null)
                {
                    Telnenex.SailCraft.Game.Battle.SetInstallationObjectStatus setInstallationStatus = relatedPlayerBattleStatus.GetSetInstallationStatus(grid.setInstallationObjectKey);
                    if (setInstallationStatus != null)
                    {
                        var setInstallationComponent = NGUITools.AddMissingComponent<Telnenex.SailCraft.Game.SetInstallation.SetInstallationComponent>(setInstallationGameObject);
                        setInstallationComponent.SetSetInstallation(setInstallationStatus);

                        if (Telnenex.SailCraft.Game.UI.UIBattleHud.IsPlayBack && installationOwnPlayerUin == RivalPlayer.Uin)
                        {
                            setInstallationComponent.EnableTransparent();
                        }
                    }
                }

                // Cells are marked on the caster's board when the grid's installing skill is
                // cast-to-self, and otherwise on the target's board. The check uses
                // grid.installationSetBySkillId, not the chain's own skillId.
                int skillReleasePlayerUin = skillChainInfo.casterPlayerUin;
                if (!Skill.CastToSelf(grid.installationSetBySkillId))
                {
                    skillReleasePlayerUin = skillChainInfo.targetPlayerUin;
                }

                // Placement and registration come before cell marking, and registration is what
                // makes later ContainsSetInstallationGameObject checks for this key return true.
                Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaceSetInstallationObject(setInstallationGameObject, installationOwnPlayerUin, colIndexInChessboard, rowIndexInChessboard);
                Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.AddSetInstallationObject(setInstallationObjKey, setInstallationGameObject);

                // 诱饵船的摆放比较特殊
                if (skillChainInfo.setInstallationGridList.Count > 1 && Skill.IsSetDecoyShip(skillChainInfo.skillId))
                {
                    // For a multi-cell decoy chain, every set-installation grid in the chain is
                    // marked as taken by this one object. A single-cell decoy and every other
                    // skill mark only their own grid.
                    foreach (var installationGrid in skillChainInfo.setInstallationGridList)
                    {
                        LoggerSingleton<AppLogger>.Info(string.Format("Mark cell: ({0}, {1}) taken by installation: {2}", installationGrid.colIndexInChessboard, installationGrid.rowIndexInChessboard, installationGrid.setInstallationObjectKey));
                        Telnenex.SailCraft.Game.Logic.Playground.Instance.MarkCellTakenBySetInstallationAndRefreshCellMaterial(skillReleasePlayerUin, installationGrid, setInstallationGameObject);
                        relatedPlayerBattleStatus.MarkCellHasBeenTakenByInstallationObject(installationGrid);
                    }
                }
                else
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("Mark cell: ({0}, {1}) taken by installation: {2}", grid.colIndexInChessboard, grid.rowIndexInChessboard, grid.setInstallationObjectKey));
                    Telnenex.SailCraft.Game.Logic.Playground.Instance.MarkCellTakenBySetInstallationAndRefreshCellMaterial(skillReleasePlayerUin, grid, setInstallationGameObject);
                    relatedPlayerBattleStatus.MarkCellHasBeenTakenByInstallationObject(grid);
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Debug("Has already set installation object with key: {0}, just destroy the created set installation object", setInstallationObjKey);
                // Has already set installation object
                GameObject.Destroy(setInstallationGameObject);
            }
        }

        /// <summary>
        /// Rebuilds board objects from one player's battle status. For each stored object with
        /// cells, it builds a SkillChainInfo from the first cell, with that player as caster and
        /// the other player as target, and replays placement. Decoys go through the decoy placer,
        /// field and buff skills replay effects only when applyBuffAndFieldFX is set, and others
        /// are created per cell when missing. Dead objects are torn down. An unknown uin does
        /// nothing. Keys already registered are not placed again, so repeated syncs do not
        /// duplicate objects.
        /// </summary>
        public void SyncSetInstallationObjectsStatus(int uin, bool applyBuffAndFieldFX)
        {
            // 身份治疗的状态也会通过同步处理

            Telnenex.SailCraft.Game.Battle.BattleStatus player = null;

            if (uin == LocalPlayer.Uin)
            {
                player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayerBattleStatus;
            }
            else if (uin == RivalPlayer.Uin)
            {
                player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayerBattleStatus;
            }

            if (player == null)
            {
                return;
            }

            foreach (var kv in player.setInstallationObjectStatusDict)
            {
                var setInstallationObjectStatus = kv.Value;

                List<GridPos> gridList = setInstallationObjectStatus.CastOnCellList;

                // Entries with no cells are skipped, because the built chain takes its skill, ship
                // and keys from the first cell.
                if (gridList.Count > 0)
                {
                    SkillChainInfo skillChainInfo = new SkillChainInfo();

                    GridPos grid = gridList[0];
                    int skillId = grid.installationSetBySkillId;
                    skillChainInfo.skillId = skillId;
                    skillChainInfo.releaseByShipId = grid.installationSetByShipId;
                    skillChainInfo.casterPlayerUin = uin;
                    skillChainInfo.setInstallationGridList = gridList;
                    if (uin == LocalPlayer.Uin)
                    {
                        skillChainInfo.targetPlayerUin = RivalPlayer.Uin;
                    }
                    else
                    {
                        skillChainInfo.targetPlayerUin = LocalPlayer.Uin;
                    }

                    if (Skill.IsSetDecoyShip(skillId))
                    {
                        // When the decoy is already registered, its first cell stands in for the
                        // anchor. Otherwise the anchor returned by the placer is used for the
                        // death check below.
                        GridPos skillCaseGrid = grid;
                        if (!Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ContainsSetInstallationGameObject(skillCaseGrid.setInstallationObjectKey))
                        {
                            skillCaseGrid = PlaceDecoySetInstallationObjectItem(skillChainInfo, gridList);
                        }

                        if (skillCaseGrid.installationObjectDestroyed)
                        {
                            SyncSetInstallionObjectDead(uin, skillCaseGrid, skillChainInfo);
                        }
                    }
                    else if (Skill.IsFieldOrBuff(skillId))
                    {
                        // Field and buff entries place no object. With the flag off they are
                        // skipped entirely, dead state included.
                        if (applyBuffAndFieldFX)
                        {
                            SyncBuffAndFieldEffect(skillChainInfo);
                        }
                    }
                    else
                    {
                        // Every cell is checked on its own, so a missing object is created from
                        // that cell's own installing skill id.
                        for (int i = 0; i < gridList.Count; ++i)
                        {
                            GridPos skillCaseGrid = gridList[i];
                            if (!Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ContainsSetInstallationGameObject(skillCaseGrid.setInstallationObjectKey))
                            {
                                GameObject setInstallationGameObject = Skill.CreateSetInstallationObject(skillCaseGrid.installationSetBySkillId);
                                PlaceSetInstallationObject(skillCaseGrid, skillChainInfo, setInstallationGameObject);
                            }

                            // The death check runs whether or not the object was just created, so
                            // a sync after a death shows the destroyed state.
                            if (skillCaseGrid.installationObjectDestroyed)
                            {
                                SyncSetInstallionObjectDead(uin, skillCaseGrid, skillChainInfo);
                            }
                        }
                    }
                }
            }

            // 敌人死亡时，诱饵船对玩家也是死亡的，否则会出现没有的摆放物一直存在
            Telnenex.SailCraft.Game.Logic.Commander.Instance.HandleDeadSetInstallationPitfallDecoyVisible(player);
        }

        /// <summary>
        /// Replays buff and field effects for a built chain. They are visible only to the caster or
        /// during playback. The buff effect plays once and the field effect on every
        /// set-installation grid; with no effect data nothing plays.
        /// </summary>
        private void SyncBuffAndFieldEffect(SkillChainInfo skillChainInfo)
        {
            if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin || Telnenex.SailCraft.Game.UI.UIBattleHud.IsPlayBack)
            {
                LoggerSingleton<AppLogger>.Info("Player: {0} SyncBuffAndFieldEffect with Skill: {1}", skillChainInfo.casterPlayerUin, Skill.GetSkillName(skillChainInfo.skillId));
                List<GridPos> gridList = skillChainInfo.setInstallationGridList;

                Structs.SkillEffectInfo skillEffect = skillChainInfo.SkillEffect;
                if (skillEffect == null) return;

                Structs.SkillFXInfo buffFX = skillEffect.buffFX;
                if (buffFX != null)
                {
                    Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillBuffEffect(skillChainInfo, buffFX);
                }

                Structs.SkillFXInfo fieldFX = skillEffect.fieldFX;
                if (fieldFX != null)
                {
                    foreach (GridPos grid in gridList)
                    {
                        Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFieldEffect(skillChainInfo, fieldFX, grid);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the visuals of a dead object. It clears effects registered under its key,
        /// such as the marks from PlayMarkFXAtRivalPlayerChessboardCell, and also clears the
        /// ship-buff effect key when both ship and skill ids are positive. It then tells the
        /// manager to show the object, passing whether the owner is the local player. Ship-type
        /// objects then get the destroyed look. A null or empty key does nothing.
        /// </summary>
        public void SyncSetInstallionObjectDead(int ownerPlayerUin, GridPos gridPos, SkillChainInfo skillChainInfo)
        {
            if (!string.IsNullOrEmpty(gridPos.setInstallationObjectKey))
            {
                Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.ClearFXWithKey(gridPos.setInstallationObjectKey);

                // 如果是shipbuff，摧毁需要把它相关特效进行摧毁
                if (gridPos.installationSetByShipId > 0
                    && gridPos.installationSetBySkillId > 0)
                {
                    // The buff key is built from the installing player, ship and skill; it must
                    // match the key under which BuffSkill registered that effect.
                    string onlyShipBuffFXKey = Game.Battle.BuffSkill.GetSkillBuffFXKey(gridPos.installationSetByPlayerUin, gridPos.installationSetByShipId, gridPos.installationSetBySkillId);
                    Telnenex.SailCraft.Game.Battle.BattleFXMgr.Instance.ClearFXWithKey(onlyShipBuffFXKey);
                }

				Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ShowSetInstallationGameObject(gridPos.setInstallationObjectKey,
					true, ownerPlayerUin == LocalPlayer.Uin);

                if (Skill.SetInstallationObjectIsShip(gridPos.installationSetBySkillId))
                {
                    // Goes through Instance rather than this, which is the same object whenever
                    // the caller used Instance.
                    Instance.HandleSetInstallationShipDead(gridPos.setInstallationObjectKey);
                }
            }
        }

        /// <summary>
        /// Groups the chain's grids by set-installation key, keeping list order inside each group,
        /// and places one decoy per key. Example: grids A1, A2, B1 with keys a, a, b give the
        /// groups a:[A1, A2] and b:[B1], and two decoys.
        /// </summary>
        private void PlaceDecoySetInstallationObjects(SkillChainInfo skillChainInfo)
        {
            List<GridPos> gridList = skillChainInfo.setInstallationGridList;

            Dictionary<string, List<GridPos>> decoySetInstallationObjectDict = new Dictionary<string, List<GridPos>>();
            foreach (GridPos grid in gridList)
            {
                List<GridPos> decoyTakenGridList;
                if (!decoySetInstallationObjectDict.ContainsKey(grid.setInstallationObjectKey))
                {
                    decoyTakenGridList = new List<GridPos>();
                    decoySetInstallationObjectDict.Add(grid.setInstallationObjectKey, decoyTakenGridList);
                }
                else
                {
                    decoyTakenGridList = decoySetInstallationObjectDict[grid.setInstallationObjectKey];
                }

                decoyTakenGridList.Add(grid);
            }

            foreach (var kv in decoySetInstallationObjectDict)
            {
                var decoyKey = kv.Key;
                var decoyGridList = kv.Value;

                PlaceDecoySetInstallationObjectItem(skillChainInfo, decoyGridList);
            }
        }

        /// <summary>
        /// Picks the anchor cell and rotation for one decoy. If the first and last cells share a
        /// column, needHorizontalLaySetInstallationObject stays true, the anchor is the lowest row
        /// and there is no rotation. Otherwise the anchor is the lowest column and the object turns
        /// 90 degrees about Y. Example: (4,2), (4,3), (4,1) anchor at (4,1) unrotated; (2,5), (3,5)
        /// anchor at (2,5) rotated. The anchor is returned even when nothing is spawned.
        /// </summary>
        private GridPos PlaceDecoySetInstallationObjectItem(SkillChainInfo skillChainInfo, List<GridPos> decoyTakenGrids)
        {
            GridPos decoyCenterGrid = decoyTakenGrids[0];
            bool needHorizontalLaySetInstallationObject = true;

            if (decoyTakenGrids.Count > 1)
            {
                // Only the first and last cells decide the direction; the cells in between are not
                // checked.
                if (decoyTakenGrids[0].colIndexInChessboard == decoyTakenGrids[decoyTakenGrids.Count - 1].colIndexInChessboard)
                {
                    needHorizontalLaySetInstallationObject = true;
                    foreach (var grid in decoyTakenGrids)
                    {
                        if (grid.rowIndexInChessboard < decoyCenterGrid.rowIndexInChessboard)
                            decoyCenterGrid = grid;
                    }
                }
                else
                {
                    needHorizontalLaySetInstallationObject = false;
                    foreach (var grid in decoyTakenGrids)
                    {
                        if (grid.colIndexInChessboard < decoyCenterGrid.colIndexInChessboard)
                            decoyCenterGrid = grid;
                    }
                }
            }
            else
            {
                decoyCenterGrid = decoyTakenGrids[0];
            }

            if (!Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ContainsSetInstallationGameObject(decoyCenterGrid.setInstallationObjectKey))
            {
                GameObject setInstallationGameObject = Skill.SpawnDecoySetInstallationObject(decoyCenterGrid.installationSetBySkillId);

                if (setInstallationGameObject != null)
                {
                    PlaceSetInstallationObject(decoyCenterGrid, skillChainInfo, setInstallationGameObject);
                    if (needHorizontalLaySetInstallationObject)
                    {
                        // Rotation is applied after PlaceSetInstallationObject, so whatever
                        // orientation the placement sets is replaced here.
                        setInstallationGameObject.transform.localEulerAngles = Vector3.zero;
                    }
                    else
                    {
                        setInstallationGameObject.transform.localEulerAngles = new Vector3(0, 90, 0);
                    }
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Debug("Has already set installation object with key: {0}", decoyCenterGrid.setInstallationObjectKey);
            }

            return decoyCenterGrid;
        }

        /// <summary>
        /// Handle the event that a set installation ship dead, play destroyed state of set installation ship model.
        /// </summary>
        /// <param name='setInstallationShipKey'>
        /// Set installation ship key.
        /// </param>
        public void HandleSetInstallationShipDead(string setInstallationShipKey)
        {
            // Gives a registered ship object its destroyed look. Each distinct material gets its
            // main texture swapped for the texture named "<name>_destroyed" from
            // battledefault.assetbundle when that texture loads; materials without a texture or
            // without such a variant keep their look. Then the body/flag child is hidden and every
            // child particle system is cleared, stopped and deactivated. An unknown key does
            // nothing.
            GameObject setInstallationShipGO = Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.GetSetInstallationGameObject(setInstallationShipKey);
            if (setInstallationShipGO != null)
            {
                MeshRenderer[] ShipMeshRenderers = setInstallationShipGO.GetComponentsInChildren<MeshRenderer>();
                HashSet<Material> toBeDestroyedShipMaterials = new HashSet<Material>();

                // Turn ship model into destroyed mesh
                foreach (MeshRenderer renderer in ShipMeshRenderers)
                {
                    // The set ensures that a material shared by several renderers is swapped only
                    // once.
                    foreach (Material m in renderer.materials)
                    {
                        if (!toBeDestroyedShipMaterials.Contains(m))
                        {
                            toBeDestroyedShipMaterials.Add(m);

                            // body_d_1_1 ===> body_d_1_1_destroyed
							if (m.mainTexture != null)
							{
								string installationShipTextureName = m.mainTexture.name;

								string toBeDestroyedShipTextureName = string.Format("{0}_destroyed", m.mainTexture.name);
								Texture2D destryedTexture2D = Telnenex.SailCraft.AssetBundle.AssetBundleUtils.Load<Texture2D>("battledefault.assetbundle", toBeDestroyedShipTextureName, false);
								if (destryedTexture2D != null)
								{
									m.mainTexture = destryedTexture2D;
								}
							}
                        }
                    }
                }

                // Hide the flag of set installation ship
                Transform flag = setInstallationShipGO.transform.Find("body/flag");
                if (flag)
                {
                    flag.gameObject.SetActive(false);
                }

                // Disable the particles of set installation ship
                ParticleSystem[] particles = setInstallationShipGO.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particle in particles)
                {
                    particle.Clear();
                    particle.Stop();
                    particle.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Entry point for a chain that sets objects. It updates the HUD first: the local caster's
        /// skill status when the skill owns an object type, and the rival's lifeboat list. Then it
        /// places decoys grouped by key, or one object per missing grid for other skills. The HUD
        /// calls and the log read from the set-installation grid list, and the key is taken from
        /// its first grid, so the chain needs at least one set-installation grid.
        /// </summary>
        public void PlaceSkillSetInstallationObjects(SkillChainInfo skillChainInfo)
        {
            LoggerSingleton<AppLogger>.Debug("PlaceSkillSetInstallationObjects: {0} at {1} grid units",
                skillChainInfo.skillId, skillChainInfo.setInstallationGridList.Count);

            List<GridPos> gridList = skillChainInfo.setInstallationGridList;

            bool needPlaySetInstallationFXOnly = Skill.IsSetDecoyShip(skillChainInfo.skillId);

            {
                Telnenex.SailCraft.Game.UI.UIBattleHud battleHud = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance;

                string setInstallationObjKey = skillChainInfo.setInstallationGridList[0].setInstallationObjectKey;

                int setInstallationObjectSkillId = Skill.GetSetInstallationObjectOwnSkillId(skillChainInfo.skillId);
                if (setInstallationObjectSkillId > 0)
                {
                    if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin)   // 己方逻辑
                    {
                        battleHud.HandleSkillStatusChangedOnSpawnSetInstallationObject(setInstallationObjKey);
                    }
                }

                if (skillChainInfo.casterPlayerUin == RivalPlayer.Uin 
                    && Skill.IsSetLifeboat(skillChainInfo.skillId))
                {
                    battleHud.AddEnemyLifeBoatSetInstallationObject(setInstallationObjKey);
                }

                if (needPlaySetInstallationFXOnly)  // 诱饵船的摆放位置特殊
                {
                    PlaceDecoySetInstallationObjects(skillChainInfo);
                }
                else
                {
                    foreach (GridPos grid in gridList)
                    {
                        if (!Telnenex.SailCraft.Game.Battle.BattleSetInstallationObjectMgr.Instance.ContainsSetInstallationGameObject(grid.setInstallationObjectKey))
                        {
                            // Objects are created here from the chain's skillId, whereas
                            // SyncSetInstallationObjectsStatus creates them from each grid's
                            // installationSetBySkillId.
                            GameObject setInstallationGameObject = Skill.CreateSetInstallationObject(skillChainInfo.skillId);
                            if (setInstallationGameObject != null)
                            {
                                PlaceSetInstallationObject(grid, skillChainInfo, setInstallationGameObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds where a triggered chain fired. It scans every chain's triggerSkillList for an
        /// entry with the same skill id and owner, then matches it by releasing set-installation
        /// key or ship id. The first match writes its cell into the ref arguments and returns. With
        /// no match the ref values stay as passed, which PlaySkillTriggerFX sets to -1.
        /// </summary>
        public void GetTriggleSkillCastPosition(CastingParams cp, SkillChainInfo triggerSkillChainInfo,
            ref int triggeredCol, ref int triggeredRow)
        {
            for (int i = 0; i < cp.skillChainList.Count; ++i)
            {
                SkillChainInfo skillChainInfo = cp.skillChainList[i];
                if (skillChainInfo.triggerSkillList == null || skillChainInfo.triggerSkillList.Count == 0)
                {
                    continue;
                }

                for (int k = 0; k < skillChainInfo.triggerSkillList.Count; ++k)
                {
                    TriggerSkill triggerSkill = skillChainInfo.triggerSkillList[k];
                    if (triggerSkillChainInfo.skillId == triggerSkill.skillId
                        && triggerSkillChainInfo.casterPlayerUin == triggerSkill.ownerUin)
                    {
                        if (triggerSkillChainInfo.releaseBySetInstallationObjectKey == triggerSkill.skillReleasedBySetInstallationKey
                            || triggerSkillChainInfo.releaseByShipId == triggerSkill.skillReleasedByShipId)
                        {
                            triggeredCol = triggerSkill.triggerColIndexInChessboard;
                            triggeredRow = triggerSkill.triggerRowIndexInChessboard;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays a triggered skill's trigger effect where it fired. It picks the board, shows the
        /// trigger-type text, waits the effect delay, spawns the prefab, lifts it above a model
        /// standing on that cell, starts the sound and waits the effect duration. Without effect
        /// data or a triggerFX, it ends at once.
        /// </summary>
        public IEnumerator PlaySkillTriggerFX(CastingParams castingParams, SkillChainInfo skillChainInfo)
        {
            Structs.SkillEffectInfo skillEffect = skillChainInfo.SkillEffect;
            if (skillEffect != null)
            {
                if (skillEffect.triggerFX != null)
                {
                    // Board choice: active skills aimed at the other player use the target's
                    // board, while active self-cast skills and passive skills use the caster's
                    // board.
                    int skillTriggerChessboardOwnerPlayerUin = skillChainInfo.casterPlayerUin;
                    bool isActiveSkill = Skill.IsActiveSkill(skillChainInfo.skillId);
                    bool isCastToSelf = Skill.CastToSelf(skillChainInfo.skillId);
                    if (isActiveSkill && !isCastToSelf)
                    {
                        skillTriggerChessboardOwnerPlayerUin = skillChainInfo.targetPlayerUin;
                    }

                    if (!isActiveSkill)
                    {
                        skillTriggerChessboardOwnerPlayerUin = skillChainInfo.casterPlayerUin;
                    }

                    int skillTriggeredCol = -1;
                    int skillTriggeredRow = -1;
                    GetTriggleSkillCastPosition(castingParams, skillChainInfo, ref skillTriggeredCol, ref skillTriggeredRow);

                    // Both coordinates still at -1 mean no trigger entry matched. The coroutine
                    // logs, waits one frame and carries on with those coordinates.
                    if (skillTriggeredCol == -1
                        && skillTriggeredRow == -1)
                    {
                        LoggerSingleton<AppLogger>.Warn("Skill {0} triggered at invalid col and row in chessboard", skillChainInfo.skillId);
                        yield return null;
                    }

                    LoggerSingleton<AppLogger>.Info("Skill {0} triggered at ({1}, {2}) at {3}'s chessboard", skillChainInfo.skillId,
                        skillTriggeredCol, skillTriggeredRow, skillTriggerChessboardOwnerPlayerUin);

                    string triggerSkillAnimateTextOnTriggerCell = GetTriggerSkillAnimateTextOnTriggerCell(skillChainInfo);
                    if (!string.IsNullOrEmpty(triggerSkillAnimateTextOnTriggerCell))
                    {
                        LoggerSingleton<AppLogger>.Info("Play trigger skill {0} name text animation {1} at cell: ({2}, {3})",
                            skillChainInfo.skillId, triggerSkillAnimateTextOnTriggerCell, skillTriggeredCol, skillTriggeredRow);
                        Telnenex.SailCraft.Game.Logic.Playground.Instance.PlayTextAnimation(triggerSkillAnimateTextOnTriggerCell,
                            skillTriggerChessboardOwnerPlayerUin, skillTriggeredCol, skillTriggeredRow, false);
                    }

                    if (skillEffect.triggerFX.delay > 0)
                    {
                        yield return new WaitForSeconds(skillEffect.triggerFX.delay);
                    }

                    Transform fxTransform = Telnenex.SailCraft.Game.Logic.Playground.Instance.PlaySkillFX(skillTriggerChessboardOwnerPlayerUin, skillTriggeredCol,
                        skillTriggeredRow, skillEffect.triggerFX.fxPrefabName);

                    Telnenex.SailCraft.Game.Logic.ChessboardCell cell = Telnenex.SailCraft.Game.Logic.Playground.Instance.GetCell(skillTriggerChessboardOwnerPlayerUin,
                       skillTriggeredCol, skillTriggeredRow);
                    if (fxTransform != null && cell != null)
                    {
                        // When a model occupies the cell, the effect is raised 0.5 above that
                        // model's name01 anchor. Last honour, death whisper and safety device sit
                        // straight over the anchor; other trigger types keep the cell's x and z
                        // and take only the anchor's height.
                        if (cell.takenBy != null)
                        {
                            Transform namePositionTransform = cell.takenBy.transform.Find("name01");
                            if (namePositionTransform != null)
                            {
                                ESkillTriggerType skillTriggerType = Skill.GetSkillTriggerType(skillChainInfo.skillId);
                                if (skillTriggerType == ESkillTriggerType.eLastHonour
                                    || skillTriggerType == ESkillTriggerType.eDeathWhisper
                                    || skillTriggerType == ESkillTriggerType.eSafetyDevice)
                                {
                                    fxTransform.position = new Vector3(namePositionTransform.position.x, namePositionTransform.position.y + 0.5f, namePositionTransform.position.z);
                                }
                                else
                                {
                                    Transform cellPositionTransform = cell.cellGO.transform;
                                    fxTransform.position = new Vector3(cellPositionTransform.position.x, namePositionTransform.position.y + 0.5f, cellPositionTransform.position.z);
                                }
                            }
                        }
                    }

                    if (skillEffect.triggerSFX != null)
                    {
                        if (skillEffect.triggerSFX.delay > 0)
                        {
                            Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffectWithDelayed(skillEffect.triggerSFX.sfxName, skillEffect.triggerSFX.delay);
                        }
                        else
                        {
                            Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect(skillEffect.triggerSFX.sfxName);
                        }
                    }

                    // The coroutine holds for the trigger effect's full duration, so a caller
                    // yielding on it does not move on until the effect has played.
                    yield return new WaitForSeconds(skillEffect.triggerFX.duration);
                }
            }
        }

        /// <summary>
        /// Builds the text shown over the trigger cell. Fight-back, death whisper, safety device
        /// and last honour wrap the skill name in their own localized template. A fight-back that
        /// switches the round shows the switch-round hint instead. Any other trigger type shows the
        /// bare skill name.
        /// </summary>
        private string GetTriggerSkillAnimateTextOnTriggerCell(SkillChainInfo skillChainInfo)
        {
            ESkillTriggerType skillTriggerType = Skill.GetSkillTriggerType(skillChainInfo.skillId);
            string skillNameStr = Skill.GetSkillName(skillChainInfo.skillId);
            if (skillTriggerType == ESkillTriggerType.eFightBack)
            {
                skillNameStr = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_trigger_skill_fightback_name_template", true), Skill.GetSkillName(skillChainInfo.skillId));
                if (Skill.TriggerSkillSwitchRound(skillChainInfo.skillId))
                {
                    skillNameStr = Telnenex.SailCraft.Localization.MyLocalization.GetString("text_hint_switchround", true);
                }
            }
            else if (skillTriggerType == ESkillTriggerType.eDeathWhisper)
            {
                skillNameStr = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_trigger_skill_death_whisper_name_template", true),
                    Skill.GetSkillName(skillChainInfo.skillId));
            }
            else if (skillTriggerType == ESkillTriggerType.eSafetyDevice)
            {
                skillNameStr = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_trigger_skill_safety_device_name_template", true),
                    Skill.GetSkillName(skillChainInfo.skillId));
            }
            else if (skillTriggerType == ESkillTriggerType.eLastHonour)
            {
                skillNameStr = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_trigger_skill_last_honour_name_template", true),
                    Skill.GetSkillName(skillChainInfo.skillId));
            }

            return skillNameStr;
        }

        /// <summary>
        /// Returns true when the rival cast a skill on itself. Before that, it fills every ENone
        /// grid in both lists with the cell status the rival's board currently shows;
        /// PlaySkillReleaseFX then skips the release effect. Grids are changed in place on the
        /// chain's own lists.
        /// </summary>
        private bool HandleRivalCastSkillToSelf(SkillChainInfo skillChainInfo)
        {
            // Rival cast skill to self, which is skill need to be responsed on rival chessboard indicate
            bool rivalCastSkillToSelf = false;
            if (Skill.CastToSelf(skillChainInfo.skillId)
                && skillChainInfo.casterPlayerUin != LocalPlayer.Uin)
            {
                rivalCastSkillToSelf = true;

                Game.ShipModels.PlayerModel rivalPlayer = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayer;

                for (int i = 0; i < skillChainInfo.setInstallationGridList.Count; ++i)
                {
                    GridPos grid = skillChainInfo.setInstallationGridList[i];
                    if (grid.status == Telnenex.SailCraft.Game.Logic.EGridStatus.ENone)
                    {
                        Telnenex.SailCraft.Game.Logic.EGridStatus status = Telnenex.SailCraft.Game.Logic.Playground.Instance.GetCellStatus(rivalPlayer, grid.colIndexInChessboard, grid.rowIndexInChessboard);
                        grid.status = status;
                    }
                }

                for (int i = 0; i < skillChainInfo.hitTargetGridList.Count; ++i)
                {
                    GridPos grid = skillChainInfo.hitTargetGridList[i];
                    if (grid.status == Telnenex.SailCraft.Game.Logic.EGridStatus.ENone)
                    {
                        Telnenex.SailCraft.Game.Logic.EGridStatus status = Telnenex.SailCraft.Game.Logic.Playground.Instance.GetCellStatus(rivalPlayer, grid.colIndexInChessboard, grid.rowIndexInChessboard);
                        grid.status = status;
                    }
                }
            }

            return rivalCastSkillToSelf;
        }

        /// <summary>
        /// Returns the first chain in the cast with the given skill id, or null. It matches by id
        /// only, not by caster.
        /// </summary>
        private SkillChainInfo FindAntiairSkillInSkillChains(CastingParams castingParams, int antiairSkillId)
        {
            for (int i = 0; i < castingParams.skillChainList.Count; ++i)
            {
                SkillChainInfo skillInfo = castingParams.skillChainList[i];
                if (skillInfo.skillId == antiairSkillId)
                {
                    return skillInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Plays the launch effect of a chain. Rival self-casts and buff or debuff chains show
        /// nothing here. Torpedoes play an indicator effect at the cast center and wait out their
        /// travel time. Other skills use releaseFX, or beCounteredFX when antiair countered an
        /// airstrike, and place it on each cast cell or at a center. It then starts the sound,
        /// waits the duration, and after a counter leaves an antiair mark.
        /// </summary>
        public IEnumerator PlaySkillReleaseFX(CastingParams castingParams, SkillChainInfo skillChainInfo)
        {
            string skillName = Skill.GetSkillName(skillChainInfo.skillId);
            LoggerSingleton<AppLogger>.Debug("Player {0} PlaySkillReleaseFX of skill: {1}", skillChainInfo.casterPlayerUin, skillName);

            if (HandleRivalCastSkillToSelf(skillChainInfo))
            {
                LoggerSingleton<AppLogger>.Debug("Rival cast skill to self, just skip it.");
                yield break;
            }

            // buf or debuf can not determin hit target when released.
            if (skillChainInfo.isDebuffSkill
                || skillChainInfo.isBuffSkill)
            {
                yield break;
            }

            int skillCastCenterCol = castingParams.skillCastCenterColIndex;
            int skillCastCenterRow = castingParams.skillCastCenterRowIndex;

            if (Skill.IsTorpedo(skillChainInfo.skillId))
            {
                Indicator.SkillFXParams skillParams = new Telnenex.SailCraft.Skill.Indicator.SkillFXParams();
                skillParams.castingParams = castingParams;
                skillParams.skillChainInfo = skillChainInfo;
                skillParams.skillCastCenterColIndex = skillCastCenterCol;
                skillParams.skillCastCenterRowIndex = skillCastCenterRow;
                skillParams.skillFX = null;
                Indicator.IndicatorEffectFactory.Instance.PlaySkillFX(skillParams);

                LoggerSingleton<AppLogger>.Info(string.Format("Play torpedo release effect at cell ({0}, {1})", skillParams.skillCastCenterColIndex, skillParams.skillCastCenterRowIndex));

                // Travel time grows with the number of hit grids: 0.5 s plus 0.15 s per grid.
                // Example: 4 grids wait 1.1 s.
                float torpedoMovingDuration = 0.5f + 0.15f * skillChainInfo.hitTargetGridList.Count;
                yield return new WaitForSeconds(torpedoMovingDuration);
            }
            else
            {
                Structs.SkillEffectInfo skillEffect = skillChainInfo.SkillEffect;
                if (skillEffect == null)
                {
                    LoggerSingleton<AppLogger>.Debug("SkillEffect of skill: {0} is null, just skip it.", skillName);
                    yield break;
                }

                bool shouldMarkAntiair = false;
                GridPos triggerAntiairGrid = null;

                Structs.SkillFXInfo toPlayFX = skillEffect.releaseFX;
                Structs.SkillSFXInfo toPlaySFX = skillEffect.releaseSFX;
                // Only the first antiair entry among the triggers counts. Its trigger cell is
                // where the mark goes. The set-installation identity is copied from the antiair
                // chain's first set-installation hit, so the mark is registered under that
                // object's key and goes away with it.
                if (skillChainInfo.triggerSkillList != null && skillChainInfo.triggerSkillList.Count > 0
                    && Skill.IsAirstrikeSkill(skillChainInfo.skillId))
                {
                    foreach (var triggerSkill in skillChainInfo.triggerSkillList)
                    {
                        if (Skill.IsAntiair(triggerSkill.skillId))
                        {
                            LoggerSingleton<AppLogger>.Debug("Airstrike skill: {0} has been anti by skill: {1}", skillName, Skill.GetSkillName(triggerSkill.skillId));
                            toPlayFX = skillEffect.beCounteredFX;
                            toPlaySFX = skillEffect.beCounteredSFX;

                            shouldMarkAntiair = true;
                            triggerAntiairGrid = new GridPos();

                            triggerAntiairGrid.colIndexInChessboard = triggerSkill.triggerColIndexInChessboard;
                            triggerAntiairGrid.rowIndexInChessboard = triggerSkill.triggerRowIndexInChessboard;

                            // The grid infomation should get from antiair' hit grids list
                            SkillChainInfo antiaireSkilllInfo = FindAntiairSkillInSkillChains(castingParams, triggerSkill.skillId);
                            if (antiaireSkilllInfo != null)
                            {
                                foreach (var antiairHitGrid in antiaireSkilllInfo.hitTargetGridList)
                                {
                                    if (antiairHitGrid.hitTargetType == (int)EHitTargetType.eSetInstallationObject)
                                    {
                                        triggerAntiairGrid.setInstallationObjectKey = antiairHitGrid.setInstallationObjectKey;
                                        triggerAntiairGrid.installationSetByShipId = antiairHitGrid.installationSetByShipId;
                                        triggerAntiairGrid.installationSetBySkillId = antiairHitGrid.installationSetBySkillId;
                                        triggerAntiairGrid.installationSetByPlayerUin = antiairHitGrid.installationSetByPlayerUin;
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }

                // A countered airstrike without a beCounteredFX also ends here, so no antiair mark
                // is placed.
                if (toPlayFX == null)
                {
                    LoggerSingleton<AppLogger>.Debug("To be played releaseFX of skill: {0} is null, just skip it.", skillName);
                    yield break;
                }

                // Cast cells are the set-installation grids when there are any, and otherwise the
                // hit grids. The sort runs in place on the chain's own list.
                List<GridPos> skillCastGrids = skillChainInfo.hitTargetGridList;
                if (skillChainInfo.setInstallationGridList != null && skillChainInfo.setInstallationGridList.Count > 0)
                {
                    skillCastGrids = skillChainInfo.setInstallationGridList;
                }
                skillCastGrids.Sort(GridPos.Comparer);

                // The delay comes before every placement branch, so the whole release effect
                // starts late rather than per cell.
                if (toPlayFX.delay > 0)
                {
                    yield return new WaitForSeconds(toPlayFX.delay);
                }

                Structs.SkillFXCastTarget skillFXCastTarget = toPlayFX.castTarget;
                if (skillFXCastTarget == Structs.SkillFXCastTarget.HitPoint)
                {
                    if (skillCastGrids != null && skillCastGrids.Count > 0)
                    {
                        foreach (GridPos hitGrid in skillCastGrids)
                        {
                            Indicator.SkillFXParams skillParams = new Telnenex.SailCraft.Skill.Indicator.SkillFXParams();
                            skillParams.castingParams = castingParams;
                            skillParams.skillChainInfo = skillChainInfo;
                            skillParams.skillCastCenterColIndex = hitGrid.colIndexInChessboard;
                            skillParams.skillCastCenterRowIndex = hitGrid.rowIndexInChessboard;
                            skillParams.skillFX = toPlayFX;

                            LoggerSingleton<AppLogger>.Info(string.Format("Skill {0} cast to cells, play release effect {1} at cell: ({2}, {3})",
                                skillChainInfo.skillId, skillParams.FXName, skillParams.skillCastCenterColIndex, skillParams.skillCastCenterRowIndex));
                            Indicator.IndicatorEffectFactory.Instance.PlaySkillFX(skillParams);
                        }
                    }
                    else
                    {
                        // With no cells, the effect falls back to the indicator cast center
                        // carried in CastingParams.
                        Indicator.SkillFXParams skillParams = new Telnenex.SailCraft.Skill.Indicator.SkillFXParams();
                        skillParams.castingParams = castingParams;
                        skillParams.skillChainInfo = skillChainInfo;
                        skillParams.skillCastCenterColIndex = skillCastCenterCol;
                        skillParams.skillCastCenterRowIndex = skillCastCenterRow;
                        skillParams.skillFX = toPlayFX;

                        LoggerSingleton<AppLogger>.Info(string.Format("Skill {0} does not cast to cell, play release effect {1} at player's indicator cast cell: ({2}, {3})",
                             skillChainInfo.skillId, skillParams.FXName, skillParams.skillCastCenterColIndex, skillParams.skillCastCenterRowIndex));
                        Indicator.IndicatorEffectFactory.Instance.PlaySkillFX(skillParams);
                    }
                }
                else if (skillFXCastTarget == Structs.SkillFXCastTarget.ChessboardCenter)
                {
                    // Starts from the player's indicator center. A triggered chain moves it to the
                    // middle sorted cast cell; for example, 5 cells use index 2. A skill cast on a
                    // player overrides both with the board center; for example, a 10 by 10 board
                    // gives (5, 5).
                    Indicator.SkillFXParams skillParams = new Telnenex.SailCraft.Skill.Indicator.SkillFXParams();
                    skillParams.castingParams = castingParams;
                    skillParams.skillChainInfo = skillChainInfo;
                    skillParams.skillFX = toPlayFX;

                    // Local player cast skill effect
                    skillParams.skillCastCenterColIndex = skillCastCenterCol;
                    skillParams.skillCastCenterRowIndex = skillCastCenterRow;

                    // Apply buff or dubuff on trigger chain, just play center sight on target's chessboard
                    SkillChainInfo otherSkillChainInfo;
                    if (Skill.SkillBeTriggeredByOtherSkill(skillChainInfo, castingParams, out otherSkillChainInfo)
                        && skillCastGrids != null && skillCastGrids.Count > 0)
                    {
                        int middleIndex = skillCastGrids.Count / 2;
                        skillParams.skillCastCenterColIndex = skillCastGrids[middleIndex].colIndexInChessboard;
                        skillParams.skillCastCenterRowIndex = skillCastGrids[middleIndex].rowIndexInChessboard;
                    }

                    // Apply buff or dubuff to player, play center sight on check point
                    if (Skill.IsCastToPlayer(skillChainInfo.skillId))
                    {
                        int targetPlayerUin = skillChainInfo.targetPlayerUin;
                        if (Skill.CastToSelf(skillChainInfo.skillId))
                        {
                            targetPlayerUin = skillChainInfo.casterPlayerUin;
                        }

                        Game.Logic.ChessBoard chessBoard = Telnenex.SailCraft.Game.Logic.Playground.Instance.GetChessboard(targetPlayerUin);
                        skillParams.skillCastCenterColIndex = chessBoard.Cols / 2; // checkpoint col index
                        skillParams.skillCastCenterRowIndex = chessBoard.Rows / 2; // checkpoint row index
                    }

                    LoggerSingleton<AppLogger>.Info(string.Format("Skill {0} cast to center sight, play release effect {1} at center sight cell: ({2}, {3})",
                         skillChainInfo.skillId, skillParams.FXName, skillParams.skillCastCenterColIndex, skillParams.skillCastCenterRowIndex));
                    Indicator.IndicatorEffectFactory.Instance.PlaySkillFX(skillParams);
                }

                if (toPlaySFX != null)
                {
                    if (toPlaySFX.delay > 0)
                    {
                        Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffectWithDelayed(toPlaySFX.sfxName, toPlaySFX.delay);
                    }
                    else
                    {
                        Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect(toPlaySFX.sfxName);
                    }
                }

                // The mark waits for the full countered effect. It goes only on the rival's board,
                // because PlayMarkFXAtRivalPlayerChessboardCell decides by the chain's target.
                yield return new WaitForSeconds(toPlayFX.duration);

                if (shouldMarkAntiair)
                {
                    PlayMarkFXAtRivalPlayerChessboardCell(triggerAntiairGrid, skillChainInfo, "field_antiair_loop", Telnenex.SailCraft.Game.Battle.FXType.AirDefense);
                }
            }
        }
    }
}
