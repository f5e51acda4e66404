/*
 * Moves a pooled island in a straight line toward an end point at a set speed, and hands it back
 * to IslandPool once the next step would reach or pass the end.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game
{
	public class Island : MonoBehaviour 
	{
		public delegate void OnIslandMoveFinishedDelegate(Island island);
		
		public float speed = 0.01f;
		
		[HideInInspector]
		public string islandName;
		
		private Transform mSelf = null;
		
		private Vector3 mEndPosition;
		
		private OnIslandMoveFinishedDelegate mOnIslandMoveFinished;
		
		private void Awake()
		{
			mSelf = transform;
			// Disabled so that Update does not run until BeginMove supplies the positions.
			enabled = false;
		}
		
		private void Update()
		{
			Vector3 diff = mEndPosition - mSelf.position;
			Vector3 frame = diff.normalized * speed * Time.deltaTime;
			// When the remaining distance is shorter than this frame's step, the island goes back
			// to the pool without being snapped to the end position.
			if(Vector3.Distance(mSelf.position, mEndPosition)< frame.magnitude)
			{//This frame can move enough distance to the end position.
				IslandPool.StoreIsland(this);
			}
			else
			{
				mSelf.position += frame;
			}
		}
		
		public void BeginMove(Vector3 begin, Vector3 end, OnIslandMoveFinishedDelegate onIslandMoveFinished)
		{
			mSelf.position = begin;
			mEndPosition = end;
			mOnIslandMoveFinished = onIslandMoveFinished;
			if(!this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(true);
			}
			enabled = true;
		}
	}
}
