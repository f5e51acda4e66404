/*
 * Runs the tutorial lifecycle shared by each guided step. Begin checks completion, claims the
 * manager's single IsInTuition slot and current-tutorial reference, then calls Init and Enter.
 * Done or Quit later release that slot. Completion comes from one of two places: a server bitmask
 * that TuitionMgr looks up by key, or a subclass's local CheckDone test. A local pass triggers
 * Done, which reports the elapsed time, saves the bit and fires the stored callback.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class Tuition
    {
        public delegate void TuitionDoneCallback();

        /// <summary>
        /// Init sets this when Begin succeeds. Both Done and Quit invoke it, so the caller hears
        /// back either way, and it is never cleared afterwards.
        /// </summary>
        protected TuitionDoneCallback mOnTuitionDoneCallback = null;

        public Tuition()
        {

        }

        /// <summary>
        /// On the base class, Begin always returns false, so a plain Tuition never starts; only
        /// TuitionInterface's sealed override does any work.
        /// </summary>
        public virtual bool Begin(TuitionDoneCallback onTuitionDoneCallback)
        {
            return false;
        }
    }

    public abstract class TuitionInterface : Tuition
    {
        /// <summary>
        /// Enter stamps this and Done subtracts it from the current timestamp to get the reported
        /// cost. If Done runs through IsDone without Enter, the value is still zero and the cost is
        /// the raw current timestamp.
        /// </summary>
        protected long mTuitionStartTimestamp = 0;
        protected int mCheckPoint = 0;

        protected abstract bool CheckDone();

        protected TuitionInterface() : base()
        {

        }

        public virtual string key
        {
            get
            {
                return "Base";
            }
        }

        /// <summary>
        /// The server bit is checked first, so a saved tutorial returns true without calling
        /// CheckDone. Otherwise a true CheckDone calls Done, so reading this property can report,
        /// save and fire the callback.
        /// </summary>
        public virtual bool IsDone
        {
            get
            {
                if (TuitionMgr.Instance.CheckServerState(key))
                {
                    return true;
                }
                
                if (CheckDone())
                {
                    Done();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// While another tutorial holds IsInTuition, this returns false and changes nothing. Init
        /// runs before Enter so the callback is stored before subclass Enter code hooks UI events
        /// that lead to Done.
        /// </summary>
        public sealed override bool Begin(TuitionDoneCallback onTuitionDoneCallback)
        {
            // A finished tutorial that is still the running one also clears IsInTuition so a stale
            // flag cannot block the next one.
            if (IsDone)
            {
                if (TuitionMgr.Instance.CurrentTuition == this)
                {
                    TuitionMgr.Instance.IsInTuition = false;
                }
                return false;
            }

            if (TuitionMgr.Instance.IsInTuition)
            {
                return false;
            }

            TuitionMgr.Instance.IsInTuition = true;
            TuitionMgr.Instance.SetCurrentTuition(this);

            Init(onTuitionDoneCallback);
            Enter();

            return true;
        }

        public virtual void OnUIOpen()
        {
            if (!IsDone)
            {

            }
        }

        protected virtual void Init(TuitionDoneCallback onTuitionDoneCallback)
        {
            mOnTuitionDoneCallback = onTuitionDoneCallback;
        }

        protected virtual void Enter()
        {
            mTuitionStartTimestamp = TimeUtils.GetTimeStamp();
        }

        /// <summary>
        /// Releases the manager without reporting or syncing a server bit, so the key stays
        /// unsaved; the callback still fires.
        /// </summary>
        public virtual void Quit()
        {
            TuitionMgr.Instance.IsInTuition = false;
            TuitionMgr.Instance.ResetCurrentTuition();

            if (mOnTuitionDoneCallback != null)
            {
                mOnTuitionDoneCallback();
            }
        }

        public virtual void Done()
        {
            // The slot is released before SyncTuitionStateToServer, and the callback runs last,
            // when the manager is already free for the next Begin.
            long cost = TimeUtils.GetTimeStamp() - mTuitionStartTimestamp;

            SDKBridge.Instance.OnEventTuitionDone(key, cost);

            // Only the running tutorial releases the flag; IsDone can call Done on another one.
            if (TuitionMgr.Instance.CurrentTuition == this)
            {
                TuitionMgr.Instance.IsInTuition = false;
                TuitionMgr.Instance.ResetCurrentTuition();
            }
            TuitionMgr.Instance.SyncTuitionStateToServer(key);

            if (TuitionMgr.Instance.IsAllTuitionDone())
            {
                SDKBridge.Instance.OnEventAllTuitionDone();
            }

            if (mOnTuitionDoneCallback != null)
            {
                mOnTuitionDoneCallback();
            }
        }
        
        public virtual void SetCheckPoint(int cp)
        {
            mCheckPoint = cp;
        }
    }
}
