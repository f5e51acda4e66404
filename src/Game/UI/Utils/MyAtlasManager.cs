using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.UI.Utils
{
	///
	/// UI管理 atlas
	///
	public class MyAtlasManager : MonoBehaviour {
		
		private static MyAtlasManager mInstance;
		public static MyAtlasManager Instance{
			get{return mInstance;}
		}

		[SerializeField]
		private UIAtlas _commonAtlas;

		[SerializeField]
		private UIAtlas _chestAtlas;

		[SerializeField]
		private UIAtlas _shopAtlas;

		public UIAtlas CommonAtlas{
			get{return _commonAtlas;}
		}

		public UIAtlas ChestAtlas{
			get{return _chestAtlas;}
		}

		public UIAtlas ShopAtlas{
			get{
				return _shopAtlas;
			}
		}

		/// <summary>
		/// The last instance to wake becomes Instance and is kept across scene loads; an earlier
		/// one is not destroyed here.
		/// </summary>
		void Awake(){
			mInstance = this;
			DontDestroyOnLoad(mInstance);
		}

		/// <summary>
		/// Clears Instance even if this was not the current one, so a duplicate's destruction
		/// leaves Instance null.
		/// </summary>
		void OnDestroy(){
			mInstance = null;
		}
	}

}
