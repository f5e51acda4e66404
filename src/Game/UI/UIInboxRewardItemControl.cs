/*
 * Fills one inbox reward row and claims its rewards. Refresh shows title, content, age, unread
 * marker and either the claim button or the received hint, and keeps one reward item per entry in
 * the grid by reusing existing children. OnButtonReceiveRewardClick sends the mail's rewards and
 * id. On success ReceiveRewardsResponse updates or drops the mail, shows a hint and starts
 * PlayEffect. PlayEffect blocks touch, waits for the reward animations and the resource bar, then
 * refreshes the mailbox and restores touch.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 消息-奖励
    /// </summary>
    public class UIInboxRewardItemControl : UIInboxItemBase
    {
        public UILabel labelContent;
        public UIGrid gridReward;
        public GameObject rewardItemPrefab;
        public UISimpleButton buttonReceiveReward;
        public UILabel labelReceivedHint;

        private MailReward mMailReward;

        public void SetData(MailReward mailReward)
        {
            mMailReward = mailReward;
            Refresh();
        }

        public void Refresh()
        {
            if (mMailReward == null)
            {
                return;
            }
            labelTitle.text = mMailReward.title;
            labelContent.text = mMailReward.content;
            Int32 deltaTime = (Int32)(TimeUtils.GetTimeStamp() - mMailReward.sendTimeStamp);
            labelSendTime.text = TimeUtils.GetTimeBeforeString(deltaTime);

            spriteUnread.gameObject.SetActive(!mMailReward.isReaded);

            // hasReceived decides which of the button and the hint is visible; exactly one of them
            // is.
            if (mMailReward.hasReceived)
            {
                labelReceivedHint.gameObject.SetActive(true);
                buttonReceiveReward.gameObject.SetActive(false);
            }
            else
            {
                labelReceivedHint.gameObject.SetActive(false);
                buttonReceiveReward.gameObject.SetActive(true);
            }

            if (mMailReward.rewardList != null && mMailReward.rewardList.Count > 0)
            {
                // Surplus children are destroyed from the front until the count fits, so 5
                // children and 3 rewards destroy 2. The loop ends because childCount drops after
                // each NGUITools.Destroy.
                if (gridReward.transform.childCount > mMailReward.rewardList.Count)
                {
                    while (gridReward.transform.childCount > mMailReward.rewardList.Count)
                    {
                        NGUITools.Destroy(gridReward.transform.GetChild(0).gameObject);
                    }
                }
                // Children below childCount are reused in order and the rest are new prefab
                // instances; a child without RewardItemCtrl keeps its old contents.
                var childCount = gridReward.transform.childCount;
                for (int i = 0; i < mMailReward.rewardList.Count; i++)
                {
                    Transform itemCtrl = null;
                    if (i < childCount)
                    {
                        itemCtrl = gridReward.transform.GetChild(i);
                    }
                    else
                    {
                        itemCtrl = NGUITools.AddChild(gridReward.gameObject, rewardItemPrefab).transform;
                    }
                    RewardItemCtrl itemCtrlBA = itemCtrl.GetComponent<RewardItemCtrl>();
                    if (itemCtrlBA != null)
                        itemCtrlBA.SetData(mMailReward.rewardList[i]);
                }
                gridReward.Reposition();
            }
            else
            {
                // A null or empty reward list clears the grid entirely.
                gridReward.transform.DestroyChildren();
            }
        }

        //领取奖励
        public void OnButtonReceiveRewardClick()
        {
            LoggerSingleton<AppLogger>.Info("UIInboxRewardItemControl.OnButtonReceiveRewardClick");

            // The request carries the reward table, the mail id, the current language and the mail
            // source under type addsrc.
            Hashtable netParams = NetonUtils.CreatePayloadWithCommonParams();
            netParams.Add("type", "addsrc");
            netParams.Add("rewards", mMailReward.rewardsHashtable);
            netParams.Add("id", mMailReward.id);
            netParams.Add("language", MyLocalization.Language);
            netParams.Add("mail_source", mMailReward.mailSource);

            NetonMsgUserInfoAction msg = new NetonMsgUserInfoAction(netParams);
            NetonUtils.SendNetonMsg(msg, ReceiveRewardsResponse);
        }

        void ReceiveRewardsResponse(NetonTalk talk)
        {
            Int32 resultStatus = UIUtils.CheckResponseSucc(talk);
            // Only a status of exactly 0 continues; any other result leaves the mail and row
            // unchanged.
            if (resultStatus != 0)
            {
                return;
            }

            NetonMsg msg = talk.GetResponseMsg();
            Hashtable responseData = msg.GetPayloadHashtable();

            Hashtable res_userinfo = responseData.LoadHashtable("data");

            // When the reply includes mail_info, a fresh MailReward built from it, with its type
            // from feed_type, is merged into the existing mail; otherwise the mail is removed from
            // the mailbox list.
            Hashtable mailRes = res_userinfo.LoadHashtable("mail_info");
            if (mailRes != null)
            {
           
                MailReward mailReward = new MailReward();
                mailReward.Load(mailRes);
                mailReward.type = (MailInboxType)mailRes.LoadInt("feed_type");

                mMailReward.UpdateMailReward(mailReward);
            }
            else
            {
                UIMailbox.Instance.MailList().Remove(mMailReward);
            }

            var dialogPoss = Vector3.zero;
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_mailbox_rewardmail_receive"), dialogPoss, Color.white, true, 50);

            StartCoroutine(PlayEffect());
        }

        IEnumerator PlayEffect()
        {
            // Touch is disabled here and enabled again only at the end, after both waits below.
            UIMgr.Instance.DisableTouch();

            // Counts animations still running: each active child adds one and its PlayEffect
            // callback removes one, so the loop waits for all of them. With no active children it
            // passes at once.
            int animationCount = 0;
            for (int i = 0; i < gridReward.transform.childCount; i++)
            {
                Transform itemCtrl = null;
                itemCtrl = gridReward.transform.GetChild(i);
                if (itemCtrl.gameObject.activeSelf)
                {
                    animationCount++;
                    RewardItemCtrl itemCtrlBA = itemCtrl.GetComponent<RewardItemCtrl>();
                    itemCtrlBA.PlayEffect(delegate()
                    {
                        animationCount--;
                    });
                }
            }
            while (animationCount > 0)
            {
                yield return null;
            }

            // The counter is reused for the resource bar's hide animation, with one pending
            // callback.
            animationCount++;
            UIResourcesTitleBar.Instance.HideResourceBar(delegate()
            {
                animationCount--;
            });

            while (animationCount > 0)
            {
                yield return null;
            }

            // The mailbox is refreshed only after all animations have ended.
            UIMailbox.Instance.RefreshInBox();

            UIMgr.Instance.EnableTouch();
        }
    }
}
