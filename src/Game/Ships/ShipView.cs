/*
 * Wraps one pooled ship GameObject and ties it to a ShipModel, or to a bare ShipBaseProtype when
 * no model is set. Spawning finds the ship's appearance in the DataBase, takes a prefab from the
 * "Ship" spawn pool and attaches a ShipComponent that points back at this view. Despawning tears
 * down that component's state and returns the object to the pool. Most effect, float-title and
 * selection helpers send their work to that ShipComponent, so they need a spawned ship. The
 * float-title and collider helpers do nothing when no ship is spawned.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Base;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;

namespace Telnenex.SailCraft.Game.Ships
{
    public class ShipView : MonoBehaviour
    {

        #region Data


        /// <summary>
        /// The pooled ship instance this view owns; null until a spawn succeeds and again after
        /// DespawnShipGameObject.
        /// </summary>
        protected GameObject mShipGameObject = null;
        /// <summary>
        /// Backing prototype that is read only while ShipModel is null;
        /// SpawnShipGameObjectWithProtype overwrites it on every call.
        /// </summary>
        private ShipBaseProtype mShipBaseProtype;
        /// <summary>
        /// Handle to the level-up effect currently playing, kept so StopLevelUpFX can return it to
        /// the FX pool.
        /// </summary>
        private Transform mShipLevelUpFX = null;
        #endregion

        #region Data Accessor
        public GameObject ShipGameObject
        {
            get { return mShipGameObject; }
        }

        public ShipComponent ShipComponent
        {
            // Looked up with GetComponent on every access rather than cached, so it stays null
            // until a ship is spawned.
            get
            {
                if (mShipGameObject != null)
                {
                    return mShipGameObject.GetComponent<ShipComponent>();
                }
                return null;
            }
        }

        public ShipModel ShipModel
        {
            get;
            private set;
        }

        public ShipBaseProtype ShipBaseProtype
        {
            // A set ShipModel takes precedence, so the stored prototype only matters for views
            // that are spawned without a model.
            get
            {
                if (ShipModel != null)
                {
                    return ShipModel.BaseProtype;
                }
                else
                {
                    return mShipBaseProtype;
                }
            }
            protected set
            {
                mShipBaseProtype = value;
            }
        }

        /// <summary>
        /// 船舶的标识符
        /// </summary>
        public string Guid
        {
            get
            {
                // Without a model the id is built from the prototype's type and id, e.g. a
                // prototype whose Type casts to BattleShip and whose Id is 7 gives "BattleShip_7".
                if (ShipModel != null)
                {
                    return ShipModel.Guid;
                }
                else
                {
                    return string.Format("{0}_{1}", (EnumShipType)ShipBaseProtype.Type, ShipBaseProtype.Id);
                }
            }
        }

        public bool ShipGameObjectVisible
        {
            // Unlike ShipGameObjectSpawned, this is also false when the ship exists but it or one
            // of its parents is inactive.
            get
            {
                return mShipGameObject != null && mShipGameObject.activeInHierarchy;
            }
        }

        public bool ShipGameObjectSpawned
        {
            get
            {
                return mShipGameObject != null;
            }
        }

        public void SetShipModel(ShipModel model)
        {
            this.ShipModel = model;
        }
        #endregion

        public virtual FloatInfoTarget FloatInfoTarget
        {
            // Null when nothing is spawned or the spawned object has no ShipComponent; the
            // float-title methods check for this.
            get {
                if (this.ShipComponent != null)
                {
                    return this.ShipComponent.FloatInfoTarget;
                }
                return null;
            }
        }

        #region NGUI Methods


        /// <summary>
        /// Picks the body prefab for the current prototype's Level from the appearance's bundle.
        /// The result is not stored in mShipGameObject, so the caller decides whether it becomes
        /// this view's ship.
        /// </summary>
        public virtual GameObject SpawnShipGameObjectWithAppearance(ShipAppearance appearance)
        {
            if (appearance == null)
            {
                return null;
            }

            string bundleName = appearance._bundle;
            string prefabName = appearance.GetBody(ShipBaseProtype.Level);
            return SpawnShipGameObject(bundleName, prefabName);
        }

        internal virtual GameObject SpawnShipGameObject(string bundleName, string prefabName)
        {
            // Returns null only when both names are empty; one non-empty name is still passed on
            // to the pool loader.
            if ((string.IsNullOrEmpty(bundleName) && string.IsNullOrEmpty(prefabName)))
            {
                return null;
            }

            // Preloads one instance of the prefab into the "Ship" pool before spawning, then
            // spawns it as a child of this view.
            Transform prefab = SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle("Ship", bundleName, prefabName, 1);
            if (prefab != null)
            {
                GameObject gameObject = SpawnPoolUtils.SpawnItem("Ship", prefab, this.transform).gameObject;
                // Parks the new object away from the origin; SpawnShipGameObjectWithProtype moves
                // a successful spawn back to zero.
                gameObject.transform.position = new Vector3(100, 100, 100);

                return gameObject;
            }
            return null;
        }


        /// <summary>
        /// Does nothing when no ship is spawned, so calling it again is a no-op.
        /// </summary>
        public virtual void DespawnShipGameObject()
        {
            if (mShipGameObject == null)
            {
                return;
            }

            ShipComponent shipComponent = mShipGameObject.GetComponent<ShipComponent>();
            if (shipComponent != null)
            {
                // Clears shading, the float target, board attachment, effects, flag and wave
                // effects, then resets any shape-cell control before the object goes back to the
                // pool. A later spawn of the same pooled object then starts without this ship's
                // leftover state.
                shipComponent.EnableShading(false);
                shipComponent.HideFloatInfoTarget();
                shipComponent.DetachFromChessboard();
                shipComponent.DisableEffect();
                shipComponent.SetFlagActive(false);
                shipComponent.DespawnWaveFX();

                ShipShapeCellControl cellControl = shipComponent.GetComponent<ShipShapeCellControl>();
                if (cellControl != null)
                {
                    cellControl.Reset();
                }
            }
            SpawnPoolUtils.Despawn("Ship", mShipGameObject.transform, true);
            if (shipComponent != null)
            {
                // The back reference is cleared after despawn so the pooled component no longer
                // points at this view.
                shipComponent.SetShipView(null);
            }
            mShipGameObject = null;
        }

        /// <summary>
        /// Rebuilds the ship and keeps its placement: with nothing spawned it falls back to the
        /// origin, no rotation, unit scale and no parent. It spawns through SpawnShipGameObject(),
        /// so ShipModel must be set.
        /// </summary>
        public void RespawnShipGameObject()
        {
            Vector3 position = Vector3.zero;
            Vector3 eulerAngle = Vector3.zero;
            Vector3 localScale = Vector3.one;
            Transform parent = null;
            if (mShipGameObject!= null)
            {
                position = mShipGameObject.transform.position;
                eulerAngle = mShipGameObject.transform.eulerAngles;
                // The world (lossy) scale is captured here and written back below as local scale.
                localScale = mShipGameObject.transform.lossyScale;
                parent = mShipGameObject.transform.parent;
            }
            DespawnShipGameObject();
            SpawnShipGameObject();
            mShipGameObject.transform.parent = parent;
            mShipGameObject.transform.position = position;
            mShipGameObject.transform.eulerAngles = eulerAngle;
            mShipGameObject.transform.localScale = localScale;
        }

        /// <summary>
        /// Needs ShipModel to be set first through SetShipModel; it passes the model's prototype
        /// on.
        /// </summary>
        public virtual GameObject SpawnShipGameObject()
        {
            ShipBaseProtype protype = ShipModel.BaseProtype;
            return SpawnShipGameObjectWithProtype(protype);
        }

        public virtual GameObject SpawnShipGameObjectWithProtype(ShipBaseProtype shipBaseProtype)
        {
            // Stores the prototype first, so ShipBaseProtype and SpawnShipGameObjectWithAppearance
            // below use it whenever no model is set.
            mShipBaseProtype = shipBaseProtype;
            ShipAppearance appearance = DataBase.Instance.GetShipAppearance(mShipBaseProtype.Appearance);
            string prefabName = appearance.GetBody(mShipBaseProtype.Level);
            // An existing ship object is reused as is, so calling again with another prototype
            // does not swap the body; DespawnShipGameObject must run first for that.
            if (mShipGameObject == null)
            {
                GameObject shipObject = this.SpawnShipGameObjectWithAppearance(appearance);
                if (shipObject == null)
                {
                    // When the prefab can't be loaded a plain cube stands in, named after the
                    // missing prefab with a "_cannot_load" suffix, so the rest of setup still has
                    // an object to work on.
                    shipObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    shipObject.name = string.Format("{0}_cannot_load", prefabName);
                }
                else
                {
                    shipObject.name = string.Format("{0}_{1}", ShipUtils.GetShipName(mShipBaseProtype), mShipBaseProtype.Level);
                    shipObject.transform.position = Vector3.zero;
                }
            
                mShipGameObject = shipObject;
            }

            // Reactivates an object that was hidden, since every later step expects a live ship.
            if (!mShipGameObject.activeSelf)
            {
                mShipGameObject.SetActive(true);
            }


            NGUITools.AddMissingComponent<ShipMaterial>(mShipGameObject);

            // AddMissingComponent keeps repeated spawns from stacking components; the component
            // then gets this view as owner and starts in the Idle state.
            ShipComponent sc = NGUITools.AddMissingComponent<ShipComponent>(mShipGameObject);
            sc.SetShipView(this);
            sc.SetShipState(BattleShipState.Idle);
            // Puts the whole ship on the ship layer first, then moves its particles to the
            // transparent-FX layer and its flag to layer 0.
            NGUITools.SetLayer(mShipGameObject, LayerUtils.LayerShip);
            LayerUtils.SetParticlesToLayer(mShipGameObject.transform, LayerUtils.LayerTransparentFX);
            LayerUtils.SetShipFlagToLayer(mShipGameObject.transform, 0);
           

            return mShipGameObject;
        }
        #endregion

        #region On Ship Clicked

        /// <summary>
        /// The pick-up sound plays even without a model. Only BattleShip, EnergyShip, LabShip and
        /// MotherShip open an info dialog, and the model is passed to it as its single argument.
        /// </summary>
        public virtual void OnShipSelected()
        {
            PlayShipSelectedSFX();

            if (ShipModel == null)
            {
                return;
            }

            if (ShipModel.ShipType == EnumShipType.BattleShip)
            {
                BattleShipModel battleShipModel = ShipModel as BattleShipModel;
                UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, new object[] { battleShipModel });
            }
            else if (ShipModel.ShipType == EnumShipType.EnergyShip
                || ShipModel.ShipType == EnumShipType.LabShip
                || ShipModel.ShipType == EnumShipType.MotherShip)
            {
                FunctionShipModel functionShipModel = ShipModel as FunctionShipModel;
                UIDialogManager.Instance.OpenDialog("UIFunctionShipInfo", true, null, new object[] { functionShipModel });
            }
        }

        //sfx

        protected void PlayShipSelectedSFX()
        {
            // The ship type comes from the model, else from the prototype, else it stays
            // EnumShipType.Ship and uses the default button sound.
            string sfxName = string.Empty;
            EnumShipType shipType = EnumShipType.Ship;
            if (ShipModel != null)
            {
                shipType = ShipModel.ShipType;
            }
            else if (ShipBaseProtype != null)
            {
                shipType = (EnumShipType)ShipBaseProtype.Type;
            }

            switch (shipType)
            {
                case EnumShipType.MotherShip:
                    sfxName = "sfx_mothership_pick_once";
                    break;

                case EnumShipType.MerchantShip:
                    sfxName = "sfx_merchant_pickup_once";
                    break;

                case EnumShipType.GuildShip:
                    sfxName = "sfx_guildship_pickup_once";
                    break;

                case EnumShipType.EnergyShip:
                    sfxName = "sfx_energyship_pickup_once";
                    break;

                case EnumShipType.LabShip:
                    sfxName = "sfx_labship_pickup_once";
                    break;

                case EnumShipType.ExplorationShip:
                    sfxName = "sfx_explorationship_pickup_once";
                    break;

                case EnumShipType.BattleShip:
                    sfxName = "sfx_battleship_pickup_once";
                    break;

                default:
                    sfxName = "sfx_button_selected_once";
                    break;
            }


            if (!string.IsNullOrEmpty(sfxName))
            {
                Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect(sfxName);
            }
        }
        #endregion

        #region Load ShipView Body From AssetBundle

        /// <summary>
        /// Warms the pool before a ship is needed: it waits for the async bundle load, spawns one
        /// instance and returns it to the pool at once. It does nothing when a ship is already
        /// spawned and needs ShipBaseProtype to be set.
        /// </summary>
        public virtual IEnumerator PreLoadShipAssetBundleAsync()
        {
            if (mShipGameObject == null)
            {
                ShipAppearance appearance = DataBase.Instance.GetShipAppearance(ShipBaseProtype.Appearance);
                yield return CoroutineUtil.Instance.StartCoroutine(AssetBundleUtils.LoadAsync<Transform>(appearance._bundle, appearance.GetBody(ShipBaseProtype.Level), false, null));

                Transform shipTransform = SpawnShipGameObjectWithAppearance(appearance).transform;
                SpawnPoolUtils.Despawn("Ship", shipTransform, true);
            }
        }
        #endregion

        #region Effect FX

        /// <summary>
        /// Calls ShipComponent without a null check, so a ship must be spawned.
        /// </summary>
        public void EnableShading(bool shadingEnabled)
        {
            ShipComponent.EnableShading(shadingEnabled);
        }

        public void EnableWaveFX(bool waveFXEnabled)
        {
            // Any current wave effect is removed before a new one spawns, so enabling twice leaves
            // one effect.
            if (waveFXEnabled)
            {
                ShipComponent.DespawnWaveFX();
                ShipComponent.SpawnWaveFX();
            }
            else
            {
                ShipComponent.DespawnWaveFX();
            }
        }

        public void PlayLevelUpFX()
        {
            // A prototype Type of 1 gets the mothership-named light effect; every other type gets
            // the generic one.
            if (ShipBaseProtype.Type == 1)
            {
                mShipLevelUpFX = VO<FXSpawnPool>.It.SpawnFXToPoint("menu_levelup_light_mothership", ShipComponent.transform, null);
            }
            else
            {
                mShipLevelUpFX = VO<FXSpawnPool>.It.SpawnFXToPoint("menu_levelup_light_once", ShipComponent.transform, null);
            }

            // When the ship has a "selection01" child, the effect is moved to that child's
            // position.
            Transform ts = ShipComponent.transform.Find("selection01");

            if (ts != null)
            {
                mShipLevelUpFX.position = ts.position;
            }


            // Reparented under the FX pool's transform, so the effect is no longer a child of the
            // ship.
            mShipLevelUpFX.parent = VO<FXSpawnPool>.It.Pool.transform;
        }

        public void StopLevelUpFX()
        {
            if (mShipLevelUpFX != null)
            {
                VO<FXSpawnPool>.It.DespawnFX(mShipLevelUpFX);
                mShipLevelUpFX = null;
            }       
        }

        /// <summary>
        /// Uses the ship's status icon: CanUpgrade shows it and false hides whatever status is
        /// shown.
        /// </summary>
        public void EnableUpgradeArrow(bool arrowEnabled)
        {
            if (arrowEnabled)
            {
                ShipComponent.ShowShipStatus(UIShipStatusIcon.EnumShipStatus.CanUpgrade);
            }
            else
            {
                ShipComponent.HideShipStatus();
            }
        }
        #endregion

        #region Float Title

        public void ShowBattleShipFloatTitle(Vector3 offset, float minScale, float maxScale, BattleShipModel battleShipModel, UIBattleShipFloatInfo.ViewMode viewMode, int gainCardsCount = 0, bool firstGainBattleShip = false)
        {
            if (FloatInfoTarget != null)
            {
                FloatInfoTarget.ShowBattleShipFloatInfo(offset, minScale, maxScale, battleShipModel, viewMode, gainCardsCount, firstGainBattleShip);
            }
        }

        public void ShowCommonFloatTitle(Vector3 offset, float minScale, float maxScale, string title, string subTitle, Color titleColor, Color subTitleColor, string spriteNameTitleBackground = "", string spriteNameSubTitleBackground = "")
        {
            if (FloatInfoTarget != null)
            {
                FloatInfoTarget.ShowCommonFloatInfo(offset, minScale, maxScale, title, subTitle, titleColor, subTitleColor, spriteNameTitleBackground, spriteNameSubTitleBackground);
            }
        }

        public void HideFloatTitle()
        {
            if (FloatInfoTarget != null)
            {
                FloatInfoTarget.HideFloatTitle();
            }
        }
        #endregion

        #region Others

        public void EnableShipCollider(bool enabled)
        {
            if (this.ShipComponent != null)
            {
                this.ShipComponent.EnableCollider(enabled);
            }
        }
        #endregion

        /// <summary>
        /// Returns the pooled ship when the view is destroyed so the instance isn't left orphaned
        /// in the pool.
        /// </summary>
        public void OnDestroy()
        {
            DespawnShipGameObject();
        }
    }
}
