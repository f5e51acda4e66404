/*
 * Shows one main quest resource reward: its title, its count as "x" followed by the number, and
 * the icon the reward names.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIMainQuestRewardResourceCtrl : MonoBehaviour
    {

        public UILabel labelResourceCount;
        public UILabel labelResourceTitle;
        public UISprite spriteResourceType;

        private MainQuestRewardResource mRewardResource;

        public void SetData(MainQuestRewardResource rewardResource)
        {
            mRewardResource = rewardResource;
            labelResourceTitle.text = rewardResource.Title;
            // A count of 5 displays as x5.
            labelResourceCount.text = string.Format("x{0}", rewardResource.Count);
            spriteResourceType.spriteName = rewardResource.IconName;

        }
	}
}
