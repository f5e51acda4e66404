/*
 * Base for modal popup boxes. On open it makes the blur texture clickable, fills it with a blurred
 * snapshot of the UI camera, and plays a short scale bump with a fade-in. Only when that sequence
 * ends does a click on the background call OnBlurClick and close the box. Closing removes that
 * handler, plays the bump again, then deactivates the object and calls mOnPopupBoxClosed unless
 * the box was reopened in the meantime.
 */
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.UI
{
	public abstract class UIPopupBoxBase : UIObject 
	{
		public delegate void VoidDelegate();

		public GameObject eventMask;
		public UITexture blurTexture;
		/// <summary>
		/// Called after the close animation ends, and only if the box was not reopened during it.
		/// </summary>
		protected VoidDelegate mOnPopupBoxClosed;

		/// <summary>
		/// Read by the close callback, so an open started during the close animation keeps the box
		/// visible.
		/// </summary>
		protected bool mIsOpen;
		protected UISimpleButton mBlurBackgroundSimpleButton;
		/// <summary>
		/// Snapshot of the blurred frame; the old one is destroyed before each capture so repeated
		/// opens do not pile up textures.
		/// </summary>
		private Texture2D mBlurCopy;

		protected virtual void TweenOnOpen()
		{
			NGUITools.AddWidgetCollider (blurTexture.gameObject);

			mBlurBackgroundSimpleButton = NGUITools.AddMissingComponent<UISimpleButton>(blurTexture.gameObject);
			// Listeners are cleared here and added only in the sequence callback, so background
			// clicks do nothing during the 0.24 s open animation.
			mBlurBackgroundSimpleButton.onClick.Clear();

			mIsOpen = true;

			if (eventMask != null)
			{
				eventMask.SetActive (true);
			}

			Blur ();

			this.cycle = UICycle.OnOpenAnimation;
			this.transform.localScale = Vector3.one;
			Sequence seq = DOTween.Sequence ();
			// Scale runs 1 to 1.05 in 0.12 s and back to 1 in 0.12 s, the same 0.24 s as the alpha
			// fade below.
			seq.Append (this.transform.DOScale (1.05f, 0.12f).SetEase (Ease.OutSine));
			seq.Append (this.transform.DOScale (1f, 0.12f).SetEase (Ease.OutCubic));
			seq.AppendCallback (() =>
				{
					if (eventMask != null)
					{
						eventMask.SetActive (false);
					}

					mBlurBackgroundSimpleButton.onClick.Add(new EventDelegate(OnBlurClick));

					this.cycle = UICycle.Openned;
				});

			UIPanel panel = this.GetComponent<UIPanel> ();
			panel.alpha = 0;
			DOTween.To ((value) =>
				{
					panel.alpha = value;
				}, 0, 1, 0.24f).SetEase(Ease.OutCubic);
		}

		protected virtual void TweenOnClose()
		{
			if (mBlurBackgroundSimpleButton != null)
			{
				mBlurBackgroundSimpleButton.onClick.Clear();
			}

			mIsOpen = false;

			if (eventMask != null)
			{
				eventMask.SetActive (true);
			}

			this.cycle = UICycle.OnOpenAnimation;
			this.transform.localScale = Vector3.one;
			Sequence seq = DOTween.Sequence ();
			seq.Append (this.transform.DOScale (1.05f, 0.12f).SetEase (Ease.InSine));
			seq.Append (this.transform.DOScale (1f, 0.12f).SetEase (Ease.InCubic));
			seq.AppendCallback (() =>
				{
					// If TweenOnOpen ran during this animation, mIsOpen is true again and the box
					// stays active.
					if (!mIsOpen)
					{
						if (eventMask != null)
						{
							eventMask.SetActive (false);
						}

						this.gameObject.SetActive (false);
						if (mOnPopupBoxClosed != null)
							mOnPopupBoxClosed ();
					}

					this.cycle = UICycle.OnOpenAnimationFinished;
				});
		}

		private void Blur()
		{
			UIMgr.Instance.BlurScene ();
			if (UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
			{
				UIMgr.Instance.blurBackgroundTexture.color = Color.white;
			}

			if (blurTexture.gameObject.activeSelf)
			{
				blurTexture.color = Color.white;
			}

			RenderTexture blurredTexture = XMobileBlur.BlurTexture (UIMgr.Instance.MainUICamera);
			if (mBlurCopy != null)
			{
				Destroy(mBlurCopy);
			}
			Texture2D copy2D = new Texture2D(blurredTexture.width, blurredTexture.height, TextureFormat.ARGB32, blurredTexture.useMipMap);
			mBlurCopy = copy2D;
			RenderTexture.active = blurredTexture;
			// ReadPixels copies from RenderTexture.active into the Texture2D, and Apply uploads
			// the copy so the UITexture can draw it.
			copy2D.ReadPixels(new Rect(0, 0, blurredTexture.width, blurredTexture.height), 0, 0);
			copy2D.Apply();
			blurTexture.mainTexture = copy2D;
			UIMgr.Instance.DismissBlurScene ();

			// 80/255 is about 0.31, so both backgrounds are tinted to roughly a third of their
			// brightness after capture.
			const float colorIntensity = 80 / 255.0f;
			if (UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
			{
				UIMgr.Instance.blurBackgroundTexture.color = new Color(colorIntensity, colorIntensity, colorIntensity, 1);
			}

			if (blurTexture.gameObject.activeSelf)
			{
				blurTexture.color = new Color(colorIntensity, colorIntensity, colorIntensity, 1);
			}
		}

		protected virtual void OnBlurClick()
		{
			TweenOnClose ();
		}
	}
}
