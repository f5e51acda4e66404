// Stand-in for the Unity engine: Animator (parameters kept, no clip is played but its events are sent), AnimationCurve and Keyframe
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();
        string mState = "";

        /// <summary>The events of the clips that a parameter starts, as the art holds them, "PARAMETER SECONDS METHOD"
        /// joined by ';': the METHOD is sent to the object's scripts SECONDS after a trigger or a bool set true, or, for
        /// the parameter "OnEnable" (the default clip), after the animator comes live.</summary>
        public string clipEvents = "";

        public bool applyRootMotion { get; set; }
        public void SetTrigger(string name) { mParameters[name] = true; Play(name, true); }
        public void ResetTrigger(string name) { mParameters.Remove(name); }
        public void SetBool(string name, bool value) { mParameters[name] = value; Play(name, value); }

        internal void Play(string parameter, bool started)
        {
            if (!started || !Engine.IsLive(this)) return;
            foreach (string e in clipEvents.Split(';'))
            {
                string[] parts = e.Trim().Split(' ');
                if (parts[0] != parameter) continue;
                AnimationEventPlayer player = GetComponent<AnimationEventPlayer>() ?? gameObject.AddComponent<AnimationEventPlayer>();
                player.StartCoroutine(player.Send(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), parts[2]));
            }
        }
        public void SetInteger(string name, int value) { mParameters[name] = value; }
        public void Play(string stateName) { mState = stateName; }
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { mName = mState }; }
    }

    /// <summary>Sends an animator's clip events in engine time.</summary>
    internal sealed class AnimationEventPlayer : MonoBehaviour
    {
        internal IEnumerator Send(float seconds, string method)
        {
            yield return new WaitForSeconds(seconds);
            gameObject.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string mName;
        /// <summary>True for the state last given to Animator.Play (with or without its layer prefix).</summary>
        public bool IsName(string name) { return mName != null && (mName == name || name.EndsWith("." + mName) || mName.EndsWith("." + name)); }
    }

    public struct Keyframe
    {
        internal float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] mKeys;
        public AnimationCurve(params Keyframe[] keys) { mKeys = keys; }

        /// <summary>The curve's value at time (keys joined smoothly with flat tangents, constant outside them).</summary>
        public float Evaluate(float time)
        {
            if (mKeys.Length == 0) return 0f;
            if (time <= mKeys[0].time) return mKeys[0].value;
            for (int i = 1; i < mKeys.Length; i++)
            {
                Keyframe a = mKeys[i - 1], b = mKeys[i];
                if (time > b.time) continue;
                float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                return a.value + (b.value - a.value) * t * t * (3f - 2f * t);
            }
            return mKeys[mKeys.Length - 1].value;
        }
    }
}
