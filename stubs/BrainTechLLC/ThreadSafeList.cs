// Stand-in for BrainTechLLC.ThreadSafeObjects: a list guarded by a lock.
using System.Collections.Generic;

namespace BrainTechLLC.ThreadSafeObjects
{
    public class ThreadSafeList<T>
    {
        private readonly List<T> mList = new List<T>();

        public int Count
        {
            get { lock (mList) { return mList.Count; } }
        }

        public void Add(T item)
        {
            lock (mList) { mList.Add(item); }
        }

        public T GetItem(int index)
        {
            lock (mList) { return mList[index]; }
        }

        public void Clear()
        {
            lock (mList) { mList.Clear(); }
        }
    }
}
