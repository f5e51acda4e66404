/*
 * Keeps the player's owned spell skills and the subset currently equipped, both rebuilt from a
 * server array by LoadInfo. Three request methods send an upgrade, switch or activate message
 * carrying the skill's id and prototype id, store the item in a shared field and register a
 * callback under the message's transaction. One response handler serves all three: on failure it
 * shows a red hint naming the skill; on success it reloads both lists from the response, shows a
 * white hint, then runs the transaction callback, the change delegate and any pending one-shot
 * actions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MELVITIA.Neton;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Skill
{
    public class SpellSkillData
    {
        public delegate void RequestSpellSkillOperationCallback();
        public delegate void OnSpellSkillChangeDelegate();

        private const string KeySubCmdUpgrade = "upgrade";
        private const string KeySubCmdSwitch = "switch";
        private const string KeySubCmdActivate = "activate";
        public OnSpellSkillChangeDelegate OnSpellSkillChanged;
        /// <summary>
        /// Every skill from the last LoadInfo; activedSkillList holds the same item objects, the
        /// ones whose IsInUse is true, so changing an item shows in both lists.
        /// </summary>
        private List<SpellSkillItem> skillList = new List<SpellSkillItem>();
        private List<SpellSkillItem> activedSkillList = new List<SpellSkillItem>();
        /// <summary>
        /// Set by each request method; the response handler reads it only for upgrades, to reach
        /// the upgrade config of the item most recently sent.
        /// </summary>
        private SpellSkillItem tempSpellSkillItem;

        /// <summary>
        /// Keyed by the transaction of the talk returned from SendNetonMsg, so the response handler
        /// can find the caller's callback for that exact request.
        /// </summary>
        private Dictionary<string, RequestSpellSkillOperationCallback> mDictOperationCallback = new Dictionary<string, RequestSpellSkillOperationCallback>();
        /// <summary>
        /// Static, so shared by every instance; the upgrade and unlock actions run after a
        /// successful response and are then reset to null so they fire once.
        /// </summary>
        private static Action mCallBackRequestUpgradeSpellSkill = null;
        private static Action mCallBackRequestSwitchSpellSkill = null;
        private static Action mCallBackRequestUndLockSpellSkill = null;

        public SpellSkillData()
        {
        }


        //json字符串解析
        public void LoadInfo(System.Collections.ArrayList spellSkillArrayList)
        {
            // Both lists are cleared first so a reload replaces rather than appends; an array
            // entry that is not a Hashtable reaches SpellSkillItem.LoadInfo as null and is still
            // added as a default item.
            skillList.Clear();
            activedSkillList.Clear();

            for (int i = 0; i < spellSkillArrayList.Count; ++i)
            {
                System.Collections.Hashtable hashtable = spellSkillArrayList[i] as System.Collections.Hashtable;
                SpellSkillItem skillItem = new SpellSkillItem();
                skillItem.LoadInfo(hashtable);
                skillList.Add(skillItem);

                // Equipped skills keep their server order, which is why ActiveSkill returns the
                // first of them.
                if (skillItem.IsInUse)
                {
                    activedSkillList.Add(skillItem);
                }
            }
        }

        /// <summary>
        /// 玩家拥有的技能全集（包括穿戴和卸下）
        /// </summary>
        /// <value>技能全集.</value>
        public List<SpellSkillItem> SpellSkillList
        {
            get { return skillList; }
        }

        /// <summary>
        /// 玩家穿戴的技能集合
        /// </summary>
        /// <value>已经穿戴的技能.</value>
        public List<SpellSkillItem> ActivedSpellSkillList { get { return activedSkillList; } }

        /// <summary>
        /// The first equipped skill, or null when none is equipped.
        /// </summary>
        public SpellSkillItem ActiveSkill
        {
            get
            {
                if (activedSkillList != null && activedSkillList.Count > 0)
                    return activedSkillList[0];
                else
                    return null;
            }
        }

        private void OnRequestSpellSkillOperationResponse(MELVITIA.Neton.NetonTalk talk)
        {
            // A non-zero result is treated as failure below; subcmd and prototype id come from the
            // request payload, not the response, so the handler knows which operation it is
            // answering.
            int resultState = UIUtils.CheckResponseSucc(talk);
            MELVITIA.Neton.NetonMsg requestMsg = talk.GetRequestMsg();
            System.Collections.Hashtable requestPayLoad = requestMsg.GetPayloadHashtable();
            string subcmd = Utils.Utils.LoadString(requestPayLoad, "subcmd");
            int skillProtypeId = Utils.Utils.LoadInt(requestPayLoad, "skill_protype_id");

            if (resultState != 0)
            {
                // On failure the lists are not reloaded; the hint names the skill found in the
                // current list by prototype id, and if none matches no hint is shown.
                if (KeySubCmdSwitch == subcmd)
                {
                    foreach (SpellSkillItem spellSkill in skillList)
                    {
                        if (spellSkill.skillProtypeId == skillProtypeId)
                        {
                            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_enquip_spell_skill_failed_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name)), Vector3.zero, ColorUtils.red);
                            break;
                        }
                    }
                }
                else if (KeySubCmdUpgrade == subcmd)
                {
                    foreach (SpellSkillItem spellSkill in skillList)
                    {
                        // The upgrade failure lookup matches on the skillId from the upgrade
                        // config of the item stored by the last request, not on the request
                        // payload's prototype id.
                        if (tempSpellSkillItem.GetUpgradeProtype().skillId == spellSkill.skillProtypeId)
                        {
                            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_spell_skill_upgrade_failed_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name)), Vector3.zero, ColorUtils.red);
                            break;
                        }
                    }
                }
                else if (KeySubCmdActivate == subcmd)
                {
                    foreach (SpellSkillItem spellSkill in skillList)
                    {
                        if (spellSkill.skillProtypeId == skillProtypeId)
                        {
                            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_unlock_spell_skill_failed_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name)), Vector3.zero, ColorUtils.red);
                            break;
                        }
                    }
                }

                // Even on failure the transaction callback and change delegate fire, so callers
                // can close any waiting UI; the one-shot static actions are left pending here.
                if (mDictOperationCallback.ContainsKey(talk.Transaction))
                {
                    mDictOperationCallback[talk.Transaction]();
                }

                if (OnSpellSkillChanged != null)
                {
                    OnSpellSkillChanged();
                }

                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();
            System.Collections.Hashtable responsePayLoad = responseMsg.GetPayloadHashtable();
            // The new skill array is read from "spell_skill" inside the response's "data" table
            // and replaces both lists before any hint is shown.
            System.Collections.Hashtable data = responsePayLoad["data"] as System.Collections.Hashtable;
            System.Collections.ArrayList spellskillArrayList = Utils.Utils.LoadArrayList(data, "spell_skill");

            LoadInfo(spellskillArrayList);

            if (KeySubCmdSwitch == subcmd)
            {
                // After the reload only equipped skills are searched, so the success hint appears
                // only if the requested skill is now in use.
                foreach (SpellSkillItem spellSkill in ActivedSpellSkillList)
                {
                    if (spellSkill.skillProtypeId == skillProtypeId)
                    {
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_spellskillequip_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name)), Vector3.zero, Color.white);
                        break;
                    }
                }
            }
            else if (KeySubCmdUpgrade == subcmd)
            {
                foreach (SpellSkillItem spellSkill in skillList)
                {
                    // After an upgrade the skill is found under the next level's prototype id; for
                    // example, if the config links 1001 to next 1002, the hint names the item with
                    // prototype 1002 and shows its new level.
                    if (tempSpellSkillItem.GetUpgradeProtype().nextLevelSkillId == spellSkill.skillProtypeId)
                    {
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_magicartsSkillupdate_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name), spellSkill.level), Vector3.zero, Color.white);
                        break;
                    }
                }
            }
            else if (KeySubCmdActivate == subcmd)
            {
                foreach (SpellSkillItem spellSkill in ActivedSpellSkillList)
                {
                    if (spellSkill.skillProtypeId == skillProtypeId)
                    {
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_spellskillunlock_des"), MyLocalization.GetString(spellSkill.GetSkillProtype()._name)), Vector3.zero, Color.white);
                        break;
                    }
                }
            }

            if (mDictOperationCallback.ContainsKey(talk.Transaction))
            {
                mDictOperationCallback[talk.Transaction]();
            }

            if (OnSpellSkillChanged != null)
            {
                OnSpellSkillChanged();
            }

            // Runs after the change delegate, so the action sees the reloaded lists.
            if (mCallBackRequestUpgradeSpellSkill != null)
            {
                mCallBackRequestUpgradeSpellSkill();
                mCallBackRequestUpgradeSpellSkill = null;
            }

            if (mCallBackRequestUndLockSpellSkill != null)
            {
                mCallBackRequestUndLockSpellSkill();
                mCallBackRequestUndLockSpellSkill = null;
            }
        }

        /// <summary>
        /// cb is registered per transaction only when a talk is returned, while callback overwrites
        /// the single static upgrade slot, replacing any earlier pending action.
        /// </summary>
        public void RequestSpellSkillUpgrade(SpellSkillItem spellSkill, RequestSpellSkillOperationCallback cb, Action callback)
        {
            tempSpellSkillItem = spellSkill;
            mCallBackRequestUpgradeSpellSkill = callback;
            System.Collections.Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("subcmd", KeySubCmdUpgrade);
            payload.Add("id", spellSkill.id);
            payload.Add("skill_protype_id", spellSkill.skillProtypeId);

            NetonMsgSpellSkill msg = new NetonMsgSpellSkill(payload);
            NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnRequestSpellSkillOperationResponse);
            if (talk != null)
            {
                mDictOperationCallback.Add(talk.Transaction, cb);
            }
        }

        /// <summary>
        /// Unlike upgrade and unlock, a switch takes no one-shot action; only the per-transaction
        /// callback is used.
        /// </summary>
        public void RequestSpellSkillSwitch(SpellSkillItem spellSkill, RequestSpellSkillOperationCallback cb)
        {
            tempSpellSkillItem = spellSkill;
            System.Collections.Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("subcmd", KeySubCmdSwitch);
            payload.Add("id", spellSkill.id);
            payload.Add("skill_protype_id", spellSkill.skillProtypeId);

            NetonMsgSpellSkill msg = new NetonMsgSpellSkill(payload);
            NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnRequestSpellSkillOperationResponse);
            if (talk != null)
            {
                mDictOperationCallback.Add(talk.Transaction, cb);
            }
        }

        /// <summary>
        /// Sends the "activate" subcmd; callback overwrites the static unlock slot and runs after a
        /// successful response.
        /// </summary>
        public void RequestSpellSkillUnlock(SpellSkillItem spellSkill, RequestSpellSkillOperationCallback cb, Action callback)
        {
            tempSpellSkillItem = spellSkill;
            mCallBackRequestUndLockSpellSkill = callback;
            System.Collections.Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("subcmd", KeySubCmdActivate);
            payload.Add("id", spellSkill.id);
            payload.Add("skill_protype_id", spellSkill.skillProtypeId);

            NetonMsgSpellSkill msg = new NetonMsgSpellSkill(payload);
            NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnRequestSpellSkillOperationResponse);
            if (talk != null)
            {
                mDictOperationCallback.Add(talk.Transaction, cb);
            }
        }

    }
}
