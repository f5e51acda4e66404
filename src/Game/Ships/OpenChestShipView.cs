/*
 * Shows a ship in a chest-opening presentation, either as a battle ship card given by prototype id
 * and card count, or as a gold ship. Type picks the path through loading, spawning, the floating
 * title and despawning. Normal ships use the base ShipView behaviour with the prototype set by
 * SetShipProtype. The gold ship loads prefab_goldship from the default bundle and manages its own
 * instance and title target. Quality and the coloured name come from the prototype and the local
 * player's fleet for normal ships, and from a fixed coin label for gold; GetQualityColor maps a
 * quality to a tint.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.Ships
{
    public class OpenChestShipView : ShipView
    {

        public enum ShipViewType
        {
            NormalShip = 0,
            GoldenShip,
        }

        public ShipViewType Type { get; set; }

        public int Gold { get; set; }

        /// <summary>
        /// Cached title target: for normal ships it is copied from ShipComponent on every
        /// FloatInfoTarget read, and for gold it is created on first read. Show and
        /// HideFloatInfoTarget act only on this cache, so they do nothing until the property has
        /// been read.
        /// </summary>
        public FloatInfoTarget mFloatInfoTarget;

        public BattleShipProtype BattleShipProtype {get; private set; }

        public int CardCount { get; private set; }

        private Transform mHighLight;

        /// <summary>
        /// Returns None for the gold ship and before a prototype is set; ShowHighLight passes this
        /// value to the component.
        /// </summary>
        public EnumShipQuality Quality
        {
            get
            {
                if(Type == ShipViewType.NormalShip && BattleShipProtype != null)
                {
                    return BattleShipProtype.Quality;
                }

                return EnumShipQuality.None;
            }
        }

        public String ColoredShipNameWithLevel
        {
            get
            {
                if(Type == ShipViewType.NormalShip && BattleShipProtype != null)
                {
                    BattleShipModel model =  ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(BattleShipProtype.Id);
                    return ShipUtils.GetBattleShipTitleWithLevel(model);
                }
                else if(Type == ShipViewType.GoldenShip)
                {
                    // The NGUI colour markup wraps the localized coin label in white.
                    return string.Format("[FFFFFF]{0}[-]",MyLocalization.GetString("text_resource_type_coin"));
      
                }else
                {
                    return string.Empty;
                }
            }
        }

        public override FloatInfoTarget FloatInfoTarget
        {
            get
            {
                if(Type == ShipViewType.NormalShip)
                {
                    if(ShipComponent != null)
                    {
                        mFloatInfoTarget = ShipComponent.FloatInfoTarget;
                        return ShipComponent.FloatInfoTarget;
                    }
                }else
                {
                    // If the gold ship has not been spawned yet, creation leaves the cache null
                    // and it is tried again on the next read.
                    if(mFloatInfoTarget == null)
                    {
                        CreateFloatInfoTargetForGoldShip();
                    }

                    return mFloatInfoTarget;
                }

                // This is reached only by a normal ship without a ShipComponent; the cache is left
                // unchanged.
                return null;
            }
        }

        /// <summary>
        /// Sets the type to NormalShip, so a gold view must set Type itself after any call to this.
        /// ShipBaseProtype is assigned as well, so base loading and spawning use the same
        /// prototype, and the local player's model for that prototype is bound.
        /// </summary>
        public void SetShipProtype(int protypeId,int count)
        {
            this.Type = ShipViewType.NormalShip;

            BattleShipProtype = DataBase.Instance.GetBattleShipProtype(protypeId);

            ShipBaseProtype = BattleShipProtype;

            CardCount = count;

            var beshipmodel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(BattleShipProtype.Id);
            SetShipModel(beshipmodel);
        }

        /// <summary>
        /// Type must be set before preloading, since it decides which asset is loaded.
        /// </summary>
        public override IEnumerator PreLoadShipAssetBundleAsync()
        {
            if (Type == ShipViewType.NormalShip)
            {
                yield return base.PreLoadShipAssetBundleAsync();
            }else
            {
                yield return AssetBundle.AssetBundleUtils.LoadAsync<Transform>("default.assetbundle", "prefab_goldship");
            }
        }

        public override GameObject SpawnShipGameObject()
        {
            if (Type == ShipViewType.NormalShip)
            {
                ShipBaseProtype baseProtype = BattleShipProtype;

                return SpawnShipGameObjectWithProtype(baseProtype);
            }
            else
            {
                GameObject originalShip = AssetBundle.AssetBundleUtils.Load<GameObject>("default.assetbundle", "prefab_goldship");
                mShipGameObject = Instantiate(originalShip) as GameObject;

                mShipGameObject.transform.parent = transform;
                mShipGameObject.transform.localScale = Vector3.one;
                // The gold ship is parented to this view at unit scale and copies the view's world
                // rotation.
                mShipGameObject.transform.rotation = transform.rotation;
            }

            return mShipGameObject;
        }

        public override void DespawnShipGameObject()
        {
            // The highlight and title are hidden first, so both paths tear down with nothing left
            // showing.
            HideHighLight();
            HideFloatInfoTarget();

            if (Type == ShipViewType.NormalShip)
            {
                base.DespawnShipGameObject();
            }
            else
            {
                if (mShipGameObject != null && Type == ShipViewType.GoldenShip)
                {
                    UnityEngine.Object.Destroy(mShipGameObject);
                }
            }
        }

        public void CreateFloatInfoTargetForGoldShip()
        {
            if(mShipGameObject != null)
            {
                // The title is anchored to the name01 child when it exists, and otherwise keeps
                // whatever target Get set up.
                mFloatInfoTarget = FloatInfoTarget.Get(mShipGameObject);
                Transform target = mShipGameObject.transform.Find("name01");
                if(target != null)
                {
                    mFloatInfoTarget.Target = target;
                }
            }
        }

        public void ShowFloatInfoTarget()
        {
            if (mFloatInfoTarget != null)
            {
                mFloatInfoTarget.ShowFloatTitle();
            }
        }

        public void HideFloatInfoTarget()
        {
            if (mFloatInfoTarget != null)
            {
                mFloatInfoTarget.HideFloatTitle();
            }
        }

        public void ShowHighLight()
        {
            if (this.ShipComponent != null)
            {
                this.ShipComponent.ShowHighLight(this.Quality);
            }
        }

        public void HideHighLight()
        {
            if(this.ShipComponent != null)
            {
                ShipComponent.HideHighLight();
            }
        }

        /// <summary>
        /// Channels are written as byte/255. The four named qualities use alpha 0xc8/255, about
        /// 0.78; None and unlisted values use 133/255, about 0.52. For example, Rare gives green
        /// 160/255, about 0.63, with full blue.
        /// </summary>
        static public Color GetQualityColor(EnumShipQuality quality)
        {
            switch (quality)
            {
                case EnumShipQuality.Rare:
                    return new Color(0.0f, 160.0f / 255.0f, 1.0f, 0xc8 / 255.0f);
                case EnumShipQuality.Epic:
                    return new Color(1.0f, 0.0f, 1.0f, 0xc8 / 255.0f);
                case EnumShipQuality.Legendary:
                    return new Color(1.0f,170.0f / 255.0f, 0.0f,0xc8 / 255.0f);
                case EnumShipQuality.Common:
                    return new Color((108.0f / 255.0f),1.0f, (107.0f / 255.0f), 0xc8 / 255.0f);
                case EnumShipQuality.None:
                    return new Color((170 / 255.0f), (170 / 255.0f), (170 / 255.0f), 133 / 255.0f);
                default:
                    return new Color(1.0f, 1.0f, 1.0f, 133 / 255.0f);
            }
        }
    }
}
