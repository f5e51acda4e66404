/*
 * Previews one ship prototype on a dedicated sea surface, with a camera the player orbits by
 * dragging. OnInit takes the prototype and a close callback and creates a holder ShipView under
 * this node. OnOpenNode fills the labels, enables the surface and spawns the ship. Only if the
 * spawn succeeds does it clone the surface camera, deactivate the main camera, turn off the
 * commander's camera controls and register the clone with the screen raycaster. OnCloseNode
 * despawns the ship, then undoes each of those steps and restores the saved control flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIViewShip : UINode
    {
        public GameObject space;
        public UILabel labelShipName;
        public UILabel labelShipDescription;

        [Tooltip("为了方便理解，这里的角速度的单位的不是弧度，而是角度")]
        public float angularVelocity;
        /// <summary>
        /// Degrees of orbit per pixel of drag: with angularVelocity 360 and a standard width of
        /// 1280 this is 0.28125, so a drag across the full standard width turns one full circle.
        /// </summary>
        float mAngularVelocityInterval;

        Transform mCamera;
        GameObject mMainCamera;
        ShipBaseProtype mShipBaseProtype;
        ShipView mViewedShipView;
        /// <summary>
        /// Called after Close when the close button is clicked.
        /// </summary>
        UINode.VoidDelegate mOnCloseDelegate;

        /// <summary>
        /// Camera pose and orbit pivot, both found on the spawned ship; cleared in DespawnShip.
        /// </summary>
        Transform mCameraPreviewDummyPoint;
        Transform mPointPreviewDummyPoint;

        bool mShipSpawned;

        /// <summary>
        /// Commander camera flags saved in BackupCamera and written back in RecoverCamera.
        /// </summary>
        bool mEnableMoveCamera, 
            mEnableRotCamera, 
            mEnableZoomCamera;
        

        void Awake()
        {
            mAngularVelocityInterval = angularVelocity / UICommon.BaseAspect.Instance.StandardWidth;
        }

        public override bool OnInit(params object[] param)
        {
            // Needs the prototype and the callback in that order; with fewer parameters the node
            // does not initialise.
            if (param.Length < 2)
            {
                return false;
            }
            mShipBaseProtype = param[0] as ShipBaseProtype;
            mOnCloseDelegate = param[1] as VoidDelegate;

            mViewedShipView = new GameObject("PreviewedShip").AddComponent<ShipView>();
            mViewedShipView.transform.parent = this.transform;

            if (mShipBaseProtype == null)
            {
                return false;
            }

            return base.OnInit(param);
        }

        public override void OnOpenNode()
        {
            InitUI();
            LoadSeaSurface();
            SpawnShip();
            // Without a spawned ship, the camera swap and base.OnOpenNode are both skipped.
            if (!mShipSpawned)
            {
                return;
            }
            BackupCamera();

            base.OnOpenNode();
        }

        public override void OnCloseNode()
        {
            DespawnShip();
            RecoverCamera();

            base.OnCloseNode();
        }

        public void OnDrag()
        {
            // Only drags on the space object orbit the camera: dx 40 at 0.28125 turns it 11.25
            // degrees about the vertical axis through the pivot.
            if (UICamera.currentTouch.dragged == space)
            {
                float dx = UICamera.currentTouch.delta.x;
                if (mCamera != null)
                {
                    mCamera.transform.RotateAround(mPointPreviewDummyPoint.position, Vector3.up, dx * mAngularVelocityInterval);
                }
            }
        }

        private void InitUI()
        {
            if(mShipBaseProtype != null)
            {
                // Any prototype that is not a battle ship is treated as a function ship and gets
                // the None quality color.
                if (mShipBaseProtype is BattleShipProtype)
                {
                    labelShipName.text = ShipUtils.GetBattleShipTitleWithLevel(mShipBaseProtype as BattleShipProtype);
                    ShipUtils.SetBattleShipTitleTextGradientColor(labelShipName, (mShipBaseProtype as BattleShipProtype).Quality);
                }
                else  
                {
                    labelShipName.text = ShipUtils.GetFunctionShipTitleWithLevel(mShipBaseProtype as FunctionShipBaseProtype);
                    ShipUtils.SetBattleShipTitleTextGradientColor(labelShipName, EnumShipQuality.None);
                }

                labelShipDescription.text = Localization.MyLocalization.GetString(mShipBaseProtype.Desc, true);
            }
            else
            {
                Close();
            }
        }

        void LoadSeaSurface()
        {
            SeaSurface.SeaSurface sea = SeaSurfaceManager.Instance.EnableSingleSurface("prefab_ship_show");
            // The surface's child named "Camera" is the source that BackupCamera clones.
            mCamera = sea.gameObject.transform.Find("Camera");
        }

        void SpawnShip()
        {
            GameObject shipTmp = mViewedShipView.SpawnShipGameObjectWithProtype(mShipBaseProtype);
            mShipSpawned = shipTmp != null;
            if (shipTmp != null)
            {
                mCameraPreviewDummyPoint = shipTmp.transform.Find("show_camera_preview");
                mPointPreviewDummyPoint = shipTmp.transform.Find("dummy_preview");
            }
            else
            {
                Close();
            }
        }

        void DespawnShip()
        {
            mCameraPreviewDummyPoint = null;
            mPointPreviewDummyPoint = null;
            if (mViewedShipView != null)
            {
                mViewedShipView.DespawnShipGameObject();
                UnityEngine.Object.Destroy(mViewedShipView.gameObject);
            }
        }

        void BackupCamera()
        {
            // The original is deactivated before cloning, so the clone starts inactive and must be
            // enabled explicitly afterwards.
            mCamera.gameObject.SetActive(false);

            mCamera = UnityEngine.Object.Instantiate(mCamera.gameObject).transform;
            mCamera.parent = null;

            mCamera.gameObject.SetActive(true);

            mEnableMoveCamera = Logic.Commander.Instance.EnableMoveCamera;
            mEnableRotCamera = Logic.Commander.Instance.EnableRotateCamera;
            mEnableZoomCamera = Logic.Commander.Instance.EnableZoomCamera;
            Logic.Commander.Instance.EnableMoveCamera = false;
            Logic.Commander.Instance.EnableRotateCamera = false;
            Logic.Commander.Instance.EnableZoomCamera = false;

            mMainCamera = UnityEngine.Camera.main.gameObject;
            mMainCamera.SetActive(false);

            ScreenRaycaster screen = UserInput.Instance.GetComponent<ScreenRaycaster>();
            List<UnityEngine.Camera> cameras = new List<UnityEngine.Camera>(screen.Cameras);
            cameras.Add(mCamera.GetComponent<UnityEngine.Camera>());
            screen.Cameras = cameras.ToArray();

            // With the MainCamera tag copied and the old main camera inactive, Camera.main
            // resolves to the clone.
            mCamera.tag = mMainCamera.tag;
            UnityEngine.Camera cameraTmp = mCamera.GetComponent<UnityEngine.Camera>();
            // Removes both UI layers from the clone's culling mask.
            int mask = ~((int)LayerUtils.LayerMaskUI | (int)LayerUtils.LayerMaskUIToppest);
            cameraTmp.cullingMask &= mask;
            // Needs the camera pose point found in SpawnShip, which is why BackupCamera runs only
            // after a successful spawn.
            mCamera.transform.position = mCameraPreviewDummyPoint.position;
            mCamera.transform.rotation = mCameraPreviewDummyPoint.rotation;
        }

        void RecoverCamera()
        {
            // The raycaster step is skipped when the input object is already gone, but the flags,
            // the clone and the main camera are still restored.
            if (UserInput.Instance != null && UserInput.Instance.transform != null && mCamera != null)
            {
                ScreenRaycaster screen = UserInput.Instance.GetComponent<ScreenRaycaster>();
                List<UnityEngine.Camera> cameras = new List<UnityEngine.Camera>(screen.Cameras);
                cameras.Remove(mCamera.GetComponent<UnityEngine.Camera>());
                screen.Cameras = cameras.ToArray();
                mCamera.tag = "Untagged";
            }

            Logic.Commander.Instance.EnableMoveCamera = mEnableMoveCamera;
            Logic.Commander.Instance.EnableRotateCamera = mEnableRotCamera;
            Logic.Commander.Instance.EnableZoomCamera = mEnableZoomCamera;
            if (mCamera != null)
            {
            	UnityEngine.Object.Destroy(mCamera.gameObject);
            }
            if (mMainCamera != null)
            {
                mMainCamera.SetActive(true);
            }
        }

        public void OnButtonCloseClick()
        {
            Close();
            if (mOnCloseDelegate != null)
            {
                mOnCloseDelegate();
            }
        }

        public void OnButtonShareClick()
        {
            LoggerSingleton<AppLogger>.Info("button share clicked.");
        }

        public static void PreviewShip(ShipBaseProtype protype, UINode.VoidDelegate onCloseDelegate)
        {
            // Parameters are passed in the order OnInit reads them: the prototype, then the
            // callback.
            UIMgr.Instance.Push("UIViewShip", null, false, new object[] { protype, onCloseDelegate });
        }
    }//E.ps
}
