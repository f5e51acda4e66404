/*
 * Shows a coin marker over a merchant ship owned by the local player while its model reports
 * collectable gold, and turns a tap on the ship into a gold collection. Spawning registers
 * HandleCoinSignDisplay with the shared timer manager, but only for the local player's ships.
 * Despawning removes that timer and destroys the marker before the base cleanup runs. The marker
 * is created on first show and reused afterwards; it is hidden, not destroyed, when gold runs out
 * or a collection succeeds.
 */
using UnityEngine;
using System;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.Ships
{
    public class MerchantShipView : ShipView
    {
        /// <summary>
        /// Marker instance; null until the first ShowCoinSign and again after DestroyCoinSign.
        /// </summary>
        private Transform mCoinSign;
        private long mLastCollectTimeStamp = -1;

        /// <summary>
        /// The as cast yields null when the model is not a merchant model, so callers below assume
        /// a merchant model is bound.
        /// </summary>
        public MerchantShipModel MerchantShipModel
        {
            get { return ShipModel as MerchantShipModel; }
        }

        public override GameObject SpawnShipGameObject()
        {
            GameObject shipGameObject = base.SpawnShipGameObject();

            // Ships of other players never get the timer, so they never show the marker.
            if (ShipModel.OwnerPlayerUin == ShareData.Instance.LocalPlayer.Uin)
            {
                Logic.TimeMgr.Instance.AddTimer(HandleCoinSignDisplay);
            }

            return shipGameObject;
        }

        public override void DespawnShipGameObject()
        {
            // The manager instance may be gone when teardown happens, so removal is skipped in
            // that case.
            if (Logic.TimeMgr.Instance != null)
            {
                Logic.TimeMgr.Instance.RemoveTimer(HandleCoinSignDisplay);
            }

            DestroyCoinSign();

            base.DespawnShipGameObject();
        }

        /// <summary>
        /// Timer callback that re-checks on every tick; showing also requires a spawned ship
        /// object, because ShowCoinSign parents the marker to it.
        /// </summary>
        public void HandleCoinSignDisplay()
        {
            if(MerchantShipModel.CouldCollectGold && ShipGameObject != null)
            {
                ShowCoinSign();
            }
            else
            {
                HideCoinSign();
            }
        }

        public void ShowCoinSign()
        {
            if (mCoinSign == null)
            {
                var assetbundle = AssetBundle.AssetBundleMgr.Instance.GetAssetBundle("default.assetbundle");
                GameObject prefab = assetbundle.LoadAsset<GameObject>("prefab_coin");
                var go = Instantiate(prefab) as GameObject;

                mCoinSign = go.transform;
            }      
            // The layer and parent are reapplied on every show, so the marker follows the current
            // ship object even after a respawn.
            NGUITools.SetLayer(mCoinSign.gameObject, LayerUtils.LayerTransparentFX);

            Transform nameGo = ShipGameObject.transform.Find("name01");
            if (nameGo != null)
            {
                mCoinSign.parent = nameGo;
            }
            else
            {
                mCoinSign.parent = ShipGameObject.transform;
            }
            // Zeroing the local position puts the marker exactly at the name anchor, or at the
            // ship root when the anchor is missing.
            mCoinSign.localPosition = Vector3.zero;

            if (!mCoinSign.gameObject.activeSelf)
            {
                mCoinSign.gameObject.SetActive(true);
            }
        }

        public void HideCoinSign()
        {
            if (mCoinSign != null && mCoinSign.gameObject.activeSelf)
            {
                mCoinSign.gameObject.SetActive(false);
            }
        }

        public void DestroyCoinSign()
        {
            if (mCoinSign != null)
            {
                Destroy(mCoinSign.gameObject);
                mCoinSign = null;
            }
        }

        public override void OnShipSelected()
        {
            if(MerchantShipModel.CouldCollectGold)
            {
                Sound.SoundManager.Instance.PlaySoundEffect("sfx_menu_collectcoins_once");
                // Joining the ship guid with the current millisecond time gives each tap its own
                // id, which links the HUD bar animation to this collection.
                string collectGoldRequestUniqueId = MerchantShipModel.Guid + "_" + TimeUtils.GetTimeStampInMilliseconds();
                // The animation runs before the request, so it reads OutputedGoldCount as it was
                // before collecting.
                PlayCollectGoldAnimantion(collectGoldRequestUniqueId);

                MerchantShipModel.CollectGold(OnCollectGold);
            }
            else
            {
                PlayShipSelectedSFX();
                UI.Dialog.UIDialogManager.Instance.OpenDialog("UIFunctionShipInfo", true, null, MerchantShipModel);
            }
        }

        /// <summary>
        /// Only a successful collection hides the marker; after a failure the next timer tick
        /// decides again.
        /// </summary>
        void OnCollectGold(EnumFaildType failedType)
        {
            if(failedType == EnumFaildType.None)
            {
                HideCoinSign();
            }
        }

        void PlayCollectGoldAnimantion(string collectGoldRequestUniqueId)
        {
            int capacity = MerchantShipModel.Protype.Capacity;


            Transform nameGo = ShipGameObject.transform.Find("name01");

            Vector3 uiPoint;
            UI.UIUtils.WorldPosition2UIPosition(nameGo.position, out uiPoint);

            int collectGoldVal = MerchantShipModel.OutputedGoldCount;
            UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLapFollwTargetTransform(nameGo, collectGoldVal.ToString(), uiPoint, new Color(1.0f,0.8509804f,0.25882354f,1.0f),false);

            string collectFXName = string.Empty;
            // The float cast avoids integer division: capacity 1000 and 500 gold give 0.5, which
            // picks the normal effect; 300 gives exactly 0.3, which picks the small one.
            float collectRate = collectGoldVal /(float) (capacity);
            if(collectRate <= 0.3f )
            {
                collectFXName = "menu_collect_coin_small_once";
            }else if(collectRate <= 0.7f)
            {
                collectFXName = "menu_collect_coin_normal_once";
            }
            else
            {
                collectFXName = "menu_collect_coin_big_once";
            }
            Transform fx = VO<Game.Common.FXSpawnPool>.It.SpawnFXToPoint(collectFXName, ShipGameObject.transform);

            // The effect is spawned under the ship, then moved onto the name anchor when that
            // child exists.
            Transform imageTransoform = ShipGameObject.transform.Find("name01");
            if(imageTransoform != null)
            {
                fx.transform.position = imageTransoform.position;
            }

            // The particle control on the effect's child is handed to the HUD together with the
            // request id and amount, so the gold bar animation can follow those particles.
            Effect.ParticleControl particleControl = NGUITools.AddMissingComponent<Effect.ParticleControl>(fx.transform.Find("Particle System").gameObject);

            UI.UITownHud.Instance.HandleGoldResourceBarAnimation(collectGoldRequestUniqueId, collectGoldVal, particleControl);
        }

    }

}
