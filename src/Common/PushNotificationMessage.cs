/*
 * Holds one local push notification: seconds until delivery, an id, a title and a body.
 * ScheduleNotification turns the remaining seconds into a UTC delivery time counted from the
 * moment of the call and passes everything to UnitySimpleNotifier. CompareTo orders messages by
 * remaining time, so sorting puts the soonest first.
 */
using System;

namespace Telnenex.SailCraft.Common
{
    public class PushNotificationMessage : IComparable {
        //剩余时间 单位：秒
        private int _leftTime;
        //通知标题
        private string _title;
        //通知内容
        private string _content;
        //通知ID
        private int _id;

        public PushNotificationMessage(int leftTime, int id, string title, string content) {
            _leftTime = leftTime;
            _title = title;
            _content = content;
            _id = id;
        }

        /// <summary>
        /// 提交推送通知
        /// </summary>
        public void ScheduleNotification() {
            // Delivery time is computed when scheduling, not at construction, so leftTime 3600
            // fires one hour after this call.
            DateTime deliveryTime = DateTime.UtcNow.AddSeconds(_leftTime);
            UnitySimpleNotifier.SimpleNotifier.ScheduleNotification(deliveryTime,_id, _title, _content);
        }

        private void GeneratePushText(string itemName, Structs.EnumShipStatus status) {
            string statusContent = null;
            switch (status) {
                case Structs.EnumShipStatus.eBuilding:
                    statusContent = "建造";
                    break;
                case Structs.EnumShipStatus.eRepairing:
                    statusContent = "补给";
                    break;
                case Structs.EnumShipStatus.eUpgrading:
                    statusContent = "升级";
                    break;
                default:
                    break;
            }
            _title = "快回来吧!我们搞定了!";
            _content = itemName + "已经" + statusContent + "完成";
        }

        /// <summary>
        /// Returns -1, 0 or 1 by _leftTime only, so messages due in the same second compare equal
        /// whatever their id. A null or non-message argument surfaces as an Exception that wraps
        /// the underlying failure.
        /// </summary>
        public int CompareTo(object obj) {
            int result = 0;
            try {
                PushNotificationMessage _message = (PushNotificationMessage)obj;
                if (this._leftTime > _message._leftTime) {
                    result = 1;
                }
                else if (this._leftTime < _message._leftTime) {
                    result = -1;
                }
            }
            catch (Exception ex) {
                throw new Exception("比较异常", ex);
            }
            return result;
        }
    }
}
