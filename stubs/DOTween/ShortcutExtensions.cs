// Stand-in for DOTween: the shortcut tweens on Transform, Camera and Material, and killing or completing a component's tweens
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Value<T>(object target, Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            ValueTweener<T> t = new ValueTweener<T>(getter, setter, endValue, duration, lerp, add);
            t.mTarget = target;
            return DOTween.Add(t);
        }

        private static Tweener Float(object target, Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
        {
            return Value(target, getter, setter, endValue, duration, Lerp.Float, Lerp.AddFloat);
        }

        private static Tweener Vector(object target, Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Value(target, getter, setter, endValue, duration, Lerp.Vector, Lerp.AddVector);
        }

        private static float Snap(float v, bool snapping)
        {
            return snapping ? (float)Math.Round(v) : v;
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(Snap(x, snapping), p.y, p.z);
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, Snap(y, snapping), p.z);
            }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                target.localScale = new Vector3(s.x, y, s.z);
            }, endValue, duration);
        }

        /// <summary>Rotates to the given world Euler angles the short way round.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            ValueTweener<Vector3> t = (ValueTweener<Vector3>)Vector(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration);
            t.mAdjustEnd = Lerp.ShortestAngles;
            return t;
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            ValueTweener<Vector3> t = (ValueTweener<Vector3>)Vector(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);
            t.mAdjustEnd = Lerp.ShortestAngles;
            return t;
        }

        /// <summary>LocalAxisAdd: turns by the given Euler angles about the local axes.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            // The mode argument is ignored, so this stub always turns by endValue about the local
            // axes from the rotation at start-up, unlike DOTween, which also honours Fast,
            // FastBeyond360 and WorldAxisAdd.
            Quaternion start = Quaternion.identity;
            return Vector(target, () =>
            {
                start = target.localRotation;
                return Vector3.zero;
            }, v => target.localRotation = start * Quaternion.Euler(v), endValue, duration);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            // The randomness argument is ignored in these shakes: every point is an independent
            // uniform offset within strength on each axis, unlike DOTween, which uses randomness
            // to vary each shake's direction.
            ShakeTweener t = new ShakeTweener(() => target.localPosition, (origin, offset) => target.localPosition = Snap(origin + offset, snapping), duration, strength, vibrato, fadeOut);
            t.mTarget = target;
            return DOTween.Add(t);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            Quaternion origin = Quaternion.identity;
            ShakeTweener t = new ShakeTweener(() =>
            {
                origin = target.localRotation;
                return Vector3.zero;
            }, (zero, offset) => target.localRotation = origin * Quaternion.Euler(offset), duration, strength, vibrato, fadeOut);
            t.mTarget = target;
            return DOTween.Add(t);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            Transform transform = target.transform;
            ShakeTweener t = new ShakeTweener(() => transform.localPosition, (origin, offset) => transform.localPosition = origin + offset, duration, strength, vibrato, fadeOut);
            t.mTarget = target;
            return DOTween.Add(t);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Value(target, () => target.color, c => target.color = c, endValue, duration, Lerp.Colour, Lerp.AddColour);
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return Value(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, Lerp.Colour, Lerp.AddColour);
        }

        public static void DOKill(this Component target, bool complete = false)
        {
            // This returns nothing, unlike DOTween's DOKill, which returns how many tweens it
            // killed.
            DOTween.Kill(target, complete);
        }

        public static void DOComplete(this Component target)
        {
            // This returns nothing, unlike DOTween's DOComplete, which returns how many tweens it
            // completed.
            DOTween.Complete(target);
        }
    }
}
