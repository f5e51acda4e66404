/*
 * Shows a timed skill popup in one of two ways. The rival way hangs below an NGUI widget with the
 * top arrow. The local way sits above a ship or installation with the bottom arrow and can track
 * it every frame. The static entry points create the popup from a Resources prefab when none
 * exists and keep it in a static field, which Awake also sets and OnDestroy clears. Each show
 * stops the pending timer, deactivates the object, sets sprites, label and icon, positions the
 * parts, reactivates and starts a new dismiss timer. Update reads the follow state set by the
 * component overloads and a one-frame-delayed flag that clamps the background inside the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.SetInstallation;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.AssetBundle;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIPopShowPlayerActiveSkill : MonoBehaviour
	{
		const string UI_PREFABLE_NAME = "UIPopShowPlayerActiveSkill";
		const string UI_PREFAB_PATH = "UIPrefabs/menu/" + UI_PREFABLE_NAME;

		const string SPRITE_NAME_RIVAL_SKILL_BACKGROUND = "bg_rival_skill_pop";
		const string SPRITE_NAME_RIVAL_SKILL_ARROW = "img_rival_skill_arrow";
		const string SPRITE_NAME_LOCAL_SKILL_BACKGROUND = "bg_local_skill_pop";
		const string SPRITE_NAME_LOCAL_SKILL_ARROW = "img_local_skill_arrow";

		const string SKILL_ICONS_ASSETBUNDLE_NAME = "skillicons.assetbundle";

		/// <summary>
		/// Seconds a popup stays up before WaitToDismissPopup hides it; public so callers can time
		/// around it.
		/// </summary>
		public const float SHOW_DURATION = 3.2f;

		/// <summary>
		/// Shared instance used by every static method; cleared in OnDestroy so the next static
		/// call builds a new one from the prefab.
		/// </summary>
		static UIPopShowPlayerActiveSkill mInstance;

		public UISprite spriteTopArrow;
		public UISprite spriteBottomArrow;
		public UISprite spriteContentBackground;
		public UISprite spriteSkillIcon;
		public UILabel labelSkillName;

		/// <summary>
		/// Only set by the rival show; Update clamps when Time.frameCount exceeds the recorded
		/// frame, so the clamp runs on a later frame than the show itself.
		/// </summary>
		bool mNeedToRestrictInScreenInNextFrame;
		int mRestrictInScreenFrameCount;

		/// <summary>
		/// Follow state written by the ShipComponent and SetInstallationComponent overloads and
		/// cleared by the rival show; Update repositions only while the flag is set and the target
		/// exists.
		/// </summary>
		bool mShouldFollowObjectInScene;
		Vector3 mOffsetInScreenInFollowing;
		GameObject mFollowingObjectInScene;

		void Awake()
		{
			mInstance = this;
			DontDestroyOnLoad (this);
		}

		void OnEnable()
		{
			// Each show deactivates and then reactivates the object, so this and RestoreLayerDepth
			// run as a pair on every show.
			UIMgr.Instance.SetLayerDepth (this.gameObject);
		}

		void OnDisable()
		{
			UIMgr.Instance.RestoreLayerDepth (this.gameObject);
		}
			
		void Update()
		{
			// Example: shown on frame 100, the first Update on frame 101 clamps the background
			// with 10-unit margins on every side.
			if (mNeedToRestrictInScreenInNextFrame && Time.frameCount > mRestrictInScreenFrameCount)
			{
				this.spriteContentBackground.RestrictInScreen (10, 10, 10, 10);
				mNeedToRestrictInScreenInNextFrame = false;
			}

			// A destroyed target compares equal to null in Unity, so the popup then stays at its
			// last position until dismissed.
			if (mShouldFollowObjectInScene && mFollowingObjectInScene != null)
			{
				Vector3 toPosition = mFollowingObjectInScene.transform.position;

				// Same anchor rule as the ShipComponent overload: top of the MeshRenderer on child
				// "body", else the first MeshRenderer in the children, else the ship pivot; change
				// both places together.
				ShipComponent shipComponent = mFollowingObjectInScene.GetComponent<ShipComponent> ();
				if (shipComponent != null)
				{
					GameObject shipObject = shipComponent.gameObject;
					Transform bodyTransform = shipObject.transform.Find ("body");

					MeshRenderer targetRenderer = null;
					if (bodyTransform)
					{
						targetRenderer = bodyTransform.GetComponent<MeshRenderer> ();
					} 
					else
					{
						targetRenderer = shipObject.GetComponentInChildren<MeshRenderer> ();
					}

					Vector3 topCenterOfRenderer = shipObject.transform.position;
					if (targetRenderer != null)
					{
						// Renderer bounds are a world-space box, so centre plus extents.y is its
						// top middle; centre (0,2,0) with extents.y 1.5 gives (0,3.5,0).
						topCenterOfRenderer = targetRenderer.bounds.center + new Vector3(0, targetRenderer.bounds.extents.y, 0);
					}

					toPosition = topCenterOfRenderer;
				}
				else
				{
					SetInstallationComponent component = mFollowingObjectInScene.GetComponent<SetInstallationComponent> ();
					if (component != null)
					{
						GameObject installationObject = component.gameObject;

						Vector3 topCenterOfCollider = installationObject.transform.position;
						BoxCollider collider = installationObject.GetComponent<BoxCollider> ();
						if (collider != null)
						{
							// Collider centre and size are in the object's local space, so
							// TransformPoint applies its position, rotation and scale to reach a
							// world point.
							topCenterOfCollider = installationObject.transform.TransformPoint(collider.center + new Vector3(0, collider.extents.y, 0));
						}

						toPosition = topCenterOfCollider;
					}
				}

				Vector3 localPoint;
				UIUtils.WorldPosition2UIPosition (toPosition, out localPoint);
				// Brings the helper's result into the local space of the first UIRoot, the space
				// in which the sprite positions below are set.
				Vector3 targetLocalPos = UIRoot.list [0].transform.InverseTransformPoint (localPoint);

				targetLocalPos += mOffsetInScreenInFollowing;

				float topSpriteLocalHeight = spriteTopArrow.height;
				float middleSpriteLocalHeight = spriteContentBackground.height;

				// Bottom arrow sits the top arrow's height above the target and the background
				// centre half its height above that, less 5 units; target y 100, arrow 20,
				// background 60 gives 120 and 145.
				this.spriteBottomArrow.transform.localPosition = targetLocalPos + new Vector3 (0, topSpriteLocalHeight, 0);
				this.spriteContentBackground.transform.localPosition = this.spriteBottomArrow.transform.localPosition + new Vector3 (0, middleSpriteLocalHeight / 2 - 5, 0);
			}
		}

		void OnDestroy()
		{
			mInstance = null;
		}

		void ShowRivalActiveSkillPopup(string skillName, string skillIconSpriteName, UIWidget pointTo, Vector3 offsetInScreen)
		{
			// Cancels the earlier dismiss timer so a repeated show gets the full SHOW_DURATION.
			StopAllCoroutines ();
			this.gameObject.SetActive (false);

			this.spriteContentBackground.spriteName = SPRITE_NAME_RIVAL_SKILL_BACKGROUND;
			this.spriteTopArrow.spriteName = SPRITE_NAME_RIVAL_SKILL_ARROW;
			this.labelSkillName.text = skillName;

			UnityEngine.AssetBundle abd = AssetBundleMgr.Instance.GetAssetBundle (SKILL_ICONS_ASSETBUNDLE_NAME);
			// The atlas is loaded from the skill icon bundle on every show before the sprite name
			// is set, so the name is looked up in that atlas.
			this.spriteSkillIcon.atlas = abd.LoadAsset<GameObject> ("SkillIconAtlas").GetComponent<UIAtlas>();
			this.spriteSkillIcon.spriteName = skillIconSpriteName;

			Vector3 bottomCenterOfPointToWidget = pointTo.GetWidgetBottomLocalPosition ();
			// The widget's bottom centre is in the widget's local space; it goes to world space
			// and then into UIRoot local space.
			Vector3 localPoint = UIRoot.list [0].transform.InverseTransformPoint (pointTo.transform.TransformPoint (bottomCenterOfPointToWidget));

			localPoint += offsetInScreen;
				
			this.spriteTopArrow.transform.localPosition = localPoint;

			float topSpriteLocalHeight = spriteTopArrow.height;
			float middleSpriteLocalHeight = spriteContentBackground.height;
			// Background hangs below the top arrow: point y 0, arrow 20, background 60 gives a
			// centre at y -(20 + 30 - 5) = -45.
			Vector3 middleSpritePosition = localPoint + new Vector3 (0, -(topSpriteLocalHeight + middleSpriteLocalHeight / 2 - 5), 0);
			this.spriteContentBackground.transform.localPosition = middleSpritePosition;

			this.spriteTopArrow.gameObject.SetActive (true);
			this.spriteBottomArrow.gameObject.SetActive (false);

			// A rival popup does not track anything, so Update must not move it.
			mShouldFollowObjectInScene = false;
			mFollowingObjectInScene = null;
			mOffsetInScreenInFollowing = Vector3.zero;

			this.gameObject.SetActive (true);
			// Records this frame so Update clamps the background on the next frame.
			mNeedToRestrictInScreenInNextFrame = true;
			mRestrictInScreenFrameCount = Time.frameCount;
			StartCoroutine(WaitToDismissPopup(SHOW_DURATION));
		}

		void ShowLocalActiveSkillPopup(string skillName, string skillIconSpriteName, ShipComponent shipComponent, Vector3 offsetInScreen, bool follow = true)
		{
			GameObject shipObject = shipComponent.gameObject;
			if (shipObject != null)
			{
				Transform bodyTransform = shipObject.transform.Find ("body");

				MeshRenderer targetRenderer = null;
				if (bodyTransform)
				{
					targetRenderer = bodyTransform.GetComponent<MeshRenderer> ();
				} 
				else
				{
					targetRenderer = shipObject.GetComponentInChildren<MeshRenderer> ();
				}

				Vector3 topCenterOfRenderer = shipObject.transform.position;
				if (targetRenderer != null)
				{
					topCenterOfRenderer = targetRenderer.bounds.center + new Vector3(0, targetRenderer.bounds.extents.y, 0);
				}

				// With follow off the popup keeps its first position; the offset is stored only
				// for the per-frame layout.
				if (follow)
				{
					mShouldFollowObjectInScene = true;
					mFollowingObjectInScene = shipComponent.gameObject;
					mOffsetInScreenInFollowing = offsetInScreen;
				}
				else
				{
					mShouldFollowObjectInScene = false;
					mFollowingObjectInScene = null;
					mOffsetInScreenInFollowing = Vector3.zero;
				}

				// The Vector3 overload does the initial layout and leaves the follow fields as set
				// here.
				ShowLocalActiveSkillPopup(skillName, skillIconSpriteName, topCenterOfRenderer, offsetInScreen, follow);
			}
		}

		void ShowLocalActiveSkillPopup(string skillName, string skillIconSpriteName, SetInstallationComponent setInstallationComponent, Vector3 offsetInScreen, bool follow = true)
		{
			GameObject installationObject = setInstallationComponent.gameObject;
			if (installationObject != null)
			{
				Vector3 topCenterOfCollider = installationObject.transform.position;
				BoxCollider collider = installationObject.GetComponent<BoxCollider> ();
				if (collider != null)
				{
					topCenterOfCollider = installationObject.transform.TransformPoint(collider.center + new Vector3(0, collider.extents.y, 0));
				}

				if (follow)
				{
					mShouldFollowObjectInScene = true;
					mFollowingObjectInScene = setInstallationComponent.gameObject;
					mOffsetInScreenInFollowing = offsetInScreen;
				}
				else
				{
					mShouldFollowObjectInScene = false;
					mFollowingObjectInScene = null;
					mOffsetInScreenInFollowing = Vector3.zero;
				}

				ShowLocalActiveSkillPopup(skillName, skillIconSpriteName, topCenterOfCollider, offsetInScreen, follow);
			}
		}

		/// <summary>
		/// Lays out a local popup from a world point; its arithmetic matches Update so tracking
		/// starts without a jump.
		/// </summary>
		void ShowLocalActiveSkillPopup(string skillName, string skillIconSpriteName, Vector3 pointToWorldPosition, Vector3 offsetInScreen, bool follow = true)
		{
			StopAllCoroutines ();
			this.gameObject.SetActive (false);

			this.spriteContentBackground.spriteName = SPRITE_NAME_LOCAL_SKILL_BACKGROUND;
			this.spriteBottomArrow.spriteName = SPRITE_NAME_LOCAL_SKILL_ARROW;
			this.labelSkillName.text = skillName;

			UnityEngine.AssetBundle abd = AssetBundleMgr.Instance.GetAssetBundle (SKILL_ICONS_ASSETBUNDLE_NAME);
			this.spriteSkillIcon.atlas = abd.LoadAsset<GameObject> ("SkillIconAtlas").GetComponent<UIAtlas>();
			this.spriteSkillIcon.spriteName = skillIconSpriteName;

			Vector3 localPoint;
			UIUtils.WorldPosition2UIPosition (pointToWorldPosition, out localPoint);
			Vector3 targetLocalPos = UIRoot.list [0].transform.InverseTransformPoint (localPoint);
			targetLocalPos += offsetInScreen;

			float topSpriteLocalHeight = spriteTopArrow.height;
			float middleSpriteLocalHeight = spriteContentBackground.height;

			this.spriteBottomArrow.transform.localPosition = targetLocalPos + new Vector3 (0, topSpriteLocalHeight, 0);
			this.spriteContentBackground.transform.localPosition = this.spriteBottomArrow.transform.localPosition + new Vector3 (0, middleSpriteLocalHeight / 2 - 5, 0);

			this.spriteTopArrow.gameObject.SetActive (false);
			this.spriteBottomArrow.gameObject.SetActive (true);

			this.gameObject.SetActive (true);
			// Started after reactivation, since a coroutine cannot start on an inactive object and
			// deactivation stops running coroutines.
			StartCoroutine(WaitToDismissPopup(SHOW_DURATION));
		}

		/// <summary>
		/// WaitForSeconds counts scaled time, so a changed Time.timeScale stretches or shrinks the
		/// display time.
		/// </summary>
		IEnumerator WaitToDismissPopup(float delay)
		{
			yield return new WaitForSeconds (delay);
			HidePopup ();
		}

		void HidePopup()
		{
			this.gameObject.SetActive (false);
		}

		/// <summary>
		/// Creates the popup as an inactive child of UIMgr's root on first use; the show method
		/// later activates it.
		/// </summary>
		public static void ShowRivalActiveSkill(string skillName, string skillIconSpriteName, UIWidget pointTo, Vector3 offsetInScreen)
		{
			if (mInstance == null)
			{
				GameObject original = Resources.Load<GameObject> (UI_PREFAB_PATH);
				if (original != null)
				{
					GameObject go = NGUITools.AddChild (UIMgr.Instance.root.gameObject, original);
					mInstance = go.GetComponent<UIPopShowPlayerActiveSkill>();
					go.SetActive (false);
				}
			}

			mInstance.ShowRivalActiveSkillPopup(skillName, skillIconSpriteName, pointTo, offsetInScreen);
		}

		public static void ShowLocalActiveSkill(string skillName, string skillIconSpriteName, ShipComponent shipComponent, Vector3 offsetInScreen, bool follow = true)
		{
			if (mInstance == null)
			{
				GameObject original = Resources.Load<GameObject> (UI_PREFAB_PATH);
				if (original != null)
				{
					GameObject go = NGUITools.AddChild (UIMgr.Instance.root.gameObject, original);
					mInstance = go.GetComponent<UIPopShowPlayerActiveSkill>();
					go.SetActive (false);
				}
			}

			mInstance.ShowLocalActiveSkillPopup(skillName, skillIconSpriteName, shipComponent, offsetInScreen, follow);
		}

		public static void ShowLocalActiveSkill(string skillName, string skillIconSpriteName, SetInstallationComponent setInstallationComponent, Vector3 offsetInScreen, bool follow = true)
		{
			if (mInstance == null)
			{
				GameObject original = Resources.Load<GameObject> (UI_PREFAB_PATH);
				if (original != null)
				{
					GameObject go = NGUITools.AddChild (UIMgr.Instance.root.gameObject, original);
					mInstance = go.GetComponent<UIPopShowPlayerActiveSkill>();
					go.SetActive (false);
				}
			}

			mInstance.ShowLocalActiveSkillPopup(skillName, skillIconSpriteName, setInstallationComponent, offsetInScreen, follow);
		}

		/// <summary>
		/// Does nothing when no instance has been created yet.
		/// </summary>
		public static void Hide()
		{
			if (mInstance != null)
			{
				mInstance.HidePopup ();
			}
		}
	}
}
