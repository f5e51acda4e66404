/*
 * Keeps one 3D preview rig per string key and shows a ship model in a UI viewport through it. A
 * rig is instantiated the first time its key is used, shifted along x so rigs do not overlap,
 * hidden, and kept across scene loads. `PreviewShip` activates it, ties its camera's `UIViewport`
 * to two UI anchor transforms and the main UI camera, sets the field of view, and hands the ship
 * to the camera's `View360`. Closing only stops and hides a rig; destroying also removes it from
 * the dictionary, so the next use of that key builds a new one. The manager is a lazily created
 * shared instance.
 */
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Camera {
    public class PreviewShipControlMgr {
        /// <summary>
        /// World-unit x spacing between rigs. For example, the third rig created is shifted by 200.
        /// </summary>
        private const float SHIFT_AT_X_PER_PREVIEW = 100;

        private static PreviewShipControlMgr mInstance;
        private Dictionary<string, Transform> mPreview3DShipDict = new Dictionary<string, Transform>();
        /// <summary>
        /// Counts every rig ever created and is never decreased, so keys created after a removal do
        /// not reuse an old offset.
        /// </summary>
        private int mPreviewCreatedCount = 0;

        public const string DEFAULT_PREVIEW_SHIP_3D = "Preview3D";

        public PreviewShipControlMgr() {
        }

        /// <summary>
        /// Created on first access and then reused for every caller.
        /// </summary>
        public static PreviewShipControlMgr Instance {
            get {
                if (mInstance == null) {
                    mInstance = new PreviewShipControlMgr();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Returns the existing rig for the key, or builds one from "UIPrefabs/other/Preview3D". A
        /// new rig is stored before it is positioned, and it starts inactive.
        /// </summary>
        private Transform GetPreView3DTransform(string preview3DKey) {
            Transform preview3DShipTransform = null;
            if (!mPreview3DShipDict.ContainsKey(preview3DKey)) {
                var go = Object.Instantiate(Resources.Load("UIPrefabs/other/Preview3D")) as GameObject;
                preview3DShipTransform = go.transform;

                mPreview3DShipDict.Add(preview3DKey, preview3DShipTransform);
                // Offset uses the number of previews created so far, so the first preview keeps its
                // prefab position and each later one gets its own offset, even after removals.
                preview3DShipTransform.localPosition = new Vector3(preview3DShipTransform.localPosition.x + mPreviewCreatedCount * SHIFT_AT_X_PER_PREVIEW, preview3DShipTransform.localPosition.y, preview3DShipTransform.localPosition.z);
                mPreviewCreatedCount++;
                go.SetActive(false);
                Object.DontDestroyOnLoad(go);
            } else {
                preview3DShipTransform = mPreview3DShipDict[preview3DKey];
            }
            return preview3DShipTransform;
        }

        /// <summary>
        /// 显示/更新某个3D场景的预览效果
        /// 每个需要预览的地方，用不同的预览坐标
        /// </summary>
        /// <param name="shipBaseProtype"></param>
        /// <param name="viewportAnchorTopLeft"></param>
        /// <param name="viewportAnchorBottomRight"></param>
        public void PreviewShip(string preview3DKey, ShipBaseProtype shipBaseProtype, Transform viewportAnchorTopLeft, Transform viewportAnchorBottomRight, bool autoRotate = true, bool enableDragToRotate = true, bool enableTapToViewDetails = true, bool IsShowHighLightEffect = false, EnumShipQuality shipQuality = EnumShipQuality.Common, bool boxColliderActive = true, int fieldOfView = 30) {
            // A null prototype returns before any rig is created or shown.
            if (shipBaseProtype == null) {
                return;
            }

            var preview3DTransform = this.GetPreView3DTransform(preview3DKey);
            preview3DTransform.gameObject.SetActive(true);
            // The rig's child named "camera" carries the viewport, `View360` and `Camera`
            // components that are used below.
            var camera = preview3DTransform.Find("camera");

            var viewPort = camera.GetComponent<UIViewport>();
            viewPort.topLeft = viewportAnchorTopLeft;
            viewPort.bottomRight = viewportAnchorBottomRight;
            viewPort.sourceCamera = UIMgr.Instance.MainUICamera;

            var view360 = camera.GetComponent<View360>();
            var cameraComp = camera.GetComponent<UnityEngine.Camera>();
            if (cameraComp != null) {
                cameraComp.fieldOfView = fieldOfView;
            }

            // Unity's bool check on the component is false when it is absent, so the rig is shown
            // without a ship in that case.
            if (view360) {
                view360.PreviewShip(preview3DTransform, shipBaseProtype, autoRotate, enableDragToRotate, enableTapToViewDetails, IsShowHighLightEffect, shipQuality, boxColliderActive);
            }
        }
        /// <summary>
        /// Like `PreviewShip`, this creates and activates a rig if the key is new.
        /// </summary>
        public void PlayPreviewShipLevelupFX(string preview3DKey) {
            var preview3DTransform = this.GetPreView3DTransform(preview3DKey);
            preview3DTransform.gameObject.SetActive(true);
            var camera = preview3DTransform.Find("camera");

            var view360 = camera.GetComponent<View360>();
            if (view360) {
                view360.PlayPreviewdShipLevelUpFX();
            }
        }

        /// <summary>
        /// Unknown keys are ignored. The rig stays in the dictionary and is reused when it is shown
        /// again.
        /// </summary>
        public void ClosePreview(string preview3DKey) {
            if (mPreview3DShipDict.ContainsKey(preview3DKey)) {
                var preview3DTransform = mPreview3DShipDict[preview3DKey];

                var camera = preview3DTransform.Find("camera");
                var view360 = camera.GetComponent<View360>();
                if (view360) {
                    view360.StopPreview();
                }

                preview3DTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 在场景destroy时，destroy对应的3D预览场景
        /// </summary>
        /// <param name="preview3DKey"></param>
        public void DestroyPreview(string preview3DKey) {
            // Stopping the preview first lets `View360` clean up before the object is destroyed.
            // The key is then dropped so that a later use rebuilds the rig.
            this.ClosePreview(preview3DKey);
            if (mPreview3DShipDict.ContainsKey(preview3DKey)) {
                var preview3DTransform = mPreview3DShipDict[preview3DKey];
                Object.Destroy(preview3DTransform.gameObject);
                mPreview3DShipDict.Remove(preview3DKey);
            }
        }

        public void CloseAllPreview() {
            // `ClosePreview` does not change the dictionary, so it can be called while iterating
            // over it.
            foreach (var preview in mPreview3DShipDict) {
                ClosePreview(preview.Key);
            }
        }
    }
}
