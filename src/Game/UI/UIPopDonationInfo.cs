/*
 * Pops up a banner announcing ships another guild member donated to the local player, working
 * through the guild's DonationNotifyList one entry at a time. SetData fills the banner and slides
 * it in. When its sequence ends, OnAnimateCompleted removes that donation and, if more remain,
 * calls SetData on the new head of the list. The instance is a lazily created singleton, and
 * enable and disable raise and restore its UI layer depth.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    ///弹出船模板
    /// </summary>
    public class UIPopDonationInfo : MonoBehaviour
    {
        [SerializeField]
        public UILabel labelDonationContent;

        [SerializeField]
        public UISprite spriteGuildIconBg;

        [SerializeField]
        public UISprite spriteGuildIconShade;

        [SerializeField]
        public UISprite spriteGuildIconPattern;

        [SerializeField]
        public UISprite spriteContent;

        private static UIPopDonationInfo mInstance;
        public GuildChatDonation guildChatDonation;

        public static UIPopDonationInfo Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIPopDonationShipInfo");

                    if (prefab != null)
                    {
                        GameObject objInstantiate = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                        mInstance = objInstantiate.GetComponent<UIPopDonationInfo>();
                        // Starts hidden; SetData activates it.
                        objInstantiate.SetActive(false);
                    }
                }

                return mInstance;
            }
        }

        private PlayerModel LocalPlayer
        {
            get
            {
                return ShareData.Instance.LocalPlayer;
            }
        }

        public static bool IsActive()
        {
            // False before the singleton exists, and also when it exists but is hidden.
            return mInstance != null && mInstance.gameObject.activeInHierarchy;
        }

        private void Awake()
        {
            mInstance = this;
        }

        private void OnEnable()
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            UIMgr.Instance.SetLayerDepth(this.gameObject);
        }

        public void SetData(GuildChatDonation guildChatDonation)
        {
            AppLogger.Info("弹出别人给我的捐赠信息！");
            this.guildChatDonation = guildChatDonation;

            // Resets the banner to its start height before the guild check, so each slide begins
            // at y = 86.
            spriteContent.transform.localPosition = new Vector3(0, 86, 0);

            // Without a guild id the banner is not shown, and this donation stays in the list.
            if (LocalPlayer.MyGuild.guildId == null)
            {
                return;
            }

            gameObject.SetActive(true);
            Show();
            // Slides down to y = -90 in 0.5 s and holds for 1 s, then hands over to
            // OnAnimateCompleted.
            var spriteMove = spriteContent.transform.DOLocalMoveY(-90f, 0.5f);
            var seq = DOTween.Sequence();
            seq.Append(spriteMove);
            seq.AppendInterval(1);
            seq.OnComplete(OnAnimateCompleted);
            seq.SetAutoKill();
        }

        public void Show()
        {
            // Template arguments in order: donor name, ship count, quality title color, ship name.
            labelDonationContent.text = string.Format(MyLocalization.GetString("text_donation_to_me"), guildChatDonation.donatorName, guildChatDonation.donationShipNum, ShipUtils.GetBattleShipTitleColor(guildChatDonation.donationShipProtype.Quality), ShipUtils.GetShipName(guildChatDonation.donationShipProtype));
            spriteGuildIconBg.spriteName = LocalPlayer.MyGuild.guildSymbol.background;
            spriteGuildIconShade.spriteName = LocalPlayer.MyGuild.guildSymbol.shade;
            spriteGuildIconPattern.spriteName = LocalPlayer.MyGuild.guildSymbol.pattern;
        }

        public void OnAnimateCompleted()
        {
            if (LocalPlayer.MyGuild.DonationNotifyList.Contains(guildChatDonation))
            {
                LocalPlayer.MyGuild.DonationNotifyList.Remove(guildChatDonation);
            }

            // Deactivating before SetData makes the next activation run OnDisable and then
            // OnEnable again, so layer depth is restored and reapplied for each queued donation.
            if (LocalPlayer.MyGuild.DonationNotifyList.Count > 0)
            {
                gameObject.SetActive(false);
                SetData(LocalPlayer.MyGuild.DonationNotifyList[0]);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(this.gameObject);
            // Hiding the banner early also drops the shown donation from the queue, so it is not
            // shown again.
            if (LocalPlayer.MyGuild.DonationNotifyList.Contains(guildChatDonation))
            {
                LocalPlayer.MyGuild.DonationNotifyList.Remove(guildChatDonation);
            }
        }

        private void OnDestory()
        {
            mInstance = null;
        }
    }
}
