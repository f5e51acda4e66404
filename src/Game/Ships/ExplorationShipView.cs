/*
 * Scene view for an exploration ship that greys the model while it is locked, shows floating signs
 * (a rest-time bar, a chest sign and a status icon) and drives ExplorationShipAnimator.
 * SpawnShipGameObject attaches the animator, seeds the cached lock and working states so the first
 * HandleStatusChanged applies them, and registers HandleStatusChanged with TimeMgr.
 * DespawnShipGameObject and StopShowAllFloatSigns unregister it. HandleStatusChanged re-applies
 * grey and signs only when the cached state differs from the model, while the status icon and rest
 * time refresh on every call. Selecting an owned finished ship opens its chest and preloads the
 * result's assets behind a loading screen before pushing UIOpenChest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Chest;

namespace Telnenex.SailCraft.Game.Ships
{
    public class ExplorationShipView : ShipView
    {
        private Transform mChestSign;
        private ExplorationShipTimeBar mTimeBar;
        private UIShipStatusIcon mShipStatusIcon;
        
        /// <summary>
        /// Cached grey state; true means the ship is currently drawn grey.
        /// </summary>
        private bool mLockStatus = false;
        private OpenedChest openedChest = null;
        
        /// <summary>
        /// Last working status applied to the signs and animator; resetting it to None makes the
        /// next HandleStatusChanged treat any other model status as a change.
        /// </summary>
        private ExplorationShipWorkingStatus mWorkingStatus = ExplorationShipWorkingStatus.None;

        private ExplorationShipAnimator explorationShipAnimator;
        
        /// <summary>
        /// When set, replaces the default selection handling for owned ships; ships owned by others
        /// still open the info dialog first.
        /// </summary>
        public Action onShipSelected;
        
        public ExplorationShipModel ExplorationShipModel
        {
            get
            {
                return ShipModel as ExplorationShipModel;
            }
        }
        
        public override GameObject SpawnShipGameObject()
        {
            GameObject ret = base.SpawnShipGameObject();
            
            explorationShipAnimator = NGUITools.AddMissingComponent<ExplorationShipAnimator>(ret);
            // Must precede HandleStatusChanged below, which calls SwitchState and may spawn
            // effects that read the model.
            explorationShipAnimator.SetShipModel(ExplorationShipModel);
            
            // Seeded as the opposite of the real value so the comparison in HandleStatusChanged
            // differs and UpdateLockStatus runs on the first call.
            mLockStatus = !ShouldBeGrey();
            mWorkingStatus = ExplorationShipWorkingStatus.None;
            HandleStatusChanged();
            
            TimeMgr.Instance.AddTimer(HandleStatusChanged);   
            return ret;
        }
        
        public override void DespawnShipGameObject()
        {
            // Signs are removed before the base despawn because they are anchored to
            // ShipGameObject.
            DestroyTimeBar();
            DestroyChestSign();
            HideShipStatus();

            if(TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(HandleStatusChanged);
            }

            if(explorationShipAnimator != null)
            {
                // None takes the idle path, which clears the Working flag and despawns the wake
                // effects.
                explorationShipAnimator.SwitchState(ExplorationShipWorkingStatus.None);
            }
            
            base.DespawnShipGameObject();
        }
        
        public override void OnShipSelected()
        {
            // Ships of other players always get the read-only info dialog, whatever their status.
            if (ShipModel != null && !ShipModel.OwnedByLocalPlayer)
            {
                this.PlayShipSelectedSFX();
                UIDialogManager.Instance.OpenDialog("UIExplorationShipInfo", true, null, ExplorationShipModel);
                return;
            }

            if (onShipSelected != null)
            {
                onShipSelected();
                return;
            }

            if (ShipModel.ShipType == EnumShipType.ExplorationShip)
            {
                // Finish means a chest is ready; the pickup effect plays on the sign's
                // "main_box/effect" child when both exist.
                if (ExplorationShipModel.WorkingStatus == ExplorationShipWorkingStatus.Finish)
                {
                    if (mChestSign != null)
                    {
                        Transform effect = mChestSign.Find("main_box/effect");
                        if (effect != null)
                        {
                            VO<FXSpawnPool>.It.SpawnFXToPoint("eff_mainbox_pickup", effect);
                        }
                    }
                    SoundManager.Instance.PlaySoundEffect("sfx_menubox_pickup_once");
                    
                    // Created before the request so OnChestOpenResponse and PreloadShips can fill
                    // it in.
                    openedChest = new OpenedChest();
                    openedChest.ChestProtype = ExplorationShipModel.ChestProtype;
                    ExplorationShipModel.OpenChest(OnChestOpenResponse);
                }
                else
                {
                    this.PlayShipSelectedSFX();
                    UIDialogManager.Instance.OpenDialog(
                        "UIExplorationShipInfo", true ,null, ExplorationShipModel);
                }
            }
            else
            {
                this.PlayShipSelectedSFX();
                base.OnShipSelected();
            }
        }

        void OnChestOpenResponse(EnumFaildType failedType, ChestResult result, int leagueLevel)
        {
            // Any failure type ends the response here without loading anything.
            if(failedType != EnumFaildType.None)
            {
                return;
            }
            StartCoroutine(PreloadShips(result, leagueLevel));
        }

        private IEnumerator PreloadShips(ChestResult result, int leagueLevel)
        {
            // Gold is lowered by result.gold while the chest loads and raised by the same amount
            // after UIOpenChest is pushed, with OnUserInfoChanged raised each time; for example
            // 500 with result.gold 120 shows 380, then 500 again.
            ShareData.Instance.LocalPlayer.Gold -= result.gold;
            if (ShareData.Instance.LocalPlayer.OnUserInfoChanged != null)
            {
                ShareData.Instance.LocalPlayer.OnUserInfoChanged();
            }

            UILoading.Instance.Show("loading_chest_ship", 0, -1f);
            openedChest.leagueLevel = leagueLevel;
            openedChest.ComeFromShop = false;
            openedChest.ChestResult = result;
            openedChest.CreateShipView();
            // Waits for PreLoadShipAssets to finish before the loading screen is hidden and the
            // chest UI opens.
            yield return CoroutineUtil.StartMonoCoroutine(openedChest.PreLoadShipAssets());
            UILoading.Instance.Hide("loading_chest_ship");
            UIUtils.CloseFloatInfo();
            UIMgr.Instance.Push("UIOpenChest", null, false, openedChest);
            // Dropped once handed to UIOpenChest, so the next pickup builds a new one.
            openedChest = null;
            
            ShareData.Instance.LocalPlayer.Gold += result.gold;
            if (ShareData.Instance.LocalPlayer.OnUserInfoChanged != null)
            {
                ShareData.Instance.LocalPlayer.OnUserInfoChanged();
            }
        }

        public void HandleStatusChanged()
        {
            bool shouldBeGrey = ShouldBeGrey();
            // Grey materials are re-applied only when the grey state actually flips.
            if(mLockStatus != shouldBeGrey)
            {
                mLockStatus = shouldBeGrey;
                UpdateLockStatus();
            }
            
            if(mWorkingStatus != ExplorationShipModel.WorkingStatus)
            {
                // Signs are only shown for the local player's ships, but the cached status and the
                // animator update for every ship.
                if(ExplorationShipModel.OwnedByLocalPlayer)
                {
                    switch(ExplorationShipModel.WorkingStatus)
                    {
                        case ExplorationShipWorkingStatus.None:
                        {
                            HideChestSign();
                            HideTimeBar();
                            break;
                        }
                        case ExplorationShipWorkingStatus.Idle:
                        {
                            HideChestSign();
                            HideTimeBar();
                            break;
                        }
                        case ExplorationShipWorkingStatus.Busy:
                        {
                            HideChestSign();
                            ShowTimeBar();
                            break;
                        }
                        case ExplorationShipWorkingStatus.Finish:
                        {
                            ShowChestSign();
                            HideTimeBar();
                            break;
                        }
                        default:
                        {
                            HideChestSign();
                            HideTimeBar();
                            break;
                        }
                    }
                }
                
                mWorkingStatus = ExplorationShipModel.WorkingStatus;
                explorationShipAnimator.SwitchState(ExplorationShipModel.WorkingStatus);
            }
            
            // Runs on every call so the icon follows changes in affordability even when no status
            // changes.
            UpdateShipStatusIcon();
            
            // While Busy, the rest-time label is refreshed on each call; the progress bar is set
            // only in ShowTimeBar.
            if(mWorkingStatus == ExplorationShipWorkingStatus.Busy)
            {
                if(mTimeBar != null)
                {
                    mTimeBar.labelRestTime.text = TimeUtils.GetTimeString((int)ExplorationShipModel.RestTime);
                }
            }
        }
        
        public void ShowTimeBar()
        {
            if(mTimeBar == null)
            {
                // Created once, then hidden and re-shown rather than rebuilt.
                mTimeBar = ExplorationShipTimeBar.CreateTimeBar();
            }
            else
            {
                if(!mTimeBar.gameObject.activeSelf)
                {
                    mTimeBar.gameObject.SetActive(true);
                }
            }
            
            mTimeBar.labelRestTime.text = TimeUtils.GetTimeString((int)ExplorationShipModel.RestTime);
            // Fraction elapsed: (duration - rest) / duration, so a duration of 3600 with 900 left
            // gives 0.75.
            mTimeBar.progressBar.value = ((float)ExplorationShipModel.Protype.ExplorationDuration - (float)ExplorationShipModel.RestTime) / (float)ExplorationShipModel.Protype.ExplorationDuration;
            
            // Anchors to the "name01" child when present, otherwise to the ship root.
            Transform followTransform = ShipGameObject.transform.Find("name01");
            if(followTransform == null)
            {
                followTransform = ShipGameObject.transform;
            }
            mTimeBar.controlFollowPosition._targetTransform = followTransform;
            mTimeBar.controlFollowPosition._offset3d = new Vector3(-0.5f, 0.5f, 0);
            mTimeBar.controlFollowPosition.Follow();
        }
        
        public void HideTimeBar()
        {
            if(mTimeBar != null)
            {
                mTimeBar.gameObject.SetActive(false);
            }
        }
        
        public void DestroyTimeBar()
        {
            if(mTimeBar != null)
            {
                UnityEngine.Object.Destroy(mTimeBar.gameObject);
            }
        }
        
        public void ShowChestSign()
        {
            // The sign is instantiated once for the current ChestId and reused; later shows only
            // reparent and reactivate it.
            if(mChestSign == null)
            {
                string chestId = ExplorationShipModel.ChestId;
                GameObject chestPrefab = SelectChestSign(chestId);
                // With no prefab, nothing is shown and mChestSign stays null, so the next show
                // tries again.
                if (chestPrefab == null) return;
                mChestSign = UnityEngine.Object.Instantiate(chestPrefab).transform;
                mChestSign.localScale = Vector3.one;
            }
            
            NGUITools.SetLayer(mChestSign.gameObject, LayerUtils.LayerTransparentFX);
            Transform followTransform = ShipGameObject.transform.Find("name01");
            if(followTransform != null)
            {
                // Reparented on every show, then zeroed so it sits exactly on the anchor.
                mChestSign.parent = followTransform;
            }
            else
            {
                mChestSign.parent = ShipGameObject.transform;
            }
            mChestSign.localPosition = Vector3.zero;
            if(!mChestSign.gameObject.activeSelf)
            {
                mChestSign.gameObject.SetActive(true);
            }
        }

        public GameObject SelectChestSign(string chestId)
        {
            // Unknown ids, including an empty one, fall back to the pirate prefab; every choice
            // loads from "default.assetbundle".
            string chestPrefabName = "prefab_main_box_pirate";
            switch(chestId)
            {
                case "priate_chest":
                    chestPrefabName = "prefab_main_box_pirate";
                    break;
                case "rust_chest":
                    chestPrefabName = "prefab_main_box_rust";
                    break;
                case "silver_chest":
                    chestPrefabName = "prefab_main_box_silver";
                    break;
                case "gold_chest":
                    chestPrefabName = "prefab_main_box_gold";
                    break;
                case "kraken_chest":
                    chestPrefabName = "prefab_main_box_monster";
                    break;
                case "giant_chest":
                    chestPrefabName = "prefab_main_box_ice";
                    break;
                case "teaching_junior_chest":
                    chestPrefabName = "prefab_main_box_pirate";
                    break;
                case "teaching_middle_chest":
                    chestPrefabName = "prefab_main_box_silver";
                    break;
                default:
                {
                    break;
                }
            }
            return AssetBundle.AssetBundleUtils.Load<GameObject>("default.assetbundle", chestPrefabName);
        }
        
        public void HideChestSign()
        {
            if(mChestSign != null && mChestSign.gameObject.activeSelf)
            {
                mChestSign.gameObject.SetActive(false);
            }
        }
        
        public void DestroyChestSign()
        {
            if(mChestSign != null)
            {
                UnityEngine.Object.Destroy(mChestSign.gameObject);
                mChestSign = null;
                // Runs after the sign's destruction so assets it alone used can be released.
                Resources.UnloadUnusedAssets();
            }
        }
        
        private void UpdateShipStatusIcon()
        {
            if(!ExplorationShipModel.OwnedByLocalPlayer)
            {
                return;
            }
            
            // Locked ships show whether HireCost is affordable, idle unlocked ships show whether
            // ExplorationCost is affordable, and any other state removes the icon.
            if(mLockStatus)
            {
                if(CostStruct.IsEnoughCost(ExplorationShipModel.HireCost) == EnumFaildType.None)
                {
                    ShowShipStatus(UIShipStatusIcon.EnumShipStatus.WaitForUnlock);        
                }
                else
                {
                    ShowShipStatus(UIShipStatusIcon.EnumShipStatus.UnableUnlock);
                }
            }
            else if(mWorkingStatus == ExplorationShipWorkingStatus.Idle)
            {
                if(CostStruct.IsEnoughCost(ExplorationShipModel.Protype.ExplorationCost) == EnumFaildType.None)
                {
                    ShowShipStatus(UIShipStatusIcon.EnumShipStatus.EnoughMineral);
                }
                else
                {
                    ShowShipStatus(UIShipStatusIcon.EnumShipStatus.NotEnoughMineral);
                }
            }
            else
            {
                HideShipStatus();
            }
        }
        
        public void ShowShipStatus(UIShipStatusIcon.EnumShipStatus status)
        {
            if(mShipStatusIcon == null)
            {
                Transform followTransform = ShipGameObject.transform.Find("name01");
                // The icon is created once, anchored to "name01", and afterwards only its status
                // changes.
                mShipStatusIcon = UIShipStatusIcon.CreateShipStatusIcon(followTransform, ShipComponent);
            }

            mShipStatusIcon.ShipStatus = status;
        }
        
        public void HideShipStatus()
        {
            if(mShipStatusIcon != null)
            {
                // Destroyed rather than hidden, so the next ShowShipStatus builds a new icon.
                UnityEngine.Object.Destroy(mShipStatusIcon.gameObject);
                mShipStatusIcon = null;
            }
        }
        
        public void StopShowAllFloatSigns()
        {
            TimeMgr.Instance.RemoveTimer(HandleStatusChanged);
            // Resetting to None lets ResumeShowAllFloatSigns see the model's status as a change
            // and show the signs again.
            mWorkingStatus = ExplorationShipWorkingStatus.None;
            HideTimeBar();
            HideChestSign();
            HideShipStatus();
        }

        public void ResumeShowAllFloatSigns()
        {
            // Refreshes right away so the signs reappear before the next timer call.
            HandleStatusChanged();
            TimeMgr.Instance.AddTimer(HandleStatusChanged);
        }

        public void UpdateLockStatus()
        {
            if(mLockStatus)
            {
                // Grey also hides the "body/effect01" child when present, and the normal branch
                // shows it again.
                GreyMaterial.GreyGameObject(ShipGameObject, true);
                Transform effect = ShipGameObject.transform.Find("body/effect01");
                if(effect != null)
                {
                    effect.gameObject.SetActive(false);
                }
            }
            else
            {
                GreyMaterial.NormalizeGameObject(ShipGameObject, true);
                Transform effect = ShipGameObject.transform.Find("body/effect01");
                if(effect != null)
                {
                    effect.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Busy and Finish ships are never grey; otherwise a ship is grey only when IsLock is true
        /// and IsHire is false, so a locked, unhired Idle ship is grey.
        /// </summary>
        bool ShouldBeGrey()
        {
            if(ExplorationShipModel.WorkingStatus == ExplorationShipWorkingStatus.Finish ||
               ExplorationShipModel.WorkingStatus == ExplorationShipWorkingStatus.Busy)
            {
                return false;
            }

            if (!ExplorationShipModel.IsLock)
            {
                return false;
            }
            
            if(ExplorationShipModel.IsHire)
            {
                return false;
            }
            
            return true;
        }
    }
}
