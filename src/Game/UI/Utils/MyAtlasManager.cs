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
		/// The first instance to wake becomes Instance and is kept across scene loads; a later
		/// one destroys its own GameObject.
		/// </summary>
		void Awake(){
			if(mInstance != null && mInstance != this){
				Destroy(gameObject);
				return;
			}
			mInstance = this;
			DontDestroyOnLoad(mInstance);
		}

		/// <summary>
		/// Clears Instance only when this is the current one, so a duplicate's destruction
		/// leaves Instance set.
		/// </summary>
		void OnDestroy(){
			if(mInstance == this){
				mInstance = null;
			}
		}
	}

}
