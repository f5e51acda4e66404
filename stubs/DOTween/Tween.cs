// Stand-in for DOTween: tweens and sequences, driven by engine time from DOTween's frame driver
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object mId;
        internal object mTarget;
        internal float mDelay;
        internal float mDelayElapsed;
        internal float mElapsed;
        internal int mLoops = 1;
        internal LoopType mLoopType = LoopType.Restart;
        internal bool mAutoKill = true;
        internal bool mKilled;
        internal bool mComplete;
        internal bool mStarted;
        internal bool mSequenced;
        internal TweenCallback mOnComplete;
        internal TweenCallback mOnUpdate;

        /// <summary>Length of one loop in seconds.</summary>
        internal abstract float Duration { get; }
        /// <summary>Called once, when the tween first plays after its delay.</summary>
        internal virtual void Startup() { }
        /// <summary>Shows the tween at a time within one loop.</summary>
        internal abstract void ApplyTime(float loopTime);
        /// <summary>Puts the tween back at its start (used by Restart).</summary>
        internal abstract void Rewind();

        internal float FullDuration
        {
            get { return mLoops < 0 ? float.PositiveInfinity : Duration * mLoops; }
        }

        internal bool Matches(object targetOrId)
        {
            return targetOrId != null && (Equals(targetOrId, mId) || ReferenceEquals(targetOrId, mTarget));
        }

        internal void Advance(float deltaTime)
        {
            if (mKilled || mComplete)
            {
                return;
            }
            UnityEngine.Object unityTarget = mTarget as UnityEngine.Object;
            if ((object)unityTarget != null && unityTarget == null)
            {
                Kill(false);   // the target was destroyed
                return;
            }
            if (mDelayElapsed < mDelay)
            {
                mDelayElapsed += deltaTime;
                if (mDelayElapsed < mDelay)
                {
                    return;
                }
                deltaTime = mDelayElapsed - mDelay;
                mDelayElapsed = mDelay;
            }
            GotoElapsed(mElapsed + deltaTime);
        }

        /// <summary>Drives a tween placed in a sequence, at a time since its insertion point.</summary>
        internal void GotoSequenced(float localTime)
        {
            float t = localTime - mDelay;
            if (mKilled || mComplete || t < 0f)
            {
                return;
            }
            GotoElapsed(Math.Min(t, FullDuration));
        }

        internal void GotoElapsed(float elapsed)
        {
            if (!mStarted)
            {
                mStarted = true;
                Startup();
            }
            mElapsed = elapsed;
            float d = Duration;
            bool done = mLoops > 0 && mElapsed >= d * mLoops;
            int loopIndex = 0;
            float loopTime = 0f;
            if (done)
            {
                loopIndex = mLoops - 1;
                loopTime = d;
            }
            else if (d > 0f)
            {
                loopIndex = (int)(mElapsed / d);
                loopTime = mElapsed - loopIndex * d;
            }
            if (mLoopType == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                loopTime = d - loopTime;
            }
            ApplyTime(loopTime);
            if (mOnUpdate != null)
            {
                mOnUpdate();
            }
            if (done && !mComplete)
            {
                mComplete = true;
                if (mOnComplete != null)
                {
                    mOnComplete();
                }
                if (mAutoKill && !mSequenced)
                {
                    Kill(false);
                }
            }
        }

        internal void DoRestart(bool includeDelay)
        {
            if (mKilled)
            {
                return;
            }
            if (mStarted)
            {
                Rewind();
            }
            mElapsed = 0f;
            mComplete = false;
            if (includeDelay)
            {
                mDelayElapsed = 0f;
            }
        }

        public void Complete()
        {
            if (mKilled || mComplete)
            {
                return;
            }
            if (mLoops < 0)
            {
                // An endless tween completes at the end of the loop it is in.
                mLoops = Duration > 0f ? (int)(mElapsed / Duration) + 1 : 1;
            }
            mDelayElapsed = mDelay;
            GotoElapsed(FullDuration);
        }

        internal void Kill(bool complete = false)
        {
            if (mKilled)
            {
                return;
            }
            if (complete)
            {
                Complete();
            }
            mKilled = true;
            OnKill();
        }

        internal virtual void OnKill() { }

        public bool IsComplete()
        {
            return mComplete;
        }

        /// <summary>
        /// This stub has no pausing, so IsPlaying only means not killed and not complete, whereas
        /// in DOTween a paused tween is not playing either.
        /// </summary>
        public bool IsPlaying()
        {
            return !mKilled && !mComplete;
        }
    }

    public abstract class Tweener : Tween
    {
        internal float mDuration;
        internal Ease mEase = Ease.OutQuad;
        internal AnimationCurve mEaseCurve;
        internal bool mRelative;

        internal override float Duration
        {
            get { return mDuration; }
        }

        internal override void ApplyTime(float loopTime)
        {
            float t = mDuration > 0f ? loopTime / mDuration : 1f;
            Apply(mEaseCurve != null ? mEaseCurve.Evaluate(t) : EaseCurves.Evaluate(mEase, t));
        }

        internal override void Rewind()
        {
            Apply(0f);
        }

        /// <summary>Shows the tween at an eased position (0 = start, 1 = end).</summary>
        internal abstract void Apply(float easedPosition);

        /// <summary>Makes the given end value the start and the current value the end.</summary>
        internal abstract void MakeFrom();
    }

    /// <summary>A tween of one value from the getter's value at start-up to an end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Core.DOGetter<T> mGetter;
        private readonly Core.DOSetter<T> mSetter;
        private readonly Func<T, T, float, T> mLerp;
        private readonly Func<T, T, T> mAdd;
        private T mStart;
        private T mEnd;
        private bool mStartFixed;

        /// <summary>Adjusts the end value at start-up from the start value (shortest rotation).</summary>
        internal Func<T, T, T> mAdjustEnd;

        internal ValueTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            mGetter = getter;
            mSetter = setter;
            mEnd = endValue;
            mDuration = duration;
            mLerp = lerp;
            mAdd = add;
        }

        /// <summary>A tween with a fixed start value (no getter).</summary>
        internal ValueTweener(Core.DOSetter<T> setter, T startValue, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
            : this(null, setter, endValue, duration, lerp, add)
        {
            mStart = startValue;
            mStartFixed = true;
        }

        internal override void Startup()
        {
            if (mStartFixed)
            {
                return;
            }
            mStart = mGetter();
            if (mRelative)
            {
                mEnd = mAdd(mStart, mEnd);
            }
            else if (mAdjustEnd != null)
            {
                mEnd = mAdjustEnd(mStart, mEnd);
            }
        }

        internal override void Apply(float easedPosition)
        {
            mSetter(mLerp(mStart, mEnd, easedPosition));
        }

        internal override void MakeFrom()
        {
            if (mStartFixed || mGetter == null)
            {
                return;
            }
            T current = mGetter();
            T from = mRelative ? mAdd(current, mEnd) : mEnd;
            mStart = from;
            mEnd = current;
            mStartFixed = true;
            mSetter(from);
        }
    }

    /// <summary>A shake: random offsets around the value at start-up, back to it at the end.</summary>
    internal sealed class ShakeTweener : Tweener
    {
        private readonly Func<Vector3> mGetOrigin;
        private readonly Action<Vector3, Vector3> mSetOffset;
        private readonly Vector3 mStrength;
        private readonly int mShakes;
        private readonly bool mFadeOut;
        private readonly System.Random mRandom = new System.Random();
        private Vector3 mOrigin;
        private Vector3[] mPoints;

        internal ShakeTweener(Func<Vector3> getOrigin, Action<Vector3, Vector3> setOffset, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            mGetOrigin = getOrigin;
            mSetOffset = setOffset;
            mDuration = duration;
            mStrength = strength;
            mShakes = Math.Max(1, (int)(vibrato * duration));
            mFadeOut = fadeOut;
        }

        internal override void Startup()
        {
            mOrigin = mGetOrigin();
            mPoints = new Vector3[mShakes + 1];
            for (int i = 1; i < mShakes; ++i)
            {
                mPoints[i] = new Vector3(mStrength.x * Next(), mStrength.y * Next(), mStrength.z * Next());
            }
            // The first and last points are the origin itself.
        }

        private float Next()
        {
            return (float)(mRandom.NextDouble() * 2.0 - 1.0);
        }

        internal override void Apply(float easedPosition)
        {
            float p = Math.Max(0f, Math.Min(1f, easedPosition)) * mShakes;
            int i = Math.Min((int)p, mShakes - 1);
            float f = p - i;
            Vector3 offset = mPoints[i] + (mPoints[i + 1] - mPoints[i]) * f;
            if (mFadeOut)
            {
                offset = offset * (1f - easedPosition);
            }
            mSetOffset(mOrigin, offset);
        }

        internal override void MakeFrom()
        {
        }
    }

    /// <summary>
    /// A Sequence has no ease of its own here and passes time to its items linearly, unlike
    /// DOTween, where SetEase can ease a whole sequence.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }

        private readonly List<Item> mItems = new List<Item>();
        private float mEnd;
        private float mLastStart;

        internal Sequence()
        {
        }

        internal override float Duration
        {
            get { return mEnd; }
        }

        private Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            Item item = new Item { At = at, Tween = tween, Callback = callback };
            int index = mItems.Count;
            while (index > 0 && mItems[index - 1].At > at)
            {
                --index;
            }
            mItems.Insert(index, item);
            mLastStart = at;
            if (tween != null)
            {
                tween.mSequenced = true;
                float span = tween.mDelay + (tween.mLoops < 0 ? tween.Duration : tween.FullDuration);
                mEnd = Math.Max(mEnd, at + span);
            }
            mEnd = Math.Max(mEnd, at);
            return this;
        }

        public Sequence Append(Tween t)
        {
            return Add(mEnd, t, null);
        }

        public Sequence Join(Tween t)
        {
            return Add(mLastStart, t, null);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            return Add(atPosition, t, null);
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return Add(mEnd, null, callback);
        }

        public Sequence AppendInterval(float interval)
        {
            mLastStart = mEnd;
            mEnd += interval;
            return this;
        }

        internal override void ApplyTime(float loopTime)
        {
            for (int i = 0; i < mItems.Count; ++i)
            {
                Item item = mItems[i];
                if (loopTime < item.At)
                {
                    continue;
                }
                // Once a nested tween is complete, GotoSequenced ignores it, so when the sequence
                // loops or yoyos its nested tweens are neither replayed nor run backwards, unlike
                // DOTween, which replays them on every loop.
                if (item.Tween != null)
                {
                    item.Tween.GotoSequenced(loopTime - item.At);
                }
                else if (!item.Fired)
                {
                    // A callback fires once per play, because Fired is reset only by Rewind,
                    // unlike DOTween, which fires sequence callbacks on every loop.
                    item.Fired = true;
                    if (item.Callback != null)
                    {
                        item.Callback();
                    }
                }
            }
        }

        internal override void Rewind()
        {
            for (int i = mItems.Count - 1; i >= 0; --i)
            {
                Item item = mItems[i];
                item.Fired = false;
                if (item.Tween != null && !item.Tween.mKilled)
                {
                    item.Tween.DoRestart(true);
                }
            }
        }

        internal override void OnKill()
        {
            foreach (Item item in mItems)
            {
                if (item.Tween != null)
                {
                    item.Tween.Kill(false);
                }
            }
        }
    }

    /// <summary>As DOTween's own: Kill on a null tween does nothing.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.Kill(complete);
            }
        }
    }
}
