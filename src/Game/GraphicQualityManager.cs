using UnityEngine;

namespace Telnenex.SailCraft.Game
{
	/// <summary>
	/// Chooses the graphics quality from the engine's quality level and lets scenery and effects
	/// follow it. Created on first use on a GameObject of its own that survives scene loads; Reboot
	/// destroys it, and the next use reads the quality level again.
	/// </summary>
	public class GraphicQualityManager : MonoBehaviour
	{
		/// <summary>
		/// Lowest first, so that a quality compares by level.
		/// </summary>
		public enum GraphicQuality
		{
			Low = 0,
			Medium = 1,
			High = 2,
		}

		/// <summary>
		/// Suffix of the low-quality variant of a prefab.
		/// </summary>
		private const string LOW_QUALITY_PREFAB_SUFFIX = "_low";

		private static GraphicQualityManager mInstance;

		public GraphicQuality currentQuality;

		public static GraphicQualityManager GetInstance()
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("GraphicQualityManager");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<GraphicQualityManager>();
				mInstance.currentQuality = QualityFromLevel(QualitySettings.GetQualityLevel());
			}
			return mInstance;
		}

		/// <summary>
		/// Levels 0 and 1 of the engine's list are low, 2 and 3 medium, and the levels above high.
		/// </summary>
		private static GraphicQuality QualityFromLevel(int level)
		{
			if (level <= 1)
			{
				return GraphicQuality.Low;
			}
			if (level <= 3)
			{
				return GraphicQuality.Medium;
			}
			return GraphicQuality.High;
		}

		/// <summary>
		/// The name of the prefab to load for the current quality: at low quality the "_low"
		/// variant, e.g. "splash_group_low", otherwise the name itself.
		/// </summary>
		public string GetPrefabNameByQuality(string prefabName)
		{
			if (currentQuality == GraphicQuality.Low)
			{
				return prefabName + LOW_QUALITY_PREFAB_SUFFIX;
			}
			return prefabName;
		}

		/// <summary>
		/// Shows effect only when the current quality is at least minQuality; a null effect is
		/// ignored.
		/// </summary>
		public void EnableEffect(GraphicQuality minQuality, Transform effect)
		{
			if (effect == null)
			{
				return;
			}
			effect.gameObject.SetActive(currentQuality >= minQuality);
		}

		void OnDestroy()
		{
			if (mInstance == this)
			{
				mInstance = null;
			}
		}
	}
}
