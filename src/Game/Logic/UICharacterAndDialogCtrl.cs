/*
 * Shows one shared overlay in which a character slides in and a text bubble appears, then waits
 * for a tap on the background to hand control back to the caller. Callers get it through Instance,
 * which builds it under the UI root on first use, and then call ShowCharacterAndDialog with a move
 * type, animation name, text and callback. That call stores the text and font choice in fields and
 * starts the character move through CharacterMgr. It also starts a delayed coroutine that places
 * the bubble and calls ShowText. OnBackgroundClick runs the stored callback, and Close hides every
 * part and clears the character.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Logic {
	public class UICharacterAndDialogCtrl : MonoBehaviour {
		private static UICharacterAndDialogCtrl instance = null;
		public UISprite spriteDialog;
		public Transform transformDialog;
		public UILabel labelContent;
		public UISprite spriteLeft;
		public UISprite spriteRight;
		public UIEventTrigger eventTrigger;
		private CharacterMgr mCharacter;
		string textContent;
		/// <summary>
		/// Set by ShowCharacterAndDialog; when true, both ShowText overloads draw the label at 1.5
		/// times the font size captured in Awake.
		/// </summary>
		bool maxTextFontSize;
		public const string ANIMATION_NAME_HAPPY = "happy";
		public const string ANIMATION_NAME_DISMAY = "dismay";
		public const string ANIMATION_NAME_IDLE = "idle";
		private ShowCharaterAndDialogCallBack mCallBack;
        /// <summary>
        /// Cleared at the start of every show and on Close, and set only by TypewriterEffectFinish.
        /// </summary>
        private bool mTypeWriterEffectFinished = false;
		/// <summary>
		/// Font size from the prefab, kept so the 1.5x scaling never compounds; 30 becomes 45, and
		/// 25 becomes 37 because the cast truncates 37.5.
		/// </summary>
		private int mLabelFontSize;

		public static bool IsActive() {
			return instance != null && instance.gameObject.activeSelf;
		}

		/// <summary>
		/// Loads the prefab from Resources, parents it to the UI root and resets its local
		/// position, rotation and scale so it sits at the root's origin at unit size.
		/// </summary>
		public static UICharacterAndDialogCtrl Instance {
			get {
				if (instance == null) {
					GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UICharacterAndDialog");
					GameObject go = GameObject.Instantiate(prefab);
					instance = go.GetComponent<UICharacterAndDialogCtrl>();
					Transform transform = go.transform;
					transform.parent = UIMgr.Instance.root;
					transform.localPosition = Vector3.zero;
					transform.localRotation = Quaternion.identity;
					transform.localScale = Vector3.one;
				}
				return instance;
			}
		}

		private void Awake() {
			mLabelFontSize = labelContent.fontSize;
		}

		/// <summary>
		/// Each activation moves the overlay onto the topmost UI layer with a depth from UIMgr,
		/// which OnDisable restores.
		/// </summary>
		void OnEnable() {
			NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
			UIMgr.Instance.SetLayerDepth(gameObject);
		}

		private void OnDisable() {
			UIMgr.Instance.RestoreLayerDepth(gameObject);
		}

		public enum EnumMoveType {
            FromLeftToRight = 1,
			FromRightToLeft = 2,
			CharacterAndDialogOnLeft = 3,
			CharacterAndDialogOnRight = 4,
			None = 5,
		}

		/// <summary>
		/// Hides the bubble, both side sprites and the label; Close calls it so the next show
		/// starts from a blank overlay.
		/// </summary>
		private void InitUI() {
			spriteDialog.gameObject.SetActive(false);
			spriteLeft.gameObject.SetActive(false);
			spriteRight.gameObject.SetActive(false);
			labelContent.gameObject.SetActive(false);
		}

		#region Move
		/// <summary>
		/// Slides the character from just outside the left edge (viewport x -0.2) to viewport x
		/// 0.2, both at viewport y -0.55, playing the given animation.
		/// </summary>
		private void CharacterFromLeftToRightMove(string animationName) {
			mCharacter.ShowGirl();
			mCharacter.CharacterMoveAnimation(CharacterOnScreenOutSideLeft(), CharacterOnScreenLeft(), mCharacter._girlTf,
				animationName);
		}
		private void CharacterFromRightToLeftMove(string animationName) {
			mCharacter.ShowGirl();
		}

		/// <summary>
		/// The half-second delay lets the character's slide get under way before the bubble and
		/// left sprite appear; the coroutine runs on this component, so deactivating the overlay
		/// before it fires stops it.
		/// </summary>
		IEnumerator DialogWaitSecondsOnLeft() {
			yield return new WaitForSeconds(0.5f);
			transformDialog.localPosition = DialogOnScreenLeft();
			spriteDialog.gameObject.SetActive(true);
			spriteLeft.gameObject.SetActive(true);
			ShowText();
		}
		IEnumerator DialogWaitSecondsOnRight(Vector3 dialogRightPos) {
			yield return new WaitForSeconds(0.5f);
			spriteDialog.transform.localPosition = dialogRightPos;
			spriteDialog.gameObject.SetActive(true);
			spriteRight.gameObject.SetActive(true);
			ShowText();
		}
        #endregion


        #region Character And Dialog


        /// <summary>
        /// 角色和对话框直接在指定位置显示
        /// </summary>
        private void CharacterAndDialogOnLeft(string animationName, Vector3 dialogLeftPos, Vector3 characterLeftPos) {
            // Places the bubble and character at once with no slide; animationName is assigned
            // before ShowGirl and PlayGirlAnimation so the requested clip is the one played.
            spriteDialog.transform.localPosition = dialogLeftPos;
            spriteLeft.gameObject.SetActive(true);
            spriteDialog.gameObject.SetActive(true);

            mCharacter.animationName = animationName;
            mCharacter.ShowGirl();
            mCharacter._girlTf.transform.localPosition = characterLeftPos;
            mCharacter.PlayGirlAnimation();
            ShowText();
        }

		/// <summary>
		/// 角色和对话框直接在指定位置显示
		/// </summary>
		private void CharacterAndDialogOnRiht(string animationName, Vector3 dialogRightPos, Vector3 characterRightPos) {
            spriteDialog.transform.localPosition = dialogRightPos;
            spriteRight.gameObject.SetActive(true);
            spriteDialog.gameObject.SetActive(true);
            mCharacter.animationName = animationName;
            mCharacter.ShowGirl();
            mCharacter._girlTf.transform.localPosition = characterRightPos;
            mCharacter.PlayGirlAnimation();
            ShowText();
        }
        #endregion

        /// <summary>
        /// Uses the text and font flag stored by ShowCharacterAndDialog. A label at least 140 units
        /// tall gets tighter bubble anchors (-12 bottom, 16 top) than a shorter one (-26, 30).
        /// </summary>
        public void ShowText() {
            mTypeWriterEffectFinished = false;
			if (labelContent.height >= 140) {
				spriteDialog.bottomAnchor.absolute = -12;
				spriteDialog.topAnchor.absolute = 16;
			} else {
				spriteDialog.bottomAnchor.absolute = -26;
				spriteDialog.topAnchor.absolute = 30;
			}
            labelContent.gameObject.SetActive(true);
            if (maxTextFontSize) {
                labelContent.fontSize = (int)(mLabelFontSize * 1.5f);
            } else {
                labelContent.fontSize = mLabelFontSize;
            }
            labelContent.text = textContent;
        }

        /// <summary>
        /// 只显示对话框
        /// </summary>
        public void ShowText(string content, ShowCharaterAndDialogCallBack callBack) {
            // Unlike the parameterless overload, this one leaves the bubble anchors and stored
            // text alone, but it replaces the callback that the next background click runs; the
            // font size follows the flag left by the last ShowCharacterAndDialog call.
            mTypeWriterEffectFinished = false;
            mCallBack = callBack;
            labelContent.gameObject.SetActive(true);
            if (maxTextFontSize) {
                labelContent.fontSize = (int)(mLabelFontSize * 1.5f);
            } else {
                labelContent.fontSize = mLabelFontSize;
            }
            labelContent.text = content;
        }

        /// <summary>
        /// Per-show state is reset before anything is shown, so a callback from an earlier show is
        /// replaced; the CharacterMgr is created only on first use.
        /// </summary>
        public void ShowCharacterAndDialog(EnumMoveType moveType, string animationName, string content, ShowCharaterAndDialogCallBack callBack, bool textFontSizeMax = false) {
            mTypeWriterEffectFinished = false;
            mCallBack = callBack;
            textContent = content;
            maxTextFontSize = textFontSizeMax;
            if (mCharacter == null) {
                mCharacter = new CharacterMgr();
            }
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }

            switch (moveType) {
                // The character starts sliding now, and the bubble and text follow 0.5 seconds
                // later from DialogWaitSecondsOnLeft.
                case EnumMoveType.FromLeftToRight:
                    CharacterFromLeftToRightMove(animationName);
                    StartCoroutine(DialogWaitSecondsOnLeft());
                    break;
                case EnumMoveType.FromRightToLeft:
                    break;
                case EnumMoveType.CharacterAndDialogOnLeft:
                    break;
                case EnumMoveType.CharacterAndDialogOnRight:
                    break;
                case EnumMoveType.None:
                    break;
                default:
                    break;
            }
            // The event trigger is switched on so that background taps can reach the caller;
            // DisableBackground switches it off again.
            EnableBackground();
        }

        #region Events

        /// <summary>
        /// 打字效结束
        /// </summary>
        private void TypewriterEffectFinish() {
            mTypeWriterEffectFinished = true;
        }

        public delegate void ShowCharaterAndDialogCallBack();

        /// <summary>
        /// A tap while DOTween is still moving the character's transform is dropped with no
        /// callback and no sound, so the caller cannot advance mid-slide. Otherwise the callback
        /// runs if one is set, and the selection sound plays either way.
        /// </summary>
        public void OnBackgroundClick() {
            if (mCallBack != null) {
                if (mCharacter != null && DOTween.IsTweening(mCharacter._girlTf.transform)) {
                    return;
                }
				mCallBack();
			}
			SoundManager.Instance.PlaySoundEffect("sfx_button_selected_once");
		}
        #endregion

        public void Close() {
            InitUI();
            mTypeWriterEffectFinished = false;
            gameObject.SetActive(false);
            // mCharacter is only set once ShowCharacterAndDialog has run.
            if (mCharacter != null) {
                mCharacter.Clear();
            }
        }

        public void DisableBackground() {
            this.eventTrigger.gameObject.SetActive(false);
        }

        public void EnableBackground() {
            this.eventTrigger.gameObject.SetActive(true);
        }

        /// <summary>
        /// Converts a viewport point at the character camera's near clip plane to world space and
        /// zeroes z; mCharacter must already exist.
        /// </summary>
        private Vector3 CharacterOnScreenLeft() {
            Vector3 characterLeft = mCharacter.mCamera.ViewportToWorldPoint(new Vector3(0.2f, -0.55f, mCharacter.mCamera.nearClipPlane));
            characterLeft.z = 0;
            return characterLeft;
        }

        private Vector3 CharacterOnScreenOutSideLeft() {
            Vector3 characterLeft = mCharacter.mCamera.ViewportToWorldPoint(new Vector3(-0.2f, -0.55f, mCharacter.mCamera.nearClipPlane));
            characterLeft.z = 0;
            return characterLeft;
        }

        /// <summary>
        /// Converts a viewport point on the main UI camera to screen coordinates and drops z;
        /// DialogWaitSecondsOnLeft uses the result as the bubble's local position.
        /// </summary>
        private Vector3 DialogOnScreenLeft() {
            Vector3 left = UIMgr.Instance.MainUICamera.ViewportToScreenPoint(new Vector3(0.04f, -0.3f,
				UIMgr.Instance.MainUICamera.nearClipPlane));
            left.z = 0;
            return left;
        }
    }
}
