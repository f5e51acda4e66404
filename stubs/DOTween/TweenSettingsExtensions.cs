// Stand-in for DOTween: the chained settings and callbacks of a tween
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Every setter hands back the tween it was given, but SetLoops, SetLoops with a type, SetId,
    /// SetAutoKill, SetDelay, OnComplete and OnUpdate throw on a null tween here, where DOTween
    /// returns a null tween untouched.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // Only a Tweener takes the ease in this stub, while DOTween also eases a Sequence.
            Tweener tweener = t as Tweener;
            if (tweener != null)
            {
                tweener.mEase = ease;
                tweener.mEaseCurve = null;
            }
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            Tweener tweener = t as Tweener;
            if (tweener != null)
            {
                tweener.mEaseCurve = animCurve;
            }
            return t;
        }

        /// <summary>loops -1 is endless.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // A count below -1 is stored as it is here, where DOTween turns it into -1.
            t.mLoops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.mLoopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.mId = id;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.mAutoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.mDelay = delay;
            return t;
        }

        /// <summary>The end value is added to the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            Tweener tweener = t as Tweener;
            if (tweener != null)
            {
                tweener.mRelative = true;
            }
            return t;
        }

        /// <summary>Tweens from the given end value back to the current one (set at once).</summary>
        public static Tweener From(this Tweener t)
        {
            t.MakeFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.mOnComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.mOnUpdate = action;
            return t;
        }
    }
}
