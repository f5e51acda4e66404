/*
 * Keeps one lazily created shared instance holding the current loading state. The state starts as
 * EBlackBg and changes only through SetLoadingState.
 */
using UnityEngine;
using Telnenex.SailCraft.Structs;
namespace Telnenex.SailCraft.Game.Loading{
	public class LoadingData {
		private static LoadingData _instance;
		private ELoadingState _state = ELoadingState.EBlackBg;
		public LoadingData(){
		}
		public static LoadingData Instance{
			get{
				if (_instance == null) {
					_instance = new LoadingData ();
				}
				return _instance;
			}
		}

		public void SetLoadingState(ELoadingState state){
			_state = state;
		}

		public ELoadingState GetLoadingState(){
			return _state;
		}
	}
}
