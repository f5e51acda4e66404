// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke) and the yield instructions
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken, mStarted, mEnableCalled;

        /// <summary>Runs the first step at once; the rest as the frames go (see EngineLoop).</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 1);
            IEnumerator routine = m == null ? null : Engine.Invoke(this, m, value) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, co => co == routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, co => co.mRoot == routine); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, co => co.mMethodName == methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, co => true); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoot;
        internal string mMethodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> mStack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool mDone;
        internal bool mFailed;             // ended by an exception: a coroutine waiting on it never resumes
        internal int mWait, mFrame;        // mWait: Engine.WaitFrame / WaitTime / WaitEndOfFrame / WaitDone
        internal float mUntil;
        internal System.Func<bool> mReady;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Something that finishes later; a coroutine yielding it waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is modelled here; Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and the completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }
}
