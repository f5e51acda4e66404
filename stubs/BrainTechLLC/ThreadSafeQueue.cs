// Stand-in for BrainTechLLC.ThreadSafeObjects: a queue guarded by a lock.
using System.Collections.Generic;

namespace BrainTechLLC.ThreadSafeObjects
{
    public class ThreadSafeQueue<T>
    {
        private readonly Queue<T> mQueue = new Queue<T>();

        public int Count
        {
            get { lock (mQueue) { return mQueue.Count; } }
        }

        /// <summary>
        /// A copy of the items, in queue order.
        /// </summary>
        public T[] ArrayOfItems
        {
            get { lock (mQueue) { return mQueue.ToArray(); } }
        }

        public void Enqueue(T item)
        {
            lock (mQueue) { mQueue.Enqueue(item); }
        }

        public void EnqueueMultiple(IEnumerable<T> items)
        {
            lock (mQueue)
            {
                foreach (T item in items)
                {
                    mQueue.Enqueue(item);
                }
            }
        }

        public bool Dequeue(out T item)
        {
            lock (mQueue)
            {
                if (mQueue.Count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = mQueue.Dequeue();
                return true;
            }
        }

        public void Clear()
        {
            lock (mQueue) { mQueue.Clear(); }
        }
    }
}
