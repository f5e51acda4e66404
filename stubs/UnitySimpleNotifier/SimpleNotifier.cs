// Stand-in for UnitySimpleNotifier: local notifications are kept by id (nothing is shown on this device)
using System;
using System.Collections.Generic;

namespace UnitySimpleNotifier
{
    public static class SimpleNotifier
    {
        private sealed class Notification
        {
            public DateTime DeliveryTime;
            public string Title;
            public string Content;
        }

        private static readonly Dictionary<int, Notification> sScheduled = new Dictionary<int, Notification>();

        /// <summary>A later notification with the same id replaces the earlier one.</summary>
        public static void ScheduleNotification(DateTime deliveryTime, int id, string title, string content)
        {
            sScheduled[id] = new Notification { DeliveryTime = deliveryTime, Title = title, Content = content };
        }

        public static void CancelNotification(int id)
        {
            sScheduled.Remove(id);
        }

        public static void CancelAllNotifications()
        {
            sScheduled.Clear();
        }
    }
}
