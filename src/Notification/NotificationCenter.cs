using System.Collections.Generic;

namespace Telnenex.SailCraft.Notification
{
    /// <summary>
    /// Named notifications inside the game: observers register a handler under a name, and
    /// PostNotification(name, args...) calls each of them, in the order they were added, with the
    /// same argument array (a string[] posted as args arrives as that string[]).
    /// </summary>
    public class NotificationCenter
    {
        public delegate void NotificationHandler(params object[] args);

        private static NotificationCenter mInstance;

        private Dictionary<string, List<NotificationHandler>> mObservers = new Dictionary<string, List<NotificationHandler>>();

        private NotificationCenter()
        {
        }

        public static NotificationCenter GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new NotificationCenter();
            }
            return mInstance;
        }

        /// <summary>
        /// A handler already registered under the name is not added twice.
        /// </summary>
        public void AddObsever(string name, NotificationHandler handler)
        {
            if (name == null || handler == null)
            {
                return;
            }

            List<NotificationHandler> handlers;
            if (!mObservers.TryGetValue(name, out handlers))
            {
                handlers = new List<NotificationHandler>();
                mObservers.Add(name, handlers);
            }
            if (!handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        public void RemoveObsever(string name, NotificationHandler handler)
        {
            List<NotificationHandler> handlers;
            if (name == null || handler == null || !mObservers.TryGetValue(name, out handlers))
            {
                return;
            }

            handlers.Remove(handler);
            if (handlers.Count == 0)
            {
                mObservers.Remove(name);
            }
        }

        public void RemoveAllObserver()
        {
            mObservers.Clear();
        }

        /// <summary>
        /// Handlers added or removed by a handler take effect from the next post.
        /// </summary>
        public void PostNotification(string name, params object[] args)
        {
            List<NotificationHandler> handlers;
            if (name == null || !mObservers.TryGetValue(name, out handlers))
            {
                return;
            }

            NotificationHandler[] snapshot = handlers.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                snapshot[i](args);
            }
        }
    }
}
