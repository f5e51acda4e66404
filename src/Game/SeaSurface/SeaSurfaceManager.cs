/*
 * Keeps one persistent manager that loads sea-surface prefabs from asset bundles, caches one
 * inactive instance per name under itself, and switches which instances are shown. Changes to the
 * visible set are batched. BeginEnable opens a batch, each EnableSeaSurface call names a surface
 * to show, and EndEnable hides every previously shown surface not named again and shows the rest,
 * so a surface kept across batches is not toggled off. GetSeaSurface and
 * PreLoadSurfaceFromAssetBundle fill the same cache without changing what is shown. A separate set
 * records UI transforms marked as having adjusted the main camera's position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;

namespace Telnenex.SailCraft.Game.SeaSurface
{
    /// <summary>
    /// Pairs a cache key with its instance. worldPosition reads Vector3.zero and ignores writes
    /// while no instance is loaded, which under Unity's null check includes an instance that has
    /// been destroyed.
    /// </summary>
    public class SeaSurface
    {
        public string name;
        public GameObject gameObject;

        public Vector3 worldPosition
        {
            get
            {
                if (gameObject != null)
                {
                    return gameObject.transform.position;
                }
                return Vector3.zero;
            }
            set
            {
                if (gameObject != null)
                {
                    gameObject.transform.position = value;
                }
            }
        }
    }

    public class SeaSurfaceManager : MonoBehaviour
    {
        public const string SEA_SURFACE_ZION = "prefab_zion";
        public const string SEA_SURFACE_FLEET = "prefab_fleet";
        public const string SEA_SURFACE_PLUNDER = "prefab_plunder";
        public const string SEA_SURFACE_ICE = "prefab_level_ice";
        public const string SEA_SURFACE_DEFAULT = "prefab_level_default";
        public const string SEA_SURFACE_DESERT = "prefab_level_desert";
        public const string SEA_SURFACE_PREVIEW_SHIP = "prefab_ship_show";
        public const string SEA_SURFACE_ANCIENT = "prefab_level_ancient";
		public const string SEA_SURFACE_BUDDHA = "prefab_level_buddha";
		public const string SEA_SURFACE_LAVA = "prefab_level_lava";

		public const string SEA_SURFACE_OPEN_BOX = "prefab_open_box";

		#region property

		/// <summary>
		/// Bundles are searched in this order by LoadSeaSurface: a prefab found in zion.assetbundle
		/// is used before battledefault.assetbundle is tried.
		/// </summary>
		public List<string> bundleList = new List<string>()
        {
            "zion.assetbundle",
            "battledefault.assetbundle",
        };

        private static SeaSurfaceManager mInstance;

        /// <summary>
        /// Every surface ever requested, keyed by name. An entry can hold a null gameObject when
        /// its load failed.
        /// </summary>
        private Dictionary<string, SeaSurface> mSeaSurfaceDict = new Dictionary<string, SeaSurface>();

        /// <summary>
        /// Surfaces shown by the last EndEnable. During a batch, names enabled again are moved out
        /// of it, so what remains is exactly what EndEnable will hide.
        /// </summary>
        private Dictionary<string, SeaSurface> mActiveSeaSurfaceDict = new Dictionary<string, SeaSurface>();

        /// <summary>
        /// Surfaces named in the open batch; at EndEnable this becomes the active set.
        /// </summary>
        private Dictionary<string, SeaSurface> mTempActiveSeaSurfaceDict = new Dictionary<string, SeaSurface>();

        /// <summary>
        /// True between BeginEnable and EndEnable. While it is false, EnableSeaSurface does nothing
        /// and returns null.
        /// </summary>
        private bool mBeginEnable = false;

        /// <summary>
        /// UI transforms marked through MarkMainCameraHasAdjustPositionInUI. The manager only
        /// stores them and answers membership; it never reads the transforms themselves.
        /// </summary>
        private HashSet<Transform> mMainCameraPositionAdjustUISet = new HashSet<Transform>();

		#endregion

		#region get/set

		/// <summary>
		/// Lazy singleton that reuses a scene object named SeaManager if one exists. Otherwise it
		/// creates that object with DontDestroyOnLoad, so the cache survives scene loads. OnDestroy
		/// nulls mInstance, so the next access after Reboot destroys the object builds a fresh one.
		/// </summary>
		public static SeaSurfaceManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject goSeaManager = GameObject.Find("SeaManager");
                    if (goSeaManager == null)
                    {
                        goSeaManager = new GameObject();
                        goSeaManager.name = "SeaManager";
                        GameObject.DontDestroyOnLoad(goSeaManager);
                        mInstance = goSeaManager.AddComponent<SeaSurfaceManager>();
                    }
                    else
                    {
                        mInstance = goSeaManager.GetComponent<SeaSurfaceManager>();
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. EndEnable swaps in a different dictionary, so a
        /// reference held across a batch no longer reflects what is shown.
        /// </summary>
        public Dictionary<string, SeaSurface> ActiveSurface
        {
            get
            {
                return mActiveSeaSurfaceDict;
            }
        }

		#endregion

		#region private methods

		void Awake()
        {

        }

        /// <summary>
        /// Hides every cached surface and empties both active sets. It leaves mBeginEnable as it
        /// is, so a batch open before this call is still open after it.
        /// </summary>
        public void DisableAllSeaSurface()
        {
            foreach (KeyValuePair<string, SeaSurface> kvs in mSeaSurfaceDict)
            {
                if (kvs.Value != null && kvs.Value.gameObject != null)
                {
                    kvs.Value.gameObject.SetActive(false);
                }
            }
            mActiveSeaSurfaceDict.Clear();
            mTempActiveSeaSurfaceDict.Clear();
        }

        /// <summary>
        /// A second BeginEnable while a batch is open is ignored and keeps the names already added.
        /// </summary>
        public void BeginEnable()
        {
            if (mBeginEnable)
                return;
            mTempActiveSeaSurfaceDict.Clear();
            mBeginEnable = true;
        }

        /// <summary>
        /// Example: A and B are shown, and a batch enables B and C. EnableSeaSurface already moved
        /// B out of the active set, so here only A is hidden. C is switched on, B stays on
        /// untouched, and the active set becomes {B, C}.
        /// </summary>
        public void EndEnable()
        {
            if (!mBeginEnable)
                return;

            var itActiveDict = mActiveSeaSurfaceDict.GetEnumerator();
            while(itActiveDict.MoveNext())
            {
                if (itActiveDict.Current.Value.gameObject != null)
                {
                    itActiveDict.Current.Value.gameObject.SetActive(false);
                }
            }
            mActiveSeaSurfaceDict.Clear();

            var itNextDict = mTempActiveSeaSurfaceDict.GetEnumerator();
            while (itNextDict.MoveNext())
            {
                if(itNextDict.Current.Value.gameObject != null && !itNextDict.Current.Value.gameObject.activeSelf)
                {
                    itNextDict.Current.Value.gameObject.SetActive(true);
                }
            }
            // The batch dictionary becomes the active one and a new empty dictionary replaces it,
            // so no dictionary serves both roles.
            mActiveSeaSurfaceDict = mTempActiveSeaSurfaceDict;
            mTempActiveSeaSurfaceDict = new Dictionary<string, SeaSurface>();
            mBeginEnable = false;
        }

        /// <summary>
        /// Looks the name up first in the active set, removing it there so EndEnable will not hide
        /// it. Next it checks the cache, and otherwise creates and caches a new entry. A missing
        /// instance is loaded now, so an earlier failed load is retried, but the object stays
        /// inactive until EndEnable. The name is used as given, with no quality mapping. Naming the
        /// same surface twice in one batch makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public SeaSurface EnableSeaSurface(string seaSurfaceName)
        {
            if (!mBeginEnable)
                return null;

            SeaSurface seaSurface = null;
            if (mActiveSeaSurfaceDict.ContainsKey(seaSurfaceName))
            {
                seaSurface = mActiveSeaSurfaceDict[seaSurfaceName];
                mActiveSeaSurfaceDict.Remove(seaSurfaceName);
            }
            else if (mSeaSurfaceDict.ContainsKey(seaSurfaceName))
            {
                seaSurface = mSeaSurfaceDict[seaSurfaceName];
            }
            else
            {
                seaSurface = new SeaSurface();
                seaSurface.name = seaSurfaceName;
                mSeaSurfaceDict.Add(seaSurface.name, seaSurface);
            }

            if (seaSurface.gameObject == null)
            {
                seaSurface.gameObject = LoadSeaSurface(seaSurface.name);
            }
            mTempActiveSeaSurfaceDict.Add(seaSurface.name, seaSurface);
            return seaSurface;
        }
        /// <summary>
        /// 只启用当前海面图集需考虑该接口
        /// </summary>
        /// <param name="seaSurfaceName"></param>
        /// <returns></returns>
        public SeaSurface EnableSingleSurface(string seaSurfaceName)
        {
            // Runs a one-name batch, so every other shown surface is hidden. Inside an already
            // open batch, BeginEnable is skipped and EndEnable commits that outer batch as well.
            BeginEnable();
            SeaSurface seaSurface = EnableSeaSurface(GraphicQualityManager.GetInstance().GetPrefabNameByQuality(seaSurfaceName));
            EndEnable();
            return seaSurface;
        }

        /// <summary>
        /// Returns the cached instance for the quality-mapped name, loading and caching it on first
        /// use. An entry cached with a null instance is returned as null, not reloaded. The active
        /// set is not touched, so a newly loaded instance stays inactive.
        /// </summary>
        public GameObject GetSeaSurface(string seaSurfaceName)
        {
            seaSurfaceName = GraphicQualityManager.GetInstance().GetPrefabNameByQuality(seaSurfaceName);
            if (mSeaSurfaceDict.ContainsKey(seaSurfaceName))
            {
                SeaSurface seaSurface = mSeaSurfaceDict[seaSurfaceName];
                return seaSurface.gameObject;
            }
            else
            {
                SeaSurface seaSurface = new SeaSurface();
                seaSurface.name = seaSurfaceName;
                seaSurface.gameObject = LoadSeaSurface(seaSurfaceName);
                mSeaSurfaceDict.Add(seaSurface.name, seaSurface);
                return seaSurface.gameObject;
            }
        }

        /// <summary>
        /// Returns null and logs a warning when no listed bundle holds the prefab. Otherwise it
        /// returns an inactive clone parented under the manager at zero local position and unit
        /// scale, named after the key instead of Unity's "(Clone)" name.
        /// </summary>
        private GameObject LoadSeaSurface(string seaSurfaceName)
        {
            GameObject seaPrefab = null;

            GameObject seaSurfaceGameObject = null;
            for (int i = 0; i < bundleList.Count; ++i)
            {
                seaPrefab = AssetBundleUtils.Load<GameObject>(bundleList[i], seaSurfaceName, i == 0);

                if (seaPrefab != null)
                {
                    LoggerSingleton<AppLogger>.Info("Load sea prefab: {0} succeed from bundle: {1}", seaSurfaceName, bundleList[i]);
                    break;
                }

                LoggerSingleton<AppLogger>.Info("Can not load sea prefab: {0} from bundle: {1}", seaSurfaceName, bundleList[i]);
            }

            if (seaPrefab != null)
            {
                bool isActived = seaPrefab.activeSelf;
                // The prefab is deactivated around Instantiate so the clone is created inactive
                // and its components' Awake and OnEnable do not run yet; the prefab's own active
                // state is restored afterwards.
                seaPrefab.SetActive(false);
                seaSurfaceGameObject = GameObject.Instantiate(seaPrefab) as GameObject;
                seaSurfaceGameObject.transform.parent = SeaSurfaceManager.Instance.transform;
                seaSurfaceGameObject.transform.localPosition = Vector3.zero;
                seaSurfaceGameObject.transform.localScale = Vector3.one;
                seaSurfaceGameObject.name = seaSurfaceName;
                seaSurfaceGameObject.SetActive(false);
                seaPrefab.SetActive(isActived);
            }
            else
            {
                LoggerSingleton<AppLogger>.Warn("doesn't exist sea named '" + seaSurfaceName + "'");
            }

            return seaSurfaceGameObject;
        }

        /// <summary>
        /// Coroutine that loads the prefab asynchronously from the given bundle and caches an
        /// inactive instance. It skips the load when the quality-mapped name is already active or
        /// cached. If another call cached the same name while this load was pending, that entry is
        /// overwritten with the new instance.
        /// </summary>
        public IEnumerator PreLoadSurfaceFromAssetBundle(string seaSurfaceName, string bundleName)
        {
            seaSurfaceName = GraphicQualityManager.GetInstance().GetPrefabNameByQuality(seaSurfaceName);
            if (mActiveSeaSurfaceDict.ContainsKey(seaSurfaceName) ||
                mSeaSurfaceDict.ContainsKey(seaSurfaceName))
            {
                yield return null;
            }
            else
            {


                yield return StartCoroutine(AssetBundleUtils.LoadAsync<GameObject>(bundleName, seaSurfaceName, false, (prefab) =>
                 {
                     var gameObject = GameObject.Instantiate(prefab) as GameObject;
                     gameObject.transform.parent = SeaSurfaceManager.Instance.transform;
                     gameObject.transform.localPosition = Vector3.zero;
                     gameObject.transform.localScale = Vector3.one;
                     gameObject.name = seaSurfaceName;
                     gameObject.SetActive(false);

                     SeaSurface seaSurface = new SeaSurface();
                     seaSurface.name = seaSurfaceName;
                     seaSurface.gameObject = gameObject;

                     if (!mSeaSurfaceDict.ContainsKey(seaSurface.name))
                     {
                         mSeaSurfaceDict.Add(seaSurface.name, seaSurface);
                     }
                     else
                     {
                         mSeaSurfaceDict[seaSurface.name] = seaSurface;
                     }
                 }));
            }
        }

        /// <summary>
        /// Clearing the dictionaries and nulling mInstance lets Instance build a new manager after
        /// this object is destroyed, as Reboot does.
        /// </summary>
        void OnDestroy()
        {
            mSeaSurfaceDict.Clear();
            mTempActiveSeaSurfaceDict.Clear();
            mActiveSeaSurfaceDict.Clear();
            mInstance = null;
        }

        /// <summary>
        /// Determines whether has mark of main camera position adjustment in UI with specified uiTransform.
        /// </summary>
        /// <returns><c>true</c> if has mark of main camera position adjustment in UI with specified uiTransform; otherwise, <c>false</c>.</returns>
        public bool HasMainCameraAdjustPositionInUI(Transform uiTransform)
        {
            return mMainCameraPositionAdjustUISet.Contains(uiTransform);
        }

        /// <summary>
        /// Marking the same transform again has no effect, and clearing an unmarked transform below
        /// is likewise a no-op.
        /// </summary>
        public void MarkMainCameraHasAdjustPositionInUI(Transform uiTransform)
        {
            if (!mMainCameraPositionAdjustUISet.Contains(uiTransform))
            {
                mMainCameraPositionAdjustUISet.Add(uiTransform);
            }
        }

        public void ClearMainCameraAdjustPositionInUIMark(Transform uiTransform)
        {
            mMainCameraPositionAdjustUISet.Remove(uiTransform);
        }

		#endregion
	}
}
