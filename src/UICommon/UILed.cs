/*
 * Animates a pooled floating text label that rises, holds and fades out, optionally tracking a
 * world-space target, and pushes earlier labels upward when they overlap. Callers set content and
 * style, choose a tween type with four timing values, and call StartTween; only the
 * fade-and-move-without-overlap type builds a DOTween sequence. On each update of the rise,
 * LabelSetPosition compares this label with the previous entry in the shared list from
 * UIBlackBoard and walks the chain of topUILed links, restacking labels and cutting short any that
 * are pushed past the rise height. When the sequence ends, OnAnimateCompleted hides the label,
 * returns it to FloatLabelPool and removes it from the shared list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using DG.Tweening;
using Telnenex.SailCraft.Game.Other;


namespace Telnenex.SailCraft.UICommon
{
    public class UILed : MonoBehaviour
    {

        public enum EnumTweenType
        {
            eTweenNone,
            eTweenAutoDismiss,
            eTweenFadeAndMoveWithoutOverLap,
            eTweenFadeAndMove
        }

        /// <summary>
        /// Time.frameCount at the last StartTween call.
        /// </summary>
        public int frame = 0;
        private EnumTweenType tweenType = EnumTweenType.eTweenNone;
        private float[] mArgs = null;
        private Transform mFollowTarget;
        /// <summary>
        /// The label's local y offset from the follow target at tween start, kept so that each
        /// frame the rise is added on top of the target's current position.
        /// </summary>
        private float mStartTweenLocalYRelativeToFollowTarget = 0;
        private Vector3 mFollowTargetUIPosition;

        public UILabel mLabel = null;

        //Link char for collision detecting
        public UILed topUILed = null;
        public UILed bottomUILed = null;

        public UISprite spriteBg;

        public Sequence tweenSequence;

        /// <summary>
        /// Set once this label has been cut short by an overlap push, so later frames do not
        /// restart its fade.
        /// </summary>
        private bool inFadingOutTween = false;
        /// <summary>
        /// Set when a follow-target rise finishes; Update then keeps tracking the target
        /// horizontally.
        /// </summary>
        private bool moveOver = false;

        /// <summary>
        /// Timing in seconds and rise height in local units, taken from the arguments to
        /// SetTweenType.
        /// </summary>
        private float fadeAndMoveToDstDuration = 0f;
        private float keepingDuration = 0f;
        private float fadeOutDuration = 0f;
        private float moveHight = 0f;

        List<UILed> GetLedList()
        {
            return UIBlackBoard.Instance.GetUILedList();
        }

        /// <summary>
        /// Switches the label to a gradient with a double outline: the caller's colours fill both
        /// gradient ends and both effect colours. ResetLabelStyle turns the gradient off and goes
        /// back to a plain shadow.
        /// </summary>
        public void SetLabelStyle(Color topColor, Color bottomColor, Color effectShadowColor, Color effectOutline2Color)
        {
            this.mLabel.applyGradient = true;

            this.mLabel.effectStyle = UILabel.Effect.Outline8;
            this.mLabel.effectDistance = new Vector2(2001f, 2005f);

            this.mLabel.gradientTop = topColor;
            this.mLabel.gradientBottom = bottomColor;
            this.mLabel.effectColor = effectShadowColor;
            this.mLabel.effect2Color = effectOutline2Color;
        }

        public void ResetLabelStyle()
        {
            this.mLabel.applyGradient = false;

            this.mLabel.effectStyle = UILabel.Effect.Shadow;
            this.mLabel.effectDistance = new Vector2(2f, 2f);
        }

        /// <summary>
        /// Resets the style first so that a gradient from an earlier use does not carry over, then
        /// sets colour-wrapped text at a world position. The effect argument replaces the shadow
        /// that ResetLabelStyle applied.
        /// </summary>
        public void SetContent(string text, Color color, Vector3 pos,
                               int fontSize, UILabel.Effect effect, bool displayBg = false)
        {
            ResetLabelStyle();
            this.mLabel.text = WrapTextWithColorBBCode(text, color);
            this.mLabel.transform.position = pos;

            this.mLabel.effectStyle = effect;
            this.mLabel.fontSize = fontSize;

            if (displayBg)
                this.spriteBg.gameObject.SetActive(true);
            else
                this.spriteBg.gameObject.SetActive(false);
        }

        /// <summary>
        /// Wraps text in NGUI colour tags, so pure red gives [FF0000]text[-] and alpha is dropped.
        /// If the text already holds a closing [-] tag, the outer colour is forced to white.
        /// </summary>
        private string WrapTextWithColorBBCode(string text, Color color)
        {
            Color32 color32 = color;

            if (text.Contains("[-]"))
            {
                color32 = Color.white;
            }

            string hex = color32.r.ToString("X2");
            string hex1 = color32.g.ToString("X2");
            string hex2 = color32.b.ToString("X2");

            string colorHexText = string.Format("{0}{1}{2}", hex, hex1, hex2);
            string str = string.Format("[{0}]{1}[-]", colorHexText, text);

            return str;
        }

        /// <summary>
        /// args needs at least four values, in order: rise and fade-in duration, hold duration,
        /// fade-out duration and rise height; with fewer, the indexing throws. The label stays
        /// hidden until StartTween.
        /// </summary>
        public void SetTweenType(EnumTweenType eType, params float[] args)
        {
            tweenType = eType;

            mArgs = args;

            fadeAndMoveToDstDuration = mArgs[0];
            keepingDuration = mArgs[1];
            fadeOutDuration = mArgs[2];
            moveHight = mArgs[3];

            //hide first
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// A playing sequence is killed without completing it, so its OnAnimateCompleted does not
        /// run and despawn a label that is being reused.
        /// </summary>
        public void StartTween()
        {
            if (tweenSequence != null && tweenSequence.IsPlaying())
            {
                tweenSequence.Kill();
            }

            ResetAllStatus();

            this.gameObject.SetActive(true);

            this.frame = Time.frameCount;

            this.mLabel.gameObject.SetActive(true);

            // Only eTweenFadeAndMoveWithoutOverLap animates; the other types leave the label shown
            // without starting a sequence.
            switch (this.tweenType)
            {
                case EnumTweenType.eTweenNone:
                    break;
                case EnumTweenType.eTweenAutoDismiss:
                    break;
                case EnumTweenType.eTweenFadeAndMoveWithoutOverLap:
                    TweenFadeAndMoveWithOutOverLop(this.mLabel);
                    break;
                case EnumTweenType.eTweenFadeAndMove:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Kill(true) completes the sequence before killing it, so its OnComplete runs and the
        /// label is despawned at once.
        /// </summary>
        public void CompleteTweenAnimation()
        {
            if (tweenSequence != null && tweenSequence.IsPlaying())
            {
                tweenSequence.Kill(true);
            }
        }

        /// <summary>
        /// Returns the label to its idle state: hidden, emptied, back in the pool and out of the
        /// shared list, with its links and follow target cleared.
        /// </summary>
        void OnAnimateCompleted()
        {
            this.gameObject.SetActive(false);
            this.mLabel.transform.localPosition = Vector3.zero;
            this.mLabel.text = string.Empty;
            FloatLabelPool.DespawnFloatLabel(transform);

            GetLedList().Remove(this);

            //Restore Data
            ResetAllStatus();

            mFollowTarget = null;
        }

        void ResetAllStatus()
        {
            moveOver = false;
            inFadingOutTween = false;

            bottomUILed = null;
            topUILed = null;
        }

        /// <summary>
        /// Builds the sequence: fade-in joined with the rise, then a hold, then fade-out. Its
        /// length is the sum of the three durations; 0.3 + 1.0 + 0.5 gives 1.8 seconds before
        /// OnAnimateCompleted runs.
        /// </summary>
        void TweenFadeAndMoveWithOutOverLop(UILabel label)
        {
            label.alpha = 1f;

            Tweener tweenMoveY = null;
            if (mFollowTarget != null)
            {
                // With a target, the label's local offset from the target is recorded once.
                // DOTween then drives a plain float from 0 to moveHight through TweenLocalY, which
                // reads the target position again each frame, so the label rises while following
                // it.
                UIUtils.WorldPosition2UIPosition(mFollowTarget.transform.position, out mFollowTargetUIPosition);

                //recorded initial local Y
                Vector3 pos = this.transform.parent.InverseTransformPoint(mFollowTargetUIPosition);

                mStartTweenLocalYRelativeToFollowTarget = this.transform.localPosition.y - pos.y;

                tweenMoveY = DOTween.To(this.TweenLocalY, 0, moveHight, fadeAndMoveToDstDuration)
                             .OnUpdate(LabelSetPosition)
                             .OnComplete(OnMoveComplete);
            }
            else
            {
                // Without a target, the label child itself moves up by moveHight from wherever it
                // is.
                tweenMoveY = label.transform.DOLocalMove(new Vector3(0, moveHight, 0), fadeAndMoveToDstDuration, false)
                                   .SetRelative()
                                    .OnUpdate(LabelSetPosition);
            }

            //fade in
            Tweener fadeInTween = DOTween.To(() => label.alpha, x => label.alpha = x, 1f, fadeAndMoveToDstDuration);

            //fade out
            Tweener fadeOutTween = DOTween.To(() => label.alpha, x => label.alpha = x, 0f, fadeOutDuration);

            tweenSequence = DOTween.Sequence();

            //fade and move
            tweenSequence.Append(fadeInTween);

            // Join makes the rise run alongside the fade-in rather than after it.
            tweenSequence.Join(tweenMoveY);

            tweenSequence.AppendInterval(keepingDuration);

            tweenSequence.Append(fadeOutTween);

            tweenSequence.OnComplete(OnAnimateCompleted);

            tweenSequence.SetAutoKill(true);
        }

        public void SetFollowTarget(Transform followTarget)
        {
            mFollowTarget = followTarget;
        }

        /// <summary>
        /// Places the label at the target's current UI position, converted into the parent's local
        /// space, plus the start offset and the tween's progress. A target at local y 100, offset
        /// 20 and progress 30 give y 150.
        /// </summary>
        void TweenLocalY(float localY)
        {
            UIUtils.WorldPosition2UIPosition(mFollowTarget.transform.position, out mFollowTargetUIPosition);

            Vector3 pos = this.transform.parent.InverseTransformPoint(mFollowTargetUIPosition);

            this.transform.localPosition = new Vector3(pos.x, pos.y + mStartTweenLocalYRelativeToFollowTarget + localY, this.transform.localPosition.z);
        }

        /// <summary>
        /// Runs on every rise update. When this label's top (its y plus its height) reaches the
        /// previous list entry's y, the two are linked. It then walks up the topUILed chain and
        /// moves each label above to sit one label height over the one below it.
        /// </summary>
        void LabelSetPosition()
        {
            if (GetLedList().Count > 1)
            {
                int index = GetLedList().IndexOf(this);

                if (index > 0)
                {
                    //the top label of index-1 conflict with idned label
                    if (this.mLabel.transform.localPosition.y + mLabel.height >= GetLedList()[index - 1].transform.localPosition.y)
                    {
                        topUILed = GetLedList()[index - 1];
                        GetLedList()[index - 1].bottomUILed = this;
                    }
                }

                UILed head;
                head = this;

                //try to use the conflicated char by means of "positon_y"
                while (head.topUILed != null)
                {
                    // Only labels whose x matches exactly are restacked; the others are passed
                    // over and the walk continues upward.
                    if (Mathf.Abs(head.topUILed.transform.localPosition.x - head.transform.localPosition.x) == 0)
                    {
                        //conflict again for new char
                        head.topUILed.transform.localPosition = new Vector3(head.transform.localPosition.x,
                                                               head.transform.localPosition.y + head.mLabel.height,
                                                               head.topUILed.transform.localPosition.z);

                        // A pushed label that reaches moveHight is cut short only once. Its
                        // sequence is killed without completing, so OnAnimateCompleted is left to
                        // the fade-out sequence that LabelFadeOut builds. A head at y 40 with
                        // height 24 puts the label above at 64, and with moveHight 60 that label
                        // starts fading.
                        if (head.topUILed.transform.localPosition.y >= moveHight && !head.topUILed.inFadingOutTween)
                        {
                            head.topUILed.tweenSequence.Kill(false);

                            head.topUILed.LabelFadeOut();
                            head.topUILed.inFadingOutTween = true;
                        }
                    }

                    head = head.topUILed;
                }
            }
        }

        /// <summary>
        /// Replaces tweenSequence with a hold one second shorter than keepingDuration, then the
        /// normal fade-out, ending in OnAnimateCompleted.
        /// </summary>
        public void LabelFadeOut()
        {
            //fade out
            Tweener fadeOutTween = DOTween.To(() => this.mLabel.alpha, x => this.mLabel.alpha = x, 0f, fadeOutDuration);

            tweenSequence = DOTween.Sequence();

            tweenSequence.AppendInterval(keepingDuration - 1);

            tweenSequence.Append(fadeOutTween);

            tweenSequence.OnComplete(OnAnimateCompleted);

            tweenSequence.SetAutoKill(true);
        }

        void OnMoveComplete()
        {
            moveOver = true;
        }

        /// <summary>
        /// moveOver is only set by the rise tween built when a follow target exists. After the
        /// rise, only x keeps following the target and y stays where the rise ended.
        /// </summary>
        void Update()
        {
            if (moveOver)
            {
                UIUtils.WorldPosition2UIPosition(mFollowTarget.transform.position, out mFollowTargetUIPosition);

                Vector3 pos = this.transform.parent.InverseTransformPoint(mFollowTargetUIPosition);

                this.transform.localPosition = new Vector3(pos.x, this.transform.localPosition.y, this.transform.localPosition.z);
            }
        }
    }
}
