/*
 * Shows a small popup next to a given world point with how much of the daily guild donation limit
 * the local player has used and how much time is left. SetData stores the donation, shows and
 * places the popup, fills both labels, and hands Refresh to TimeMgr.AddTimer. Refresh removes
 * itself from TimeMgr and hides the popup once the remaining time is zero or less. OnDisable also
 * removes the timer. A touch that ends in any frame after the opening frame closes the popup.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine;
namespace Telnenex.SailCraft.Game.UI {
    public class UIPopDonationShipItemInfo : MonoBehaviour {
        public UILabel labelDonationShipCount;
        public UILabel labelDonationLeftTime;
        private static UIPopDonationShipItemInfo mInstance;
        public GuildChatDonation guildChatDonation;
        private int mOpenFrame;

        /// <summary>
        /// Created lazily: loads the prefab, adds it under the UI root and leaves it inactive until
        /// SetData. Returns null while the prefab cannot be loaded.
        /// </summary>
        public static UIPopDonationShipItemInfo Instance {
            get {
                if(mInstance == null) {
                    GameObject go = (GameObject)Resources.Load("UIPrefabs/menu/UIPopDonationShipItemInfo");
                    if(go != null) {
                        var add = NGUITools.AddChild(UIMgr.Instance.root.gameObject, go);
                        mInstance = add.GetComponent<UIPopDonationShipItemInfo>();
                        add.SetActive(false);
                    }
                }
                return mInstance;
            }
        }

        void Awake() {
            mInstance = this;
        }

        void OnDestory() {
            mInstance = null;
        }

        void OnEnable() {
            UIMgr.Instance.SetLayerDepth(gameObject);
            UICamera.onCustomInput += BeforTouch;
        }

        void OnDisable() {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            if(TimeMgr.Instance != null) {
                TimeMgr.Instance.RemoveTimer(Refresh);
            }
            UICamera.onCustomInput -= BeforTouch;
        }

        void BeforTouch() {
            // Touches in the frame the popup was opened in are ignored, so the touch that opened
            // it cannot close it at once.
            if(Input.touchCount > 0 && mOpenFrame < Time.frameCount) {
                if(Input.GetTouch(0).phase == TouchPhase.Ended) {
                    Close();
                }
            }
        }

        public void Close() {
            gameObject.SetActive(false);
        }

        public static bool IsActive() {
            return mInstance != null && mInstance.gameObject.activeInHierarchy;
        }

        public void SetData(GuildChatDonation guildChatDonation, Vector3 worldPosition) {
            this.guildChatDonation = guildChatDonation;
            gameObject.SetActive(true);
            gameObject.transform.position = worldPosition;
            // The world point is applied first, then the popup is shifted 290 units left in its
            // parent's local space.
            gameObject.transform.localPosition = transform.localPosition + new Vector3(-290, 0, 0);
            // Fills the labels at once rather than waiting for TimeMgr to call Refresh.
            Refresh();
            TimeMgr.Instance.AddTimer(Refresh);
            mOpenFrame = Time.frameCount;
        }

        public void Refresh() {
            PlayerModel player = ShareData.Instance.LocalPlayer;
            if(player.MyGuild.EveryDayRestDonationTime <= 0) {
                TimeMgr.Instance.RemoveTimer(Refresh);
                gameObject.SetActive(false);
                return;
            }
            // Used amount is the league's daily limit minus what remains. For example, a limit of
            // 100 with 30 remaining shows 70 of 100.
            labelDonationShipCount.text = string.Format(Localization.MyLocalization.GetString("text_have_donated"), player.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.DailyDonationLimit - player.MyGuild.donationRemainExpPerDay, player.MyLeagueAndChestModelMgr.GetCurrentLeagueData().Protype.DailyDonationLimit);
            // The remaining time is truncated to an int before it is formatted.
            labelDonationLeftTime.text = string.Format(Localization.MyLocalization.GetString("text_left_time"), TimeUtils.GetTimeString((int)player.MyGuild.EveryDayRestDonationTime));
        }
    }
}
