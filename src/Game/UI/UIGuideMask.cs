/*
 * Highlights a UI or scene object during a guide step. SetTarget clones the target and any extra
 * objects above the mask, hides the originals, and places a finger effect and a rotated arrow on
 * the main clone. Each CloneData entry owns one clone and restores its original's active state
 * when destroyed, and one shared camera renders the 3D clones. Update keeps the finger and arrow
 * on the main clone every frame. Close destroys every clone and hides the mask.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.UI
{
	using Camera = UnityEngine.Camera;
	public class UIGuideMask : MonoBehaviour {
		public enum FingerRelativePivot {
			TopLeft, TopRight, BottomLeft, BottomRight
		}

		private static UIGuideMask mInstance;

		/// <summary>
		/// On first use the prefab is loaded from Resources and parented under UIMgr's root with an
		/// identity local transform. It is left inactive, so OnEnable first runs when SetTarget
		/// activates it.
		/// </summary>
		public static UIGuideMask Instance {
			get {
				if (mInstance == null) {
					var templatePrefab = Resources.Load<GameObject>("UIPrefabs/other/UIGuideMask");

					var obj = UnityEngine.Object.Instantiate<GameObject>(templatePrefab);
					var trans = obj.transform;
					trans.parent = UIMgr.Instance.root;
					trans.localPosition = Vector3.zero;
					trans.localRotation = Quaternion.identity;
					trans.localScale = Vector3.one;
					mInstance = obj.GetComponent<UIGuideMask>();

					obj.SetActive(false);
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Holds one highlighted clone and its source object. The source stays hidden while the
		/// clone exists and gets its previous active state back in DestroyCurrent.
		/// </summary>
		private class CloneData {
			private GameObject mTarget;
			public GameObject clonedObject;

			private static Camera mTargetCamera;

			private bool mTargetOriginActiveState;
			private bool mIs2D;

			public GameObject Target {
				get {
					return mTarget;
				}
			}

			/// <summary>
			/// The camera is created once and shared by every entry. It copies the main camera's
			/// preset settings, draws at depth 80 clearing only depth, and sees only the
			/// viewport-staff layer. It is also added to the UserInput ScreenRaycaster's cameras so
			/// input can reach 3D clones. Each later access copies the main camera's settings
			/// again.
			/// </summary>
			public static Camera TargetCamera {
				get {
					if (mTargetCamera == null) {
						GameObject obj = new GameObject("GuideCamera");
						mTargetCamera = obj.AddComponent<Camera>();

						UIUtils.CopyPresetCameraParams(mTargetCamera, Camera.main);
						mTargetCamera.tag = "Unused";
						mTargetCamera.depth = 80.0f;
						mTargetCamera.clearFlags = CameraClearFlags.Depth;
						mTargetCamera.cullingMask = LayerUtils.LayerMaskViewPortStaff;

						var uiInput = GameObject.Find("UserInput").GetComponent<ScreenRaycaster>();
						var assignedCameras = new List<Camera>(uiInput.Cameras);
						assignedCameras.Add(mTargetCamera);
						uiInput.Cameras = assignedCameras.ToArray();
					}
					else {
						UIUtils.CopyPresetCameraParams(mTargetCamera, Camera.main);
					}

					return mTargetCamera;
				}
			}

			public bool Is2D {
				get {
					return mIs2D;
				}
			}

			/// <summary>
			/// Any earlier clone is destroyed first, so an entry holds at most one clone at a time.
			/// A null target leaves the entry empty.
			/// </summary>
			public void CloneObject(GameObject target) {
				DestroyCurrent();

				if (target == null) {
					return;
				}
				mTarget = target;

				clonedObject = UnityEngine.Object.Instantiate<GameObject>(target,
					target.transform.position, target.transform.rotation);
				// A clone with any UIWidget among its children is treated as 2D. It moves under
				// the mask on the topmost UI layer, its widget depths rise by 100, and its
				// UIPlaySound is disabled. Any other clone is 3D, goes to the viewport-staff layer
				// and turns on the guide camera.
				if (clonedObject.GetComponentInChildren<UIWidget>() != null){
					mIs2D = true;
					clonedObject.transform.parent = UIGuideMask.Instance.transform;
					clonedObject.transform.position = mTarget.transform.position;
					clonedObject.transform.localScale = Vector3.one;

					NGUITools.SetLayer(clonedObject, LayerUtils.LayerUIToppest);
					BringWidgetForward(clonedObject, 100);

					var playSound = clonedObject.GetComponent<UIPlaySound>();
					if (playSound != null) {
						playSound.enabled = false;
					}
				} else {
					mIs2D = false;
					NGUITools.SetLayer(clonedObject, LayerUtils.LayerViewPortStaff);
					TargetCamera.gameObject.SetActive(true);
				}

				// The original is hidden only after Instantiate, because a clone made from an
				// inactive object would itself start inactive.
				mTargetOriginActiveState = mTarget.activeSelf;
				mTarget.SetActive(false);
			}

			private void BringWidgetForward(GameObject go, int adjustment) {
				if (go == null) {
					return;
				}

				var uiWidgets = go.GetComponentsInChildren<UIWidget>();
				foreach (var widget in uiWidgets) {
					widget.depth += adjustment;
				}
			}

			public void DestroyCurrent() {
				if (mTarget != null) {
					mTarget.SetActive(mTargetOriginActiveState);
					mTarget = null;
				}

				if (clonedObject != null) {
					UnityEngine.Object.Destroy(clonedObject);
					clonedObject = null;
				}

				// The camera is shared, so it is hidden only when no other CloneData entry is
				// still showing a 3D clone.
				if (mTargetCamera != null && !Any3DCloneShown()) {
					mTargetCamera.gameObject.SetActive(false);
				}
			}

			/// <summary>
			/// The calling entry has already cleared its own clone, so it never counts itself. With
			/// no mask instance, nothing counts as shown.
			/// </summary>
			private static bool Any3DCloneShown() {
				var mask = mInstance;
				if (mask == null) {
					return false;
				}
				if (mask.mHighLightObject.clonedObject != null && !mask.mHighLightObject.mIs2D) {
					return true;
				}
				for (var i = 0; i < mask.mOtherHightLightObjects.Count; ++i) {
					var data = mask.mOtherHightLightObjects[i];
					if (data.clonedObject != null && !data.mIs2D) {
						return true;
					}
				}
				return false;
			}
		}

		private CloneData mHighLightObject = new CloneData();
		private List<CloneData> mOtherHightLightObjects = new List<CloneData>();

		[SerializeField]
		private UIWidget widgetArrow;

		[SerializeField]
		private UIWidget widgetBoxCollider;

		[SerializeField]
		private UITweener tweenPosition;

		[SerializeField]
		private ParticleSystem effectFinger;

		[SerializeField]
		private FingerRelativePivot mRelativePivot;

		[SerializeField]
		private Vector3 mOffset;

		public GameObject ClonedObject {
			get {
				return mHighLightObject.clonedObject;
			}
		}

		/// <summary>
		/// Builds a new list on every call. It holds only the live extra clones and skips pooled
		/// entries that are empty.
		/// </summary>
		public List<GameObject> OtherHightLightObjects {
			get {
				var list = new List<GameObject>();
				for (var i = 0; i < mOtherHightLightObjects.Count; ++i) {
					if (mOtherHightLightObjects[i].clonedObject != null) {
						list.Add(mOtherHightLightObjects[i].clonedObject);
					}
				}

				return list;
			}
		}

		void OnEnable() {
			// The whole mask is set to the topmost UI layer first. Then the arrow's parent subtree
			// is moved to the guide layer, so the second call wins for those objects.
			NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
			NGUITools.SetLayer(widgetArrow.transform.parent.gameObject, LayerUtils.LayerGuide);
			FollowPosition();
		}

		public void SetTarget(GameObject target, FingerRelativePivot relativePivot, Vector3 offset = default(Vector3), float blackMaskAlpha = 0.0f,bool forceTouch = true, params GameObject[] otherHightLightObjects) {
			// The default alpha of 0 becomes 0.004, and values above 1 become 1.
			blackMaskAlpha = Mathf.Clamp(blackMaskAlpha, 0.004f, 1.0f);
			SetBackgroundTransparent(blackMaskAlpha);

			var collider = widgetBoxCollider.GetComponent<BoxCollider>();
			collider.enabled = forceTouch;

			// The pool of extra entries only grows. With 3 entries pooled and 5 objects passed, 2
			// entries are added. Surplus entries are emptied below rather than removed.
			if (otherHightLightObjects.Length > mOtherHightLightObjects.Count) {
				var needCount = otherHightLightObjects.Length - mOtherHightLightObjects.Count;
				for (var i = 0; i < needCount; ++i) {
					mOtherHightLightObjects.Add(new CloneData());
				}
			}

			mHighLightObject.DestroyCurrent();
			for (var i = 0; i < otherHightLightObjects.Length; ++i)
				mOtherHightLightObjects[i].CloneObject(otherHightLightObjects[i]);

			for (var i = Mathf.Max(0, otherHightLightObjects.Length); i < mOtherHightLightObjects.Count; i++)
				mOtherHightLightObjects[i].DestroyCurrent();

			if (target != null) {
				effectFinger.gameObject.SetActive(true);
				widgetArrow.gameObject.SetActive(true);
				
				// Setting tweenFactor to 0 before PlayForward restarts the position tween from its
				// start each time a target is set.
				tweenPosition.tweenFactor = 0;
				tweenPosition.enabled = true;
				tweenPosition.PlayForward();

				mHighLightObject.CloneObject(target);

				mRelativePivot = relativePivot;
				mOffset = offset;
				if (mHighLightObject.Is2D) {
					mHighLightObject.clonedObject.transform.parent = transform;
					// Dividing the target's world scale by the parent's world scale keeps the
					// clone the same size as the original. For example, a target at world scale
					// 0.5 under a parent at 0.25 gets local scale 2.
					Vector3 targetScale = target.transform.lossyScale;
					Vector3 parentTransScale = new Vector3(1,1,1); 
					if (ClonedObject.transform.parent != null) {
						parentTransScale = ClonedObject.transform.parent.lossyScale;
					}
					mHighLightObject.clonedObject.transform.localScale = new Vector3(targetScale.x / parentTransScale.x, targetScale.y / parentTransScale.y, targetScale.z / parentTransScale.z);
					// The widget is looked up in the original, which CloneObject has just
					// deactivated, so inactive children must be included. The midpoint of corners
					// 0 and 2 is the rect's center. That point is taken to world space and then
					// into the first UIRoot's space.
					var widget = target.GetComponentInChildren<UIRect>(true);
					var corners = widget.localCorners;
					var localCenter = Vector3.Lerp(corners[0], corners[2], 0.5f);
					var worldCenter = widget.cachedTransform.TransformPoint(localCenter);
					var pos = UIRoot.list[0].transform.InverseTransformPoint(worldCenter);
					effectFinger.transform.localPosition = pos;

					AttachPoint(pos, relativePivot, offset);
				} else {
					Vector3 theNeedUIPosition;
					UIUtils.WorldPosition2UIPosition(target.transform.position, out theNeedUIPosition);
					var pos = UIRoot.list[0].transform.InverseTransformPoint(theNeedUIPosition);
					effectFinger.transform.localPosition = pos;

					AttachPoint(pos, relativePivot, offset);
				}
			} else {
				mHighLightObject.DestroyCurrent();
				widgetArrow.gameObject.SetActive(false);
				effectFinger.gameObject.SetActive(false);
			}

			// Activating the mask here runs OnEnable if it was hidden. That sets the layers and
			// places the finger at once, without waiting for Update.
			gameObject.SetActive(true);
		}

		public void Close() {

			// The selection sound plays only when the mask closes over a 2D main clone.
			if (null != mHighLightObject && null != mHighLightObject.clonedObject && mHighLightObject.Is2D) {
				Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("sfx_button_selected_once");
			}

			mHighLightObject.DestroyCurrent();
			for (var i = 0; i < mOtherHightLightObjects.Count; ++i) {
				mOtherHightLightObjects[i].DestroyCurrent();
			}

			tweenPosition.enabled = false;

			gameObject.SetActive(false);
		}

		void Update() {
			FollowPosition();
		}

		void FollowPosition() {
			if (mHighLightObject.clonedObject != null) {
				if (mHighLightObject.Is2D) {
					var widget = mHighLightObject.clonedObject.GetComponentInChildren<UIRect>(true);

					var corners = widget.localCorners;
					var localCenter = Vector3.Lerp(corners[0], corners[2], 0.5f);
					var worldCenter = widget.cachedTransform.TransformPoint(localCenter);

					// Anchored 2D clones are not moved here. Unanchored ones are snapped to the
					// original's position every frame. The 2D finger includes the offset, but the
					// 3D finger below does not.
					if (widget.isAnchored) {
						var pos = UIRoot.list[0].transform.InverseTransformPoint(worldCenter);
						effectFinger.transform.localPosition = pos + mOffset;

						AttachPoint(pos, mRelativePivot, mOffset);
					} else {
						mHighLightObject.clonedObject.transform.position = mHighLightObject.Target.transform.position;
						var pos = UIRoot.list[0].transform.InverseTransformPoint(worldCenter);
						effectFinger.transform.localPosition = pos + mOffset;

						AttachPoint(pos, mRelativePivot, mOffset);
					}
				} else {
					Vector3 theNeedUIPosition;
					UIUtils.WorldPosition2UIPosition(mHighLightObject.clonedObject.transform.position, out theNeedUIPosition);
					var pos = UIRoot.list[0].transform.InverseTransformPoint(theNeedUIPosition);
					effectFinger.transform.localPosition = pos;

					AttachPoint(pos, mRelativePivot, mOffset);
				}
			}
		}

		/// <summary>
		/// Puts the arrow at pos plus offset and turns it by pivot: 180° for top-left, 90° for
		/// top-right, -90° for bottom-left and 0° for bottom-right. Any other value drops the
		/// offset and uses 0°.
		/// </summary>
		void AttachPoint(Vector3 pos, FingerRelativePivot relativePivot, Vector3 offset) {
			widgetArrow.transform.localPosition = pos + offset;
			switch (relativePivot) {
				case FingerRelativePivot.TopLeft:
					widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
					break;
				case FingerRelativePivot.TopRight:
					widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
					break;
				case FingerRelativePivot.BottomLeft:
					widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
					break;
				case FingerRelativePivot.BottomRight:
					widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
					break;
				default:
					widgetArrow.transform.localPosition = pos;
					widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
					break;
			}
		}

		public void SetBackgroundTransparent(float alpha) {
		}
	}
}
