/*
 * A mailbox mail that carries rewards. Load reads the title, text, received and read flags, plus a
 * rewards Hashtable that is expanded into RewardItemInfo entries. UpdateMailReward copies another
 * loaded MailReward into this instance, so an existing object can be refreshed in place.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;

namespace  Telnenex.SailCraft.Game.Mailbox 
{
	public class MailReward : Mail
	{
        public string title;
        public string content;
        public List<RewardItemInfo> rewardList;
        public bool hasReceived;
        public Hashtable rewardsHashtable;
        public bool isReaded;

		public MailReward()
		{
		}


		public override void Load(Hashtable hashtable)
		{
			base.Load(hashtable);
            title = Utils.Utils.LoadString(hashtable, "title");
            content = Utils.Utils.LoadString(hashtable, "text");
            // A new list is created on every Load, so rewardList is non-null after Load even when
            // the rewards key is absent.
            rewardList = new List<RewardItemInfo>();
            rewardsHashtable = Utils.Utils.LoadHashtable(hashtable, "rewards");
            hasReceived = Utils.Utils.LoadBool(hashtable, "has_received");
            isReaded = Utils.Utils.LoadBool(hashtable, "is_read");

            if (rewardsHashtable != null)
            {
                // Each entry of the rewards table becomes one RewardItemInfo. Hashtable
                // enumeration order is not defined, so the list order need not follow the server's
                // order.
                foreach (DictionaryEntry entry in rewardsHashtable)
                {
                    RewardItemInfo rewardInfo = RewardItemInfo.Parse(entry);
                    rewardList.Add(rewardInfo);
                }
            }
		}

        /// <summary>
        /// Fields are copied one by one instead of swapping the object, so anything holding this
        /// instance sees the new values. rewardList is cleared and refilled, keeping the same list
        /// instance, while rewardsHashtable is shared with the source. Both this instance and
        /// mailReward must already have been loaded, because only Load creates rewardList.
        /// </summary>
        public void UpdateMailReward(MailReward mailReward)
        {
            this.id = mailReward.id;
            this.type = mailReward.type;
            this.sendTimeStamp = mailReward.sendTimeStamp;
            this.mailSource = mailReward.mailSource;
            this.title = mailReward.title;
            this.content = mailReward.content;
            this.isReaded = mailReward.isReaded;
            this.hasReceived = mailReward.hasReceived;
            this.rewardsHashtable = mailReward.rewardsHashtable;
            rewardList.Clear();
            foreach(RewardItemInfo reward in mailReward.rewardList)
                rewardList.Add(reward);
        }
	}
}
