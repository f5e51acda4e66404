/*
 * Creates one hidden display character from the "Character/prefab/prefab_girl" resource and caches
 * its "Camera" child and its "girl" child. Every show or animate method first creates the instance
 * if none exists, then switches it on. Methods that take an animation name store it in
 * animationName and then play it on the girl's Animator. Clear destroys the instance and nulls the
 * reference, so the next show call builds a new one.
 */
namespace Telnenex.SailCraft.Game.Logic {
    using UnityEngine;
    using System;
    using DG.Tweening;

    public class CharacterMgr {
        /// <summary>
        /// Null until InitShowCharacter runs, and null again after Clear; every lazy-create check
        /// tests this field.
        /// </summary>
        public GameObject _showCharacter;
        public Transform _girlTf;
        private Transform _cameraTf;
        public Camera mCamera;
        /// <summary>
        /// Last requested animation state; PlayGirlAnimation reads it, so it must be set before
        /// that call.
        /// </summary>
        public String animationName;

        public CharacterMgr() {
        }

        /// <summary>
        /// Does nothing if an instance already exists, so repeated calls never create a second
        /// character.
        /// </summary>
        public void InitShowCharacter() {
            if (_showCharacter == null) {
                GameObject prefabGirl = Resources.Load<GameObject>("Character/prefab/prefab_girl");
                this._showCharacter = GameObject.Instantiate(prefabGirl);
                _showCharacter.transform.localPosition = Vector3.zero;
                _cameraTf = _showCharacter.transform.Find("Camera");
                Camera camera = _cameraTf.GetComponent<Camera>();
                this.mCamera = camera;
                // The camera clears only depth, so the character is drawn over whatever earlier
                // cameras have already rendered.
                camera.clearFlags = CameraClearFlags.Depth;
                _girlTf = _showCharacter.transform.Find("girl");
                // The girl's BoxCollider is switched off, so the display model takes no physics
                // hits or raycasts.
                _girlTf.transform.GetComponent<BoxCollider>().enabled = false;
                // The instance starts inactive and only becomes visible when a show method
                // activates it.
                _showCharacter.SetActive(false);
            }
        }

        public void ShowGirl() {
            if (_showCharacter == null) {
                InitShowCharacter();
            }
            _showCharacter.SetActive(true);
            _girlTf.gameObject.SetActive(true);
        }

        public void ShowGirlForUI(String playerAnimationName, Vector3 position) {
            if (_showCharacter == null) {
                InitShowCharacter();
            }
            _showCharacter.SetActive(true);
            this.animationName = playerAnimationName;
            _girlTf.transform.localPosition = position;
            // Enlarged to 1.2 for UI display; Clear puts the scale back to 1.
            _girlTf.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            _girlTf.gameObject.SetActive(true);
            // animationName is stored before this call because PlayGirlAnimation reads the field,
            // not a parameter.
            PlayGirlAnimation();
        }

        public void ShowGirl(Transform topleft, Transform bottomRight) {
            if (_showCharacter == null) {
                InitShowCharacter();
            }
            _showCharacter.SetActive(true);
            _girlTf.gameObject.SetActive(true);
        }

        public void PlayGirlAnimation() {
            // Returns without doing anything if the character was never created or no animation
            // name has been set yet.
            if (_girlTf == null || this.animationName == null) {
                return;
            }
            Animator animator = _girlTf.GetComponent<Animator>();
            animator.Play(this.animationName);
        }

        public void DisableShow() {
            if (_showCharacter != null) {
                _showCharacter.SetActive(false);
            }
        }

        /// <summary>
        /// The scale is reset before Destroy; after Destroy, Unity's null comparison treats the
        /// destroyed girl transform as null.
        /// </summary>
        public void Clear() {
            if (_girlTf != null) {
                _girlTf.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            if (this._showCharacter != null) {
                GameObject.Destroy(this._showCharacter);
            }
            this._showCharacter = null;
        }

        /// <summary>
        /// Unlike the show methods, this does not activate the instance; it plays the animation and
        /// moves target from form to to over 0.5 seconds.
        /// </summary>
        public void CharacterMoveAnimation(Vector3 form, Vector3 to, Transform target, String animationName) {
            this.animationName = animationName;
            if (this._showCharacter == null) {
                InitShowCharacter();
            }
            PlayGirlAnimation();
            target.localPosition = form;
            var tween = target.transform.DOLocalMove(to, 0.5f);
            // SetAutoKill makes DOTween discard the tween once it finishes, so it cannot be
            // replayed.
            tween.SetAutoKill();
        }
        
        public Vector3 CharacterOnScreenLeftCenter() {
            // Viewport x 0.25 is a quarter of the way in from the left edge, and y -0.65 lies
            // below the bottom edge. Depth is the near clip plane, and z is then flattened to 0.
            Vector3 pos = mCamera.ViewportToWorldPoint(new Vector3(0.25f, -0.65f, mCamera.nearClipPlane));
            pos.z = 0;
            return pos;
        }

    }
}
