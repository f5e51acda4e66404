/*
 * Holds one shared first-in, first-out queue of CastingParams, created lazily on first access.
 * Enqueue appends to the back. Dequeue returns the oldest entry, or null when the queue is empty,
 * so a null result means nothing is waiting.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Game.Logic;
using System.Collections.Generic;
using Telnenex.SailCraft.Skill;

namespace Telnenex.SailCraft.Game.Battle
{

	public class BattleMsgQueueMgr
	{
		public static BattleMsgQueueMgr Instance
		{
			get
			{
				if(mInstance == null)
				{
					mInstance = new BattleMsgQueueMgr();
				}
				return mInstance;
			}
		}
		
		public void Enqueue(Telnenex.SailCraft.Skill.CastingParams cp)
		{
			mParamsQueue.Enqueue(cp);
		}
		
		public Telnenex.SailCraft.Skill.CastingParams Dequeue()
		{
			if(mParamsQueue.Count > 0)
			{
				return mParamsQueue.Dequeue();
			}
			return null;
		}
		
		
		
		private Queue<Telnenex.SailCraft.Skill.CastingParams> mParamsQueue = new Queue<Telnenex.SailCraft.Skill.CastingParams>();
		
		private static BattleMsgQueueMgr mInstance;
		
		private BattleMsgQueueMgr(){}
	}

}
