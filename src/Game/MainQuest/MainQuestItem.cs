/*
 * Turns the main quest state from a server Hashtable into a MainQuestItem, with one
 * QuestConditionProgress per condition id. Static definitions are looked up through DataBase on
 * each access rather than stored. PrimaryDisplayCondition walks the prototype's conditions in
 * order against that progress map. QuestConditionProgress records a backdated start for
 * cooldown-type conditions, so the remaining time can be counted down locally from the server's
 * progress value.
 */
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using System.Collections;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.MainQuest
{
    public class MainQuestItem
    {
        public MainQuestItem()
        {
        }

        public int ProtypeId { get; private set; }
        public bool Completed { get; private set; }
        public bool RewardClaimed { get; private set; }
        /// <summary>
        /// Looked up from DataBase on every read, not cached on the item.
        /// </summary>
        public MainQuestItemProtype Protype
        {
            get
            {
                return DataBase.Instance.GetMainQuestItemProtype(ProtypeId);
            }
        }

        public Dictionary<int, QuestConditionProgress> QuestConditionProgressDict { get; private set; }

        /// <summary>
        /// Picks the first condition in the prototype's list whose progress is below its target, or
        /// the last condition when all are met. Example: progress 3/3, 1/5, 0/2 picks the second
        /// condition, and 3/3, 5/5 picks the last. The prototype must have at least one condition,
        /// and every condition id must be present in QuestConditionProgressDict.
        /// </summary>
        public MainQuestConditionProtype PrimaryDisplayCondition
        {
            get
            {
                MainQuestConditionProtype primaryDisplayCp = null;
                List<MainQuestConditionProtype> cpList = Protype.ConditionProtypes;
                for (int i = 0; i < cpList.Count; ++i)
                {
                    MainQuestConditionProtype cp = cpList[i];
                    QuestConditionProgress progress = QuestConditionProgressDict[cp.Id];
                    if (progress.Progress < progress.Target)
                    {
                        primaryDisplayCp = cp;
                        break;
                    }
                }
                if (primaryDisplayCp == null)
                {
                    primaryDisplayCp = cpList[cpList.Count - 1];
                }

                return primaryDisplayCp;
            }
        }

        /// <summary>
        /// Returns null for a null table, and also when mission_id is missing or 0, so callers
        /// treat null as "no current quest". Completed and RewardClaimed are true only when the
        /// stored int is exactly 1.
        /// </summary>
        public static MainQuestItem Parse(Hashtable hashtable)
        {
            if (hashtable == null)
                return null;

            MainQuestItem questItem = new MainQuestItem();
            questItem.ProtypeId = Utils.Utils.LoadInt(hashtable, "mission_id");
            questItem.Completed = Utils.Utils.LoadInt(hashtable, "mission_finish") == 1;
            questItem.RewardClaimed = Utils.Utils.LoadInt(hashtable, "recieve_reward") == 1;

            questItem.QuestConditionProgressDict = new Dictionary<int, QuestConditionProgress>();
            Hashtable conditionData = Utils.Utils.LoadHashtable(hashtable, "mission_progress_data");
            if (conditionData != null)
            {
                foreach (DictionaryEntry conditionDE in conditionData)
                {
                    // Convert.ToInt32 accepts both numeric and numeric-string keys, such as "12".
                    int conditionProtypeId = System.Convert.ToInt32(conditionDE.Key);
                    Hashtable conditionProtypeHashtable = conditionDE.Value as Hashtable;
                    int target = Utils.Utils.LoadInt(conditionProtypeHashtable, "target");
                    int progress = Utils.Utils.LoadInt(conditionProtypeHashtable, "progress");
                    questItem.QuestConditionProgressDict.Add(conditionProtypeId, new QuestConditionProgress(conditionProtypeId, target, progress));
                }
            }

            // our protype may still be null
            if (questItem.ProtypeId == 0)
                return null;

            return questItem;
        }
    }

    public class QuestConditionProgress
    {
        /// <summary>
        /// For a CoolDown condition, Progress is treated as the time already elapsed, so the start
        /// time is backdated: at timestamp 1000 with progress 30 the start becomes 970. Other
        /// condition types keep the long.MinValue marker. The condition prototype must exist in
        /// DataBase, because its Type is read here.
        /// </summary>
        public QuestConditionProgress(int conditionProtypeId, int target, int progress)
        {
            this.ConditionProtypeId = conditionProtypeId;
            this.Target = target;
            this.Progress = progress;

            MainQuestConditionProtype cp = DataBase.Instance.GetMainQuestConditionProtype(conditionProtypeId);
            if (cp.Type == MainQuestConditionType.CoolDown)
            {
                mCoolDownStartTimeStamp = Telnenex.SailCraft.Common.TimeUtils.GetTimeStamp() - Progress;
            }
        }

        public int ConditionProtypeId { get; private set; }
        public int Target { get; private set; }
        public int Progress { get; private set; }

        /// <summary>
        /// Remaining cooldown is Target minus the time elapsed since the backdated start, floored
        /// at 0. Example: Target 60, start 970 and now 1010 give 60 - 40 = 20. Conditions without a
        /// cooldown report 0.
        /// </summary>
        public int LeftTimeInSeconds
        {
            get
            {
                if (mCoolDownStartTimeStamp != long.MinValue)
                {
                    return UnityEngine.Mathf.Max(0, Target - (int)(Telnenex.SailCraft.Common.TimeUtils.GetTimeStamp() - mCoolDownStartTimeStamp));
                }
                return 0;
            }
        }

        #region private members
        /// <summary>
        /// long.MinValue marks a condition with no cooldown. LeftTimeInSeconds checks for it before
        /// doing any subtraction.
        /// </summary>
        long mCoolDownStartTimeStamp = long.MinValue;
        #endregion
    }
}
