using UnityEngine;

namespace Telnenex.SailCraft.Game.SeaSurface
{
	/// <summary>
	/// Scene-wide manager that Reboot tears down with the session. Instance is set in Awake and
	/// cleared in OnDestroy, so it is null while none is in the scene.
	/// </summary>
	public class DialogManager : MonoBehaviour
	{
		private static DialogManager mInstance;
		public static DialogManager Instance
		{
			get { return mInstance; }
		}

		void Awake()
		{
			mInstance = this;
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
