/*
 * Holds the outcome of one opened chest and a pool of up to eight ship views that display it.
 * CreateShipView builds the views under one shared parent that survives scene loads.
 * PreLoadShipAssets then sorts the result and fills the views: slot 0 gets a gold ship when gold
 * is present, and slots 1 onward get cards. For each filled slot it loads the asset bundle and
 * spawns an inactive ship in place, and DestroyShipView later tears everything down. Static
 * helpers spawn an anchor effect tinted by ship quality and remove it after a short delay.
 */
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class OpenedChest
    {
        /// <summary>
        /// Slot 0 is kept for gold, so at most seven cards ever get a view.
        /// </summary>
        public const int MAX_SHIP_VIEW_COUNT = 8;

        public int leagueLevel;

        public bool ComeFromShop;

        /// <summary>
        /// A static field, so every OpenedChest shares one parent object.
        /// </summary>
        private static Transform mShipViewParent;

        public static Transform ShipViewParent
        {
            get
            {
                // Created lazily. Unity's null check is also true after the object is destroyed,
                // in which case a fresh parent is built. DontDestroyOnLoad keeps it across scene
                // loads.
                if (mShipViewParent == null)
                {
                    mShipViewParent = new GameObject("OpenChestShips").transform;
                    mShipViewParent.position = Vector3.zero;
                    mShipViewParent.rotation = Quaternion.Euler(Vector3.zero);
                    GameObject.DontDestroyOnLoad(mShipViewParent);
                }
                return mShipViewParent;
            }
        }

        public ChestProtype ChestProtype
        {
            get;
            set;
        }


        public ChestResult ChestResult
        {
            get;
            set;
        }

        public List<OpenChestShipView> ShipViewList
        {
            get;
            set;
        }

        public void CreateShipView()
        {
            // Builds only when the list is missing or empty, so repeated calls reuse the existing
            // views. After DestroyShipView clears the list, the next call builds eight new ones.
            if (ShipViewList == null || ShipViewList.Count == 0)
            {
                ShipViewList = new List<OpenChestShipView>();
                for (int i = 0; i < MAX_SHIP_VIEW_COUNT; i++)
                {
                    // For example, i = 3 gives "battle_ship_03".
                    string name = string.Format("battle_ship_{0:D2}", i);
                    OpenChestShipView view = new GameObject(name).AddComponent<OpenChestShipView>();
                    view.transform.parent = ShipViewParent;
                    ShipViewList.Add(view);
                }
            }
        }

        public void DestroyShipView()
        {
            // Checks the backing field rather than the property, so a teardown never creates the
            // parent as a side effect.
            if (mShipViewParent != null && ShipViewList != null)
            {
                for (int i = 0; i < ShipViewList.Count; i++)
                {
                    if (ShipViewList[i].ShipGameObjectSpawned)
                    {
                        // Kills tweens on the spawned ship before it is despawned, so no tween
                        // keeps driving a removed transform.
                        DG.Tweening.DOTween.Kill(ShipViewList[i].ShipGameObject.transform);
                    }
                    ShipViewList[i].DespawnShipGameObject();
                    GameObject.Destroy(ShipViewList[i].gameObject);
                }
                // Leaves an empty list, which is what lets CreateShipView rebuild the pool.
                ShipViewList.Clear();
            }
        }


        /// <summary>
        /// Needs ChestResult set and CreateShipView already run, because it indexes ShipViewList
        /// directly.
        /// </summary>
        public IEnumerator PreLoadShipAssets()
        {
            // Sorting first fixes the order in which cards take the slots.
            ChestResult.Sort();
            yield return null;
            if (ChestResult.gold > 0)
            {
                OpenChestShipView goldShipView = ShipViewList[0];
                goldShipView.Type = OpenChestShipView.ShipViewType.GoldenShip;
                goldShipView.Gold = ChestResult.gold;
                
                // Waits for the bundle to load before spawning, since the spawn uses the loaded
                // assets.
                yield return CoroutineUtil.StartMonoCoroutine(goldShipView.PreLoadShipAssetBundleAsync());
                GameObject goldShipObject = goldShipView.SpawnShipGameObject();
                goldShipObject.transform.position = goldShipView.transform.position;
                goldShipObject.transform.rotation = goldShipView.transform.rotation;
                // The ship is placed at its view's position and rotation and left inactive.
                goldShipObject.SetActive(false);
            }
            yield return null;

            // Card i-1 goes to slot i, and slot 0 stays unused when there is no gold. With 10
            // cards and 8 views, i runs from 1 to 7, so cards 0 to 6 are loaded and the rest get
            // no view.
            for (int i = 1; i <= ChestResult.cardList.Count && i < ShipViewList.Count; i++)
            {
                ChestCard card = ChestResult.cardList[i - 1];
                OpenChestShipView shipView = ShipViewList[i];
                shipView.SetShipProtype(card.protypeId, card.count);

                yield return CoroutineUtil.StartMonoCoroutine(shipView.PreLoadShipAssetBundleAsync());
                GameObject go = shipView.SpawnShipGameObject();
                go.transform.position = shipView.transform.position;
                go.transform.rotation = shipView.transform.rotation;
                go.SetActive(false);
                yield return null;
            }
        }
        private static GameObject mAnchorPrefab;
        public static GameObject AnchorPrefab
        {
            get
            {
                if (mAnchorPrefab == null)
                {
                    // Loaded once from the default bundle and then cached in the static field.
                    mAnchorPrefab = AssetBundleUtils.Load<GameObject>("default.assetbundle", "prefab_anchor");
                    
                }
                return mAnchorPrefab;
            }
        }

        /// <summary>
        /// Tints every trail color with the quality color, using either the simple start/end pair
        /// or each gradient key.
        /// </summary>
        public static GameObject SpawnAnchor(EnumShipQuality quality)
        {
            GameObject spawned = GameObject.Instantiate(AnchorPrefab) as GameObject;
            PigeonCoopToolkit.Effects.Trails.Trail trail = spawned.GetComponentInChildren<PigeonCoopToolkit.Effects.Trails.Trail>();
            if (trail != null)
            {
                Color color = OpenChestShipView.GetQualityColor(quality);
                if (trail.TrailData.UsingSimpleColor)
                {
                    trail.TrailData.SimpleColorOverLifeStart = color;
                    trail.TrailData.SimpleColorOverLifeEnd = color;
                }
                else
                {
                    // Gradient.colorKeys returns a copy, so the keys are edited in the copy and
                    // then assigned back to take effect.
                    GradientColorKey[] colorKeys = trail.TrailData.ColorOverLife.colorKeys;
                    for (int i = 0; i < trail.TrailData.ColorOverLife.colorKeys.Length; i++)
                    {
                        colorKeys[i].color = color;
                    }
                    trail.TrailData.ColorOverLife.colorKeys = colorKeys;
                }
                if (quality == EnumShipQuality.Legendary)
                {
                    // Legendary trails get a width curve that narrows from 0.5 to 0.4 over their
                    // life.
                    trail.TrailData.SizeOverLife = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 0.40f));
                }
            }
            return spawned;
        }

        /// <summary>
        /// Hides the "mao_low" child at once, then destroys the whole anchor after 0.7 seconds. A
        /// null anchor just yields one frame.
        /// </summary>
        public static IEnumerator DespawnAnchor(Transform anchor)
        {
            if (anchor != null)
            {
                Transform anchorObject = anchor.Find("mao_low");
                if (anchorObject != null)
                {
                    anchorObject.gameObject.SetActive(false);
                }
                yield return CoroutineUtil.WaitForRealSeconds(0.7f);
                GameObject.Destroy(anchor.gameObject);
            }
            else
            {
                yield return null;
            }
        }
    }
}
