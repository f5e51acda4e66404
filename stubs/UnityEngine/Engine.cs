// Stand-in for the Unity engine: its bookkeeping (live objects, life cycle, destroys, coroutines, Invoke)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The engine's bookkeeping: live objects, life cycle, coroutines, invokes, pending destroys.</summary>
    internal static partial class Engine
    {
        internal const int WaitFrame = 0, WaitTime = 1, WaitEndOfFrame = 2, WaitDone = 3;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> sDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> sMethods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static bool QuitRequested, Quitted;

        class InvokeEntry { public MonoBehaviour Owner; public string Name; public float Time, Rate; public bool Cancelled; }

        internal static void Reset()
        {
            Objects.Clear(); sCoroutines.Clear(); sInvokes.Clear(); sDestroys.Clear();
            QuitRequested = Quitted = false;
        }

        internal static bool IsLive(GameObject go) { return Object.Alive(go) && !go.mIsAsset && go.activeInHierarchy; }
        internal static bool IsLive(Component c) { return Object.Alive(c) && IsLive(c.gameObject); }

        internal static MonoBehaviour[] LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.mComponents) { MonoBehaviour b = c as MonoBehaviour; if (b != null) list.Add(b); }
            }
            return list.ToArray();
        }

        internal static void CallAll(MonoBehaviour[] all, string method)
        {
            foreach (MonoBehaviour b in all)
            {
                if (!b.mStarted && method != "OnApplicationQuit") continue;
                if (!b.enabled || !IsLive(b)) continue;
                MethodInfo m = FindMethod(b.GetType(), method, 0);
                if (m != null) Invoke(b, m, null);
            }
        }

        /// <summary>A method of the script's class (any visibility, base classes too) by name and parameter count.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name + "/" + parameters);
            MethodInfo found;
            lock (sMethods)
            {
                if (sMethods.TryGetValue(key, out found)) return found;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) { found = m; break; }
                    }
                }
                sMethods[key] = found;
            }
            return found;
        }

        /// <summary>Calls a script's method; an exception is logged, as the engine does, and the game goes on.</summary>
        internal static object Invoke(object target, MethodInfo m, object value)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name, 0);
            if (m != null) Invoke(b, m, null);
        }

        /// <summary>A component on an object that is (now) live: Awake once, then OnEnable if enabled.</summary>
        internal static void Activate(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            Animator animator = c as Animator;
            if (animator != null) animator.Play("OnEnable", true);
            if (b == null) return;
            if (!b.mAwoken) { b.mAwoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.mEnableCalled && IsLive(b)) { b.mEnableCalled = true; Call(b, "OnEnable"); }
        }

        internal static void Deactivate(MonoBehaviour b)
        {
            if (!b.mEnableCalled) return;
            b.mEnableCalled = false;
            Call(b, "OnDisable");
        }

        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.mChildren.ToArray()) Subtree(t.gameObject, list);
        }

        /// <summary>After SetActive or a parent change: wake/enable what became live, disable (and stop the coroutines of)
        /// what stopped being live.</summary>
        internal static void HierarchyChanged(GameObject root, bool wasLive)
        {
            if (IsLive(root) == wasLive) return;
            List<GameObject> list = new List<GameObject>();
            Subtree(root, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (wasLive)
                    {
                        if (b == null || IsLive(go)) continue;
                        Deactivate(b);
                        StopCoroutines(b, co => true);
                    }
                    else if (IsLive(go) && Object.Alive(c)) Activate(c);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            sDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>Destroys now: OnDisable and OnDestroy of the scripts, children with their parent.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                if (go.transform.mParent != null) go.transform.mParent.mChildren.Remove(go.transform);
                List<GameObject> list = new List<GameObject>();
                Subtree(go, list);
                foreach (GameObject g in list)
                    foreach (Component c in g.mComponents.ToArray()) { MonoBehaviour b = c as MonoBehaviour; if (b != null) Deactivate(b); }
                foreach (GameObject g in list)
                {
                    Objects.Remove(g);
                    foreach (Component c in g.mComponents.ToArray()) DestroyComponent(c);
                    g.mComponents.Clear();
                    g.mDestroyed = true;
                }
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null) Deactivate(b);
                comp.gameObject.mComponents.Remove(comp);
                DestroyComponent(comp);
            }
            else obj.mDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.mAwoken) Call(b, "OnDestroy");
                StopCoroutines(b, co => true);
                CancelInvokes(b, null);
            }
            c.mDestroyed = true;
        }

        internal static void EndOfFrame()
        {
            float now = Time.time;
            List<KeyValuePair<Object, float>> due = sDestroys.FindAll(d => d.Value <= now);
            sDestroys.RemoveAll(d => d.Value <= now);
            foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
            SceneManagement.SceneManager.LoadPending();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!IsLive(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (Object.Alive(owner) ? owner.name : "null") + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { mOwner = owner, mRoot = routine, mMethodName = methodName };
            co.mStack.Push(routine);
            sCoroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.mDone)
            {
                IEnumerator top = co.mStack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.mDone = co.mFailed = true; return; }
                if (co.mDone) return;
                if (!more)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0) co.mDone = true;
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.mStack.Push(nested); continue; }
                co.mReady = null;
                if (y is WaitForSeconds) { co.mWait = WaitTime; co.mUntil = Time.time + ((WaitForSeconds)y).mSeconds; }
                else if (y is WaitForEndOfFrame) co.mWait = WaitEndOfFrame;
                else if (y is Coroutine) { Coroutine other = (Coroutine)y; co.mWait = WaitDone; co.mReady = () => other.mDone && !other.mFailed; }
                else if (y is AsyncOperation) { AsyncOperation op = (AsyncOperation)y; co.mWait = WaitDone; co.mReady = () => op.isDone; }
                else if (y is WWW) { WWW w = (WWW)y; co.mWait = WaitDone; co.mReady = () => w.isDone; }
                else co.mWait = WaitFrame;
                co.mFrame = Time.frameCount;
                return;
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.mDone || (co.mWait == WaitEndOfFrame) != endOfFrame) continue;
                if (!IsLive(co.mOwner)) { co.mDone = true; continue; }
                // A WaitTime coroutine has no mFrame check, so one that yields WaitForSeconds(0)
                // during Update has mUntil equal to Time.time and resumes in the same frame's
                // RunCoroutines(false) pass. In Unity, a WaitForSeconds resumes no earlier than
                // the next frame.
                bool ready = co.mWait == WaitEndOfFrame ? true
                    : co.mWait == WaitTime ? Time.time >= co.mUntil
                    : co.mFrame < Time.frameCount && (co.mWait == WaitFrame || co.mReady());
                if (ready) Step(co);
            }
            sCoroutines.RemoveAll(co => co.mDone);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in sCoroutines) if (co.mOwner == (object)owner && which(co)) co.mDone = true;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float rate)
        {
            sInvokes.Add(new InvokeEntry { Owner = owner, Name = name, Time = Time.time + delay, Rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (InvokeEntry e in sInvokes) if (e.Owner == (object)owner && (name == null || e.Name == name)) e.Cancelled = true;
        }

        /// <summary>Each due invoke runs (at most once a frame); a repeating one is then due again rate seconds later.</summary>
        internal static void RunInvokes()
        {
            foreach (InvokeEntry e in sInvokes.ToArray())
            {
                if (e.Cancelled || !Object.Alive(e.Owner)) { e.Cancelled = true; continue; }
                if (Time.time < e.Time || !IsLive(e.Owner)) continue;
                if (e.Rate > 0) e.Time += e.Rate; else e.Cancelled = true;
                MethodInfo m = FindMethod(e.Owner.GetType(), e.Name, 0);
                if (m != null) Invoke(e.Owner, m, null);
                else Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
            }
            sInvokes.RemoveAll(e => e.Cancelled);
        }
    }
}
