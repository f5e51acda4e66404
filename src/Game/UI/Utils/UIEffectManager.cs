/*
 * Singleton that plays UI particle effects from one shared PathologicalGames SpawnPool and keeps
 * the effects it has started in list. PlayEffect takes an instance from the pool, registering a
 * prefab pool the first time a name is loaded from Resources under EFFECT_PATH, then adds UIEffect
 * and UIEffectSortBehavior, puts it on the UI layer at the given world position, restarts its
 * particles and records it. StopPlay, called directly or from UIEffect.Recover, drops the effect
 * from list, stops its particles and despawns it, destroying objects the pool does not own. The
 * pool is static, created on first use and kept across scene loads.
 */
using PathologicalGames;
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Common ;

namespace Telnenex.SailCraft.Game.UI.Utils
{ 
	public class UIEffectManager : MonoBehaviour
	{
		/// <summary>
		/// Effects added by PlayEffect; StopPlay removes them unless called with removeFromList set
		/// to false.
		/// </summary>
		public List<UIEffect> list = new List<UIEffect>();

		private static UIEffectManager mInstance = null;

        public const string EFFECT_PATH = "UIEffect/Prefab/";

        public const string EFFECT_COIN = "eff_UI_coin";

        public const string EFFECT_MINE = "eff_UI_mine";

        public const string EFFECT_MEDAL = "eff_UI_medal";

        public const string EFFECT_UI_DIAMOND = "eff_UI_diamond";

        public const string EFFECT_UI_CRYSTAL_WHITE = "eff_UI_crystal_white";

        public const string EFFECT_UI_CRYSTAL_GREEN = "eff_UI_crystal_green";

        public const string EFFECT_UI_CRYSTAL_BLUE = "eff_UI_crystal_blue";

        public const string EFFECT_UI_CRYSTAL_VIOLET = "eff_UI_crystal_violet";

        public const string EFFECT_UI_CRYSTAL_ORANGE = "eff_UI_crystal_orange";

        public const string EFFECT_UI_BATTLE_END_COIN = "UI_battleend_coin";

        public const string EFFECT_UI_BATTLE_END_MINERAL = "UI_battleend_seastone";

        public static UIEffectManager Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Static, so every manager instance and the static helpers share one pool.
        /// </summary>
        protected static SpawnPool mSpawnPool = null;

		void Awake ()
		{
			if (mInstance != null && mInstance != this) {
				// A duplicate removes only this component, not its GameObject, and leaves Instance
				// pointing at the first manager.
				DestroyImmediate (this);
				return;
			}
			mInstance = this;
		}

		void OnDestroy ()
		{
			if (mInstance == this) {
				mInstance = null;
			}
		}

		public UIEffect PlayEffect (string effectName, 
			Vector3 worldPosition, UIPanel panel, UIWidget widgetFrontOfMe, Quaternion quaterniion, bool followWidget = false, int particleCount=20)
		{
            var go = GetEffectFromPool(effectName);
            // Null comes back when the prefab is missing or spawning threw; the caller gets null.
            if (go == null) {
                LoggerSingleton<AppLogger>.Error ("Can not found prefab " + EFFECT_PATH + effectName);
                return null;
            }
            var ef = NGUITools.AddMissingComponent<UIEffect> (go);
            ef.transform.localRotation = quaterniion;
            ef.isSpawned = true;
            // The setter uses ef.ps, which UIEffect.OnEnable fills when the component is added to,
            // or spawned on, an active object.
            ef.ParticleCount = particleCount;

			if(followWidget==true){
				// Parenting happens before scale and position are set, so the effect is placed at
				// worldPosition under its new parent.
				go.transform.parent=widgetFrontOfMe.transform ;
			}

			go.transform.localScale = Vector3.one;
			NGUITools.SetLayer (go.gameObject, LayerUtils.LayerUI);
			var esb = NGUITools.AddMissingComponent<UIEffectSortBehavior>(go);
			esb.panel = panel;
			esb.widgetInFrontOfMe = widgetFrontOfMe;
            go.transform.position = worldPosition;
            
            var ps = go.GetComponent<ParticleSystem>();
            if (ps == null)
            {
                ps = go.GetComponentInChildren<ParticleSystem>();
                if (ps == null)
                {
                    GameObject.Destroy(go);
                    LoggerSingleton<AppLogger>.Error("There is no particle system found in prefab " + EFFECT_PATH + effectName);
                    return null;
                }
            }
            // Stopping first restarts the particles from the beginning even when the pooled
            // instance was still mid-play.
            ps.Stop(true);
            ps.Play(true);
            list.Add(ef);
            return ef;
        }

        public void StopPlay(UIEffect effect, bool removeFromList = true)
        {
            if (effect == null)
                return;
            if (removeFromList)
                list.Remove(effect);
            // The isSpawned check makes repeated calls for the same effect return it to the pool
            // only once.
            if (effect.isSpawned)
            {
                effect.GetComponentInChildren<ParticleSystem>().Stop(true);
                effect.isSpawned = false;
                SendEffectToPool(effect.gameObject);
            }
        }

        public static SpawnPool SpawnPool
        {
            get
            {
                if (mSpawnPool == null)
                {
                    mSpawnPool = SpawnPoolUtils.CreateSpawnPool("UIEffect");
                    mSpawnPool.dontDestroyOnLoad = true;
                    // The pool object takes the layer of UIMgr's GameObject.
                    mSpawnPool.gameObject .layer =UIMgr .Instance .gameObject .layer;
                }
                return mSpawnPool;
            }
        }

        protected static GameObject GetEffectFromPool(string effectName)
        {
            GameObject obj = null;
            try
            {
                // An empty name yields a bare new GameObject and the pool is not touched.
                if (string.IsNullOrEmpty(effectName))
                {
                    return new GameObject();
                }
                // Each name is registered with the pool once; if the prefab cannot be loaded
                // nothing is registered, and any exception from spawning is logged and null
                // returned.
                if (!SpawnPool.prefabPools.ContainsKey(effectName))
                {
                    var original = Resources.Load<GameObject>(EFFECT_PATH + effectName);
                    if (original != null)
                    {
                        var prefabPool = new PrefabPool(original.transform);
                        prefabPool.preloadAmount = 2;
                        prefabPool.limitInstances = false;
                        prefabPool.limitFIFO = false;
                        prefabPool.cullDespawned = false;
                        prefabPool.cullAbove = 5;
                        prefabPool.cullDelay = 5;
                        prefabPool.cullMaxPerPass = 2;
                        SpawnPool._perPrefabPoolOptions.Add(prefabPool);
                        SpawnPool.CreatePrefabPool(new PrefabPool(original.transform));
                    }
                }
                obj = SpawnPool.Spawn(effectName).gameObject;
            }
            catch (Exception e)
            {
                LoggerSingleton<AppLogger>.Error(e.Source + " : " + e.Message + "\n" + e.StackTrace);
            }
            return obj;
        }

        protected static void SendEffectToPool(GameObject effect)
        {
            if (effect != null)
            {
                // Objects the pool does not track are destroyed; pooled ones are despawned and
                // reparented under the pool's transform.
                if (!SpawnPool.IsSpawned(effect.transform))
                {
                    GameObject.Destroy(effect);
                }
                else
                {
                    SpawnPool.Despawn(effect.transform, SpawnPool.transform);
                }
            }
        }

	}
}
