using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour. Created on first use of Instance on a
	/// GameObject of its own ("CoroutineUtil") that survives scene loads; once that object is
	/// destroyed, the next use creates a new one.
	/// </summary>
	public class CoroutineUtil : MonoBehaviour
	{
		private static CoroutineUtil mInstance;

		public static CoroutineUtil Instance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject go = new GameObject("CoroutineUtil");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<CoroutineUtil>();
				}
				return mInstance;
			}
		}

		public static Coroutine StartMonoCoroutine(IEnumerator routine)
		{
			return Instance.StartCoroutine(routine);
		}

		/// <summary>
		/// Waits the given seconds of real time (Time.realtimeSinceStartup), whatever Time.timeScale.
		/// </summary>
		public static IEnumerator WaitForRealSeconds(float seconds)
		{
			float endTime = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < endTime)
			{
				yield return null;
			}
		}

		private void OnDestroy()
		{
			if (mInstance == this)
			{
				mInstance = null;
			}
		}
	}
}
