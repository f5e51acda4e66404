/*
 * Spawns islands that move past on the left and right. Each side's RandomIsland timer decides when
 * to spawn, IslandPool takes an island from a per-name pool or instantiates one from a loaded
 * prefab, and Island moves it and returns it through StoreIsland. Without names from
 * LoadIslandPrefab, NewIsland returns null and nothing spawns. The pools, prefabs and active list
 * are static and shared by every instance.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.AssetBundle;
using UnityEngine;

namespace Telnenex.SailCraft.Game
{
	[System.Serializable]
	public class RandomIsland
	{
		[Space(10)]
		[Tooltip("随机时间 最小值")]
		public float randomTimeMin = 8f;
		[Tooltip("随机时间 最大值")]
		public float randomTimeMax = 10f;
		
		[Space(10)]
		[Tooltip("随机 距离中心点位置 最小值")]
		public float randomDistanceMin = 7.9f;
		[Tooltip("随机 距离中心点位置 最大值")]
		public float randomDistanceMax = 10f;
		
		[Space(10)]
		[Tooltip("开始位置 Position Z")]
		public float beginPositionZ = 25f;
		[Tooltip("结束位置 Position Z")]
		public float endPositionZ = -55f;
		
		[Tooltip("岛屿移动速度")]
		public float moveSpeed = 0.01f;
		
		private float mRestTime = 0f;
		
		/// <summary>
		/// Counts down and returns true when the timer runs out, then resets it to a random time
		/// between the min and max; the timer starts at 0, so the first call returns true.
		/// </summary>
		public bool UpdateRandom(float deltaTime)
		{
			mRestTime -= deltaTime;
			if(mRestTime <= 0)
			{
				mRestTime = Random.Range(randomTimeMin, randomTimeMax);
				return true;
			}
			
			return false;
		}
	}
	
	public class IslandPool : MonoBehaviour 
	{
		
		private static IslandPool mInstance = null;
		
		public static IslandPool Instance
		{
			get
			{
				return mInstance;
			}
		}
		
		public RandomIsland randomIslandLeft;
		
		public RandomIsland randomIslandRight;
		
		private static List<string> mIslandName = new List<string>();
		
		private static Dictionary<string, GameObject> mDictIslandPrefab = new Dictionary<string, GameObject>();
		
		private static Dictionary<string, List<GameObject>> mDictIslandList = new Dictionary<string, List<GameObject>>();
		
		private static List<Island> mActivedIsland = new List<Island>();
		
		private void Awake()
		{
			// Only the first instance survives and persists across scene loads, and it stays
			// disabled until Begin.
			if(mInstance == null)
			{
				mInstance = this;
				DontDestroyOnLoad(this.gameObject);
			}
			else
			{
				Destroy(this.gameObject);
				return;
			}
			enabled = false;
		}
		
		void Update ()
		{
			float deltaTime = Time.deltaTime;
			
			//Left
			if(randomIslandLeft.UpdateRandom(deltaTime))
			{
				Island island = NewIsland();
				// A null island ends this Update, so the right side is not checked on that frame.
				if(island == null)
					return;
				
				// The random value z is used as the X coordinate, and the island travels along Z
				// from beginPositionZ to endPositionZ.
				float z = Random.Range(randomIslandLeft.randomDistanceMin, randomIslandLeft.randomDistanceMax);
				island.BeginMove(new Vector3(z, 0, randomIslandLeft.beginPositionZ), new Vector3(z, 0, randomIslandLeft.endPositionZ), null);
				// Set after BeginMove and before the island's next Update reads it.
				island.speed = randomIslandLeft.moveSpeed;
				if(!island.gameObject.activeSelf)
				{
					island.gameObject.SetActive(true);
				}
				mActivedIsland.Add(island);
			}
			
			//Right
			if(randomIslandRight.UpdateRandom(deltaTime))
			{
				Island island = NewIsland();
				if(island == null)
					return;
				
				float z = Random.Range(randomIslandRight.randomDistanceMin, randomIslandRight.randomDistanceMax);
				island.BeginMove(new Vector3(z, 0, randomIslandRight.beginPositionZ), new Vector3(z, 0, randomIslandRight.endPositionZ), null);
				island.speed = randomIslandRight.moveSpeed;
				if(!island.gameObject.activeSelf)
				{
					island.gameObject.SetActive(true);
				}
				mActivedIsland.Add(island);
			}
		}
		
		public void Begin()
		{
			enabled = true;
		}
		
		public void Stop()
		{
			// StoreIsland removes entries from mActivedIsland, so the loop runs over a copy.
			List<Island> copied = new List<Island>(mActivedIsland);
			for(int i = 0; i < copied.Count; i++)
			{
				StoreIsland(copied[i]);
			}
			enabled = false;
		}
		
		private static Island NewIsland()
		{
			// Random.Range with ints excludes the upper bound, so the index is valid whenever the
			// name list is non-empty.
			int random = Random.Range(0, mIslandName.Count);
			GameObject obj = null;
			Island island = null;
			if(mIslandName.Count > 0)
			{
				if(mDictIslandList.ContainsKey(mIslandName[random]))
				{
					List<GameObject> list = mDictIslandList[mIslandName[random]];
					if(list.Count > 0)
					{
						// Reuses the most recently stored object of that name, last in, first out.
						obj = list[list.Count-1];
						island = obj.GetComponent<Island>();
						list.RemoveAt(list.Count-1);
					}
				}
				if(obj == null)
				{
					var prefab = mDictIslandPrefab[mIslandName[random]];
					obj = GameObject.Instantiate(prefab) as GameObject;
					// Relies on Instance being set, because new islands are parented to the pool
					// object.
					obj.transform.parent = Instance.transform;
				}
				if(island == null && obj != null)
				{
					island = obj.AddComponent<Island>();
					island.islandName = mIslandName[random];
					obj.SetActive(false);
				}
			}
			
			return island;
		}
		
		public static void StoreIsland(Island island)
		{
			if(island != null)
			{
				List<GameObject> list = null;
				if(!mDictIslandList.ContainsKey(island.islandName))
				{
					list = new List<GameObject>();
					mDictIslandList.Add(island.islandName, list);
				}
				else
				{
					list = mDictIslandList[island.islandName];
				}
				list.Add(island.gameObject);
				if(island.gameObject.activeSelf)
				{
					island.gameObject.SetActive(false);
				}
				mActivedIsland.Remove(island);
			}
		}
		
		/// <summary>
		/// Loads prefab_tropic_island_01 up to _09 (e.g. i = 3 formats as "_03") and stops at the
		/// first name the bundle lacks. Each prefab found is yielded, then null. Pooled objects are
		/// not cleared.
		/// </summary>
		public static System.Collections.IEnumerator LoadIslandPrefab()
		{
			mIslandName.Clear();
			mDictIslandPrefab.Clear();
			
			string islandPrefix = "prefab_tropic_island_";
			UnityEngine.AssetBundle bundle = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");
			for(int i = 1; i < 10; i++)
			{
				string islandName = string.Format("{0}{1:D2}", islandPrefix, i);
				Object obj = bundle.LoadAsset(islandName);
				if(obj != null)
				{
					mIslandName.Add(islandName);
					if(!mDictIslandPrefab.ContainsKey(islandName))
					{
						mDictIslandPrefab.Add(islandName, obj as GameObject);
					}
					yield return obj;
				}else{
					break;
				}
			}
			yield return null;
		}
	}
}
