/*
 * Static shortcuts over the AssetBundleMgr singleton, together with the bundle file names and
 * prefab asset names the game loads. Load and LoadAll read assets synchronously and can unload the
 * bundle right after. LoadAsync makes sure the bundle is loaded through the manager's coroutine
 * before loading one asset asynchronously. Every method goes through AssetBundleMgr.Instance, so
 * the manager must have run Awake first.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.AssetBundle
{
    public class AssetBundleUtils
    {
        //staticdata.assetbundle
        public const string BUNDLE_NAME_STATIC_DATA = "staticdata.assetbundle";
        //尽量减少非特殊情况下，资源的加载
        public const string BUNDLE_NAME_SKILL_ICON = "skillicons.assetbundle";
        public const string BUNDLE_NAME_DEFENSE_SYSTEM_ICON = "defense_system_icons.assetbundle";
        public const string BUNDLE_NAME_SHIP_ICON = "shipicons.assetbundle";
        public const string BUNDLE_NAME_GIFT_ICON = "gifticons.assetbundle";
        public const string BUNDLE_NAME_NOTICE_IMG = "noticeimg.assetbundle";
        public const string BUNDLE_NAME_SCENE_LIGHTMAP = "scenelightmapfar.assetbundle";
        public const string BUNDLE_NAME_FX = "particle.assetbundle";
        public const string BUNDLE_NAME_DEFAULT = "default.assetbundle";
        public const string BUNDLE_NAME_ZION = "zion.assetbundle";
        public const string BUNDLE_NAME_BATTLE_DEFAULT = "battledefault.assetbundle";
        public const string BUNDLE_NAME_DEFENSE_SYSTEM = "defensesystem.assetbundle";

        // 尽量减少加载此资产
        public const string BUNDLE_NAME_EFFECT = "particle.assetbundle";
        public const string PREFAB_NAME_CHESSCELL = "prefab_chess_cell_object";
        public const string PREFAB_NAME_PLANE_EMBATTLE = "prefab_plane_embattle";
        public const string PREFAB_NAME_GRIDBLUE = "blue_grid";
        public const string PREFAB_NAME_FORBID_RED = "prefab_forbid_red";
        //远程战斗的指示器
        public const string PREFAB_NAME_PUT_GREEN = "prefab_put_green";
        public const string PREFAB_NAME_SHIPFLAG_HUMAN = "prefab_flag_human";
        public const string PREFAB_NAME_SHIPFLAG_ELF = "prefab_flag_elf";
        public const string PREFAB_NAME_SHIPFLAG_DWARF = "prefab_flag_dwarf";

        public const string PREFAB_NAME_SHIPICONS = "ShipIconAtlas";
        public const string PREFAB_NAME_SKILLICONS = "SkillIconAtlas";

        public const string PREFAB_NAME_NOTICEIMG = "notice_img_atlas";

        /// <summary>
        /// Returns null when the bundle cannot be loaded, and otherwise LoadAsset's result cast to
        /// T. Unloading with false afterwards keeps the returned object usable but removes the
        /// bundle from the cache, so the next call for it reads the file again.
        /// </summary>
        public static T Load<T>(string bundleName, string objName, bool unloadBundleAfterLoadResource = false) where T : UnityEngine.Object
        {
            UnityEngine.AssetBundle bundle = AssetBundle.AssetBundleMgr.Instance.GetAssetBundle(bundleName);
            if (bundle != null)
            {
                T retObj = (T)bundle.LoadAsset(objName, typeof(T));

                if (unloadBundleAfterLoadResource)
                {
                    AssetBundleMgr.Instance.UnloadBundle(bundleName, false);
                }
                return retObj;
            }
            return null;
        }

        /// <summary>
        /// Same flow as Load but returns every asset of type T in the bundle, or null when the
        /// bundle is unavailable.
        /// </summary>
        public static T[] LoadAll<T>(string bundleName, bool unloadBundleAfterLoadResource = false) where T : UnityEngine.Object
        {
            UnityEngine.AssetBundle bundle = AssetBundle.AssetBundleMgr.Instance.GetAssetBundle(bundleName);
            if (bundle != null)
            {
                var retObj = bundle.LoadAllAssets<T>();

                if (unloadBundleAfterLoadResource)
                {
                    AssetBundleMgr.Instance.UnloadBundle(bundleName, false);
                }
                return retObj;
            }
            return null;
        }

        /// <summary>
        /// Yields until the bundle is cached, either by starting the manager's async load or by
        /// waiting on one already in progress, then loads objName asynchronously. onFinished
        /// receives the asset as T, which is null when the asset is missing or of another type. It
        /// is not called at all when the bundle is null.
        /// </summary>
        public static IEnumerator LoadAsync<T>(string bundleName, string objName, bool unloadBundleAfterLoadResource = false, Action<T> onFinished = null) where T : UnityEngine.Object
        {
            UnityEngine.AssetBundle bundle = null;

            if (!AssetBundleMgr.Instance.IsAssetBundleLoaded(bundleName))
            {
                if (!AssetBundleMgr.Instance.IsAssetBundleLoading(bundleName))
                {
                    yield return CoroutineUtil.Instance.StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync(bundleName, delegate (UnityEngine.AssetBundle isSuccess)
                    {
                        // Unity's object truth test treats a null bundle as false, so this logs
                        // failed loads only.
                        if (!isSuccess)
                        {
                            LoggerSingleton<AppLogger>.Error("LoadAssetBundlAsync Error:" + bundleName);
                        }
                    }));
                }
                else
                {
                    while (AssetBundleMgr.Instance.IsAssetBundleLoading(bundleName))
                    {
                        LoggerSingleton<AppLogger>.Warn("bundle name:" + bundleName + " LoadAssetBundlAsync request is processing! waitting!");
                        yield return null;
                    }
                }
            }

            // The bundle has been cached by now, so this returns the cached entry without loading,
            // which is null after a failed load.
            bundle = AssetBundleMgr.Instance.GetAssetBundle(bundleName);
            if (bundle != null)
            {
                UnityEngine.AssetBundleRequest request = bundle.LoadAssetAsync(objName, typeof(T));
                while (!request.isDone)
                {
                    yield return request;
                }
                if (onFinished != null) onFinished(request.asset as T);
            }
        }


        /// <summary>
        /// Forwards to the manager, which ignores unknown names and only logs null entries before
        /// removing them.
        /// </summary>
        public static void UnloadBundle(string bundleName, bool unloadAllLoadedObjects) {
            AssetBundle.AssetBundleMgr.Instance.UnloadBundle(bundleName, unloadAllLoadedObjects);
        }
    }
}
