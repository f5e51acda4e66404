/*
 * Drives a camera that orbits a ship model shown in a 3D preview. PreviewShip spawns the model
 * under a given parent, picks a world-space pivot point, and then either copies a pose from the
 * model or fits the camera around the model's bounds. After that, Update spins the camera around
 * the pivot, Drag turns it by hand, and DragEnd restarts the spin. OnClick opens the ship detail
 * UI. StopPreview tears it all down. The pivot, the spawned model and the ship protype are shared
 * state, so PreviewShip must run before the drag, click and effect methods have anything to act
 * on.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Game.Camera
{
    public class View360 : MonoBehaviour
    {

        /// <summary>
        /// Default auto-spin speed in degrees per second. Drag resets dragRotateDampingAngle to
        /// plus or minus this value.
        /// </summary>
        const float DragRotateDampingAngle = 20f;

        /// <summary>
        /// Degrees of turn per unit of horizontal drag delta: a delta.x of 40 with the default 0.5
        /// turns the camera 20 degrees.
        /// </summary>
        public float dragRotateAngleFactor = 0.5f;
        /// <summary>
        /// Angle of the most recent drag step. Its sign decides which way the spin continues after
        /// the drag ends.
        /// </summary>
        public float rotateAngle;
        /// <summary>
        /// Signed auto-spin speed that Update multiplies by Time.deltaTime: at 20 the camera makes
        /// a full turn in 18 seconds, and at -20 it turns the other way.
        /// </summary>
        public float dragRotateDampingAngle = DragRotateDampingAngle;

        bool mBeAutoRotating = false;

        bool mEnableDragToRatate = true;
        bool mEnableTapToViewDetails = true;

        /// <summary>
        /// World-space point the camera orbits. It is written only by PreviewShip and read by
        /// Update, Drag, ProcessCameraZoom and the gizmos. Because it is stored as a position, it
        /// does not follow the ship if the ship moves later.
        /// </summary>
        Vector3 mPreviewDummyPointPosition;
        Transform mPreview3DTransform;
        Transform mPreviewedShipTransform;
        /// <summary>
        /// Protype of the ship on display. PlayPreviewdShipLevelUpFX and OnClick read it, and
        /// PreviewShip compares against it to decide whether to respawn.
        /// </summary>
        ShipBaseProtype mPreviewedShipBaseProtype;
        /// <summary>
        /// Host object that owns the spawned ship model. It is created on the first PreviewShip and
        /// kept until StopPreview destroys it.
        /// </summary>
        ShipView mPreviewedShipView;
        /// <summary>
        /// Pooled level-up effect currently playing. ClearPreviewedShipLevelUpFX hands it back to
        /// the FX pool.
        /// </summary>
        Transform mLevelUpFX;

        private void Start()
        {

        }

        private void OnDisable()
        {
            // Returns any level-up effect to the pool so it does not stay spawned while this
            // camera is disabled.
            ClearPreviewedShipLevelUpFX();
        }

        /// <summary>
        /// Get a bounds by points
        /// </summary>
        /// <param name="points">输入点的集合</param>
        /// <returns>返回点集合的包围盒</returns>
        public Bounds GetBounds(Vector3[] points)
        {
            // The extremes start at the opposite float limits, so the first point replaces both of
            // them. An empty array leaves them untouched and yields no usable box.
            Vector3 maxPoint = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 minPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            foreach (Vector3 point in points)
            {
                maxPoint = Vector3.Max(point, maxPoint); ;
                minPoint = Vector3.Min(point, minPoint);
            }
            // Bounds takes a center and a full size: points (0,0,0) and (2,4,6) give center
            // (1,2,3) and size (2,4,6), so extents are (1,2,3).
            Bounds bds = new Bounds(Vector3.Lerp(maxPoint, minPoint, 0.5f), maxPoint - minPoint);
            return bds;
        }

        /// <summary>
        /// The three flags are stored before the reuse check, so even a call that keeps the current
        /// model updates the spin, drag and tap behaviour.
        /// </summary>
        public void PreviewShip(Transform preview3DTransform, ShipBaseProtype shipBaseProtype, bool autoRotate = true, bool enableDragToRotate = true, bool enableTapToViewDetails = true, bool IsShowHighLightEffect = false, EnumShipQuality shipQuality = EnumShipQuality.Common, bool boxColliderActive = true)
        {

            mBeAutoRotating = autoRotate;
            mEnableDragToRatate = enableDragToRotate;
            mEnableTapToViewDetails = enableTapToViewDetails;

            // If the new ship uses the same body model under the same parent, nothing is respawned;
            // only the protype and ship code are taken over, and the rotation and input flags above
            // have already been updated.
            if (mPreviewedShipBaseProtype != null)
            {
                // curBody is the body model of the ship already shown. prevBody, below, comes from
                // the incoming shipBaseProtype.
                ShipAppearance curAppearance = DataBase.Instance.GetShipAppearance(mPreviewedShipBaseProtype.Appearance);
                string curBody = curAppearance.GetBody(mPreviewedShipBaseProtype.Level);

                ShipAppearance prevAppearance = DataBase.Instance.GetShipAppearance(shipBaseProtype.Appearance);
                string prevBody = prevAppearance.GetBody(shipBaseProtype.Level);
                // On this reuse path, IsShowHighLightEffect, shipQuality and boxColliderActive are
                // not applied, and the pivot and camera pose stay as they were.
                if (prevBody.Equals(curBody) && preview3DTransform == mPreview3DTransform)
                {
                    mPreviewedShipBaseProtype = shipBaseProtype;
                    if (shipBaseProtype is BattleShipProtype)
                    {
                        mPreviewedShipView.ShipComponent.ShipCode = (shipBaseProtype as BattleShipProtype).ShipCode;
                    }
                    return;
                }
            }
            mPreview3DTransform = preview3DTransform;
            mPreviewedShipBaseProtype = shipBaseProtype;

            // The host object is made once and then reused. Later calls only despawn its old model
            // before spawning the new one.
            if (mPreviewedShipView == null)
            {
                mPreviewedShipView = new GameObject("PreviewedShip").AddComponent<ShipView>();
            }
            else
            {
                mPreviewedShipView.DespawnShipGameObject();
            }
            // The new model is placed at the local origin of preview3DTransform, so the parent
            // decides where the ship appears.
            mPreviewedShipTransform = mPreviewedShipView.SpawnShipGameObjectWithProtype(mPreviewedShipBaseProtype).transform;
            mPreviewedShipTransform.parent = preview3DTransform;
            mPreviewedShipTransform.localPosition = Vector3.zero;
            if (shipBaseProtype is BattleShipProtype)
            {
                mPreviewedShipView.ShipComponent.ShipCode = (shipBaseProtype as BattleShipProtype).ShipCode;
            }
            if (IsShowHighLightEffect)
            {
                mPreviewedShipView.ShipComponent.ShowHighLight(shipQuality);
            }
            // The collider is switched off and the flag shown. The effect coroutine is started on
            // this View360 component, and only when the ship component's object is active.
            if (mPreviewedShipView.ShipComponent)
            {
                mPreviewedShipView.ShipComponent.EnableCollider(false);
                mPreviewedShipView.ShipComponent.SetFlagActive(true);
                if (mPreviewedShipView.ShipComponent.gameObject.activeSelf)
                {
                    StartCoroutine(mPreviewedShipView.ShipComponent.EnableEffect());
                }
            }
            // Moves the model onto the viewport layer so it is drawn by cameras that render that
            // layer; NGUITools.SetLayer applies it to every child as well.
            NGUITools.SetLayer(mPreviewedShipTransform.gameObject, LayerUtils.LayerViewPortStaff);

            // The pivot is chosen in this order: a dummy_preview child, a selection01 child, the
            // world position of the box collider's center, and finally the ship's own position.
            Transform dummy = mPreviewedShipTransform.Find("dummy_preview");
            if (dummy == null)
            {
                dummy = mPreviewedShipTransform.Find("selection01");
            }
            if (dummy != null)
            {
                mPreviewDummyPointPosition = dummy.position;
            }
            else
            {
                BoxCollider box = mPreviewedShipTransform.GetComponent<BoxCollider>();
                if (box != null)
                {
                    Vector3 localPosition = box.center;
                    mPreviewDummyPointPosition = mPreviewedShipTransform.TransformPoint(localPosition);
                }
                else
                {
                    mPreviewDummyPointPosition = mPreviewedShipTransform.position;
                }
            }


            // A camera_preview child fixes the camera pose exactly. Without one, ProcessCameraZoom
            // fits the camera, and it needs the pivot chosen above.
            Transform cameraPositionDummy = mPreviewedShipTransform.Find("camera_preview");
            if (cameraPositionDummy == null)
            {
                ProcessCameraZoom();
            }
            else
            {
                transform.position = cameraPositionDummy.position;
                transform.rotation = cameraPositionDummy.rotation;
            }
            // Runs only on the full spawn path, so the reuse return above leaves the collider as
            // it was.
            SetBoxColliderEnable(boxColliderActive);
        }

        /// <summary>
        /// Clears all references so the next PreviewShip cannot take the reuse path and builds a
        /// fresh host. The collider is turned back on whatever it was set to before.
        /// </summary>
        public void StopPreview()
        {
            ClearPreviewedShipLevelUpFX();
            if (mPreviewedShipView != null)
            {
                mPreviewedShipView.DespawnShipGameObject();
                Destroy(mPreviewedShipView.gameObject);
                mPreviewedShipView = null;
            }
            mPreviewedShipTransform = null;
            mPreviewedShipBaseProtype = null;
            mPreview3DTransform = null;
            SetBoxColliderEnable(true);
        }

        void Update()
        {
            if (mBeAutoRotating)
            {
                // Orbits around the pivot on the world up axis at the signed speed, independent of
                // frame rate.
                transform.RotateAround(mPreviewDummyPointPosition, Vector3.up, dragRotateDampingAngle * Time.deltaTime);
            }

        }

        /// <summary>
        /// Needs a ship on display, because it reads mPreviewedShipBaseProtype and
        /// mPreviewedShipTransform directly. Mother ships get their own effect prefab.
        /// </summary>
        public void PlayPreviewdShipLevelUpFX()
        {
            if (mPreviewedShipBaseProtype.Type == (int)EnumBattleShipType.MotherShip)
            {
                mLevelUpFX = FXSpawnPool.It.SpawnFXToPoint("menu_levelup_light_mothership", mPreviewedShipTransform);
            }
            else
            {
                mLevelUpFX = FXSpawnPool.It.SpawnFXToPoint("menu_levelup_light_once", mPreviewedShipTransform);
            }

            // A selection01 child, when present, moves the effect from the ship origin to that
            // point.
            Transform dummy = mPreviewedShipTransform.Find("selection01");
            if (dummy != null)
            {
                mLevelUpFX.position = dummy.position;
            }

            // Reparented to the FX pool root. The Transform.parent setter keeps the world
            // position, so the effect stays where it was placed but no longer belongs to the ship
            // hierarchy.
            mLevelUpFX.parent = FXSpawnPool.It.Pool.transform;
            NGUITools.SetLayer(mLevelUpFX.gameObject, LayerUtils.LayerViewPortStaff);
        }

        /// <summary>
        /// Does nothing when no effect is held, so both OnDisable and StopPreview can call it in
        /// any order.
        /// </summary>
        public void ClearPreviewedShipLevelUpFX()
        {
            if (mLevelUpFX != null)
            {
                FXSpawnPool.It.DespawnFX(mLevelUpFX);
                mLevelUpFX = null;
            }
        }

        /// <summary>
        /// Keeps the camera's pitch and roll but sets its yaw to the ship's yaw plus 135 degrees.
        /// It then frames a box that contains the renderers of the "body" child itself (not its
        /// children), or else every renderer under the ship.
        /// </summary>
        void ProcessCameraZoom()
        {
            Vector3 cameraRotation = GetComponent<UnityEngine.Camera>().transform.rotation.eulerAngles;
            cameraRotation.y = mPreviewedShipTransform.rotation.eulerAngles.y + 135;
            GetComponent<UnityEngine.Camera>().transform.rotation = Quaternion.Euler(cameraRotation);

            Renderer[] rds;
            Transform body = mPreviewedShipTransform.Find("body");
            if (body != null)
            {
                rds = body.GetComponents<Renderer>();
            }
            else
            {
                rds = mPreviewedShipTransform.GetComponentsInChildren<Renderer>();
            }
            // With no renderers, only the yaw change above takes effect.
            if (rds == null || rds.Length == 0)
            {
                return;
            }

            // Same min/max union as GetBounds, applied to the world-space bounds of each renderer.
            Vector3 maxPoint = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 minPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            foreach (var rd in rds)
            {
                maxPoint = Vector3.Max(rd.bounds.max, maxPoint); ;
                minPoint = Vector3.Min(rd.bounds.min, minPoint);
            }

            Bounds bds = new Bounds(Vector3.Lerp(maxPoint, minPoint, 0.5f), maxPoint - minPoint);

            // Adjust camera
            Vector3 boundsCenter = bds.center;
            Vector3 boundsExtents = bds.extents;
            Vector3[] points = new Vector3[]{ 
                // 前四个点
                boundsCenter + new Vector3(boundsExtents.x,boundsExtents.y,boundsExtents.z),
                boundsCenter + new Vector3(boundsExtents.x,boundsExtents.y,-boundsExtents.z),
                boundsCenter + new Vector3(boundsExtents.x,-boundsExtents.y,boundsExtents.z),
                boundsCenter + new Vector3(boundsExtents.x,-boundsExtents.y,-boundsExtents.z),
                // 后四个点
                boundsCenter + new Vector3(-boundsExtents.x,boundsExtents.y,boundsExtents.z),
                boundsCenter + new Vector3(-boundsExtents.x,boundsExtents.y,-boundsExtents.z),
                boundsCenter + new Vector3(-boundsExtents.x,-boundsExtents.y,boundsExtents.z),
                boundsCenter + new Vector3(-boundsExtents.x,-boundsExtents.y,-boundsExtents.z)
            };
            List<Vector3> pointList = new List<Vector3>();
            pointList.AddRange(points);


            // Copies of the 8 corners rotated 90 degrees about the pivot, so the framing also
            // covers the ship after the camera orbits.
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Utils.Utils.RotateAround(points[i], mPreviewDummyPointPosition, Vector3.up, 90);
            }
            pointList.AddRange(points);
            // Rotating the +90 copies by -180 gives the -90 copies. Together with the originals
            // that makes 24 points.
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Utils.Utils.RotateAround(points[i], mPreviewDummyPointPosition, Vector3.up, -180);
            }
            pointList.AddRange(points);
            // Kept so OnDrawGizmosSelected can show the points last used for framing.
            mVisiblePointList.Clear();
            mVisiblePointList.AddRange(pointList);

            // Hands this camera, a 0–1 rect and the 24 points to
            // CameraTools.AdaptiveAdjustCameraPosition.
            CameraTools.AdaptiveAdjustCameraPosition(GetComponent<UnityEngine.Camera>(), new
                Rect(0, 0, 1, 1), mVisiblePointList.ToArray());

        }


        List<Vector3> mVisiblePointList = new List<Vector3>();
        /// <summary>
        /// Draws green spheres at the framing points and a larger yellow sphere at the pivot in the
        /// editor.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < mVisiblePointList.Count; i++)
            {
                Gizmos.DrawSphere(mVisiblePointList[i], 0.2f);
            }
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(mPreviewDummyPointPosition, 0.4f);
        }

        /// <summary>
        /// Unlike the parameterless version, this one neither changes the yaw nor adds rotated
        /// copies. Bounds i fills slots 8*i to 8*i+7, so two bounds give 16 points, with the second
        /// box's corners at indices 8 to 15.
        /// </summary>
        void ProcessCameraZoom(Bounds[] bounds)
        {
            Vector3[] points = new Vector3[bounds.Length * 8];
            for (int i = 0; i < bounds.Length; i++)
            {
                Bounds bds = bounds[i];
                Vector3 boundsCenter = bds.center;
                Vector3 boundsExtents = bds.extents;

                int baseIndex = 8 * i;
                points[baseIndex] = boundsCenter + new Vector3(boundsExtents.x, boundsExtents.y, boundsExtents.z);
                points[baseIndex + 1] = boundsCenter + new Vector3(boundsExtents.x, boundsExtents.y, -boundsExtents.z);
                points[baseIndex + 2] = boundsCenter + new Vector3(boundsExtents.x, -boundsExtents.y, boundsExtents.z);
                points[baseIndex + 3] = boundsCenter + new Vector3(boundsExtents.x, -boundsExtents.y, -boundsExtents.z);

                points[baseIndex + 4] = boundsCenter + new Vector3(-boundsExtents.x, boundsExtents.y, boundsExtents.z);
                points[baseIndex + 5] = boundsCenter + new Vector3(-boundsExtents.x, boundsExtents.y, -boundsExtents.z);
                points[baseIndex + 6] = boundsCenter + new Vector3(-boundsExtents.x, -boundsExtents.y, boundsExtents.z);
                points[baseIndex + 7] = boundsCenter + new Vector3(-boundsExtents.x, -boundsExtents.y, -boundsExtents.z);
            }


            CameraTools.AdaptiveAdjustCameraPosition(GetComponent<UnityEngine.Camera>(), new Rect(0, 0, 1, 1), points);
        }

        /// <summary>
        /// Stops the spin and turns the camera at once. A delta.x of -30 with factor 0.5 turns it
        /// -15 degrees and sets the later spin to -20 degrees per second; a zero or positive delta
        /// sets +20.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            if (!mEnableDragToRatate)
            {
                return;
            }

            StopAutoRotating();
            rotateAngle = delta.x * dragRotateAngleFactor;
            transform.RotateAround(mPreviewDummyPointPosition, Vector3.up, rotateAngle);
            if (rotateAngle >= 0)
            {
                dragRotateDampingAngle = DragRotateDampingAngle;
            }
            else
            {
                dragRotateDampingAngle = -DragRotateDampingAngle;
            }
        }

        /// <summary>
        /// Switches the spin on after any drag, even when PreviewShip was called with autoRotate
        /// false.
        /// </summary>
        public void DragEnd()
        {
            if (!mEnableDragToRatate)
            {
                return;
            }

            AutoRotating();
        }

        /// <summary>
        /// Does nothing until a model exists. The detail UI is given OnUIViewShipClosed, which is
        /// empty, as its close callback.
        /// </summary>
        public void OnClick()
        {
            if (!mEnableTapToViewDetails)
            {
                return;
            }

            if (mPreviewedShipTransform != null)
            {
                ShipBaseProtype curShip = mPreviewedShipBaseProtype;
                SoundManager.Instance.PlaySoundEffect(ShipUtils.GetShipSelectedSFX(curShip));

                UIViewShip.PreviewShip(curShip, OnUIViewShipClosed);
            }
        }

        public void OnUIViewShipClosed()
        {
        }

        void AutoRotating()
        {
            mBeAutoRotating = true;
        }

        void StopAutoRotating()
        {
            mBeAutoRotating = false;
        }

        /// <summary>
        /// Expects the camera's parent to have a child named "collider" with a BoxCollider. Without
        /// it, Find returns null and the call throws.
        /// </summary>
        public void SetBoxColliderEnable(bool value)
        {
            Transform parent = gameObject.transform.parent;
            parent.Find("collider").GetComponent<BoxCollider>().enabled = value;
        }


    }
}
