/*
 * Runs the home scene as a MonoBehaviour singleton. Awake keeps the first instance and destroys
 * any later ones. Start copies the camera preset, collects spawn point transforms from the home
 * sea surface and then moves the lobby state into its init sub-state. Ships come from the shared
 * FleetView and are placed on those points by index. Sea surfaces are looked up by name through
 * SeaSurfaceManager, and their preset cameras are cached and deactivated on first access.
 */
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.Logic
{
    using Camera = UnityEngine.Camera;
    /// <summary>
    /// 母星
    /// </summary>
    public class HomeTown : MonoBehaviour
    {
        private Camera mHomeTownCamera;
        private Camera mFleetCamera;
        private Transform mMotherShipSpawnPoint;
        private Transform mMerchantShipSpawnPoint;
        private Transform mGuildShipSpawnPoint;
        private Transform mEnergyShipSpawnPoint;
        private Transform mLabShipSpawnPoint;
        private List<Transform> mExplorationShipSpawnPointList;
        private List<Transform> mBattleShipSpawnPointList;

        private static HomeTown sInstance = null;

        public static HomeTown Instance
        {
            get { return sInstance; }
        }

		/// <summary>
		/// Looked up on every read rather than cached; the spawn point loaders read it once per
		/// probe.
		/// </summary>
		public GameObject HomeTownSeaSurface
		{
			get
			{
				return SeaSurfaceManager.Instance.GetSeaSurface("prefab_zion");
			}
		}

        public GameObject FleetSeaSurface
        {
            get
            {
                GameObject seaSurface = SeaSurfaceManager.Instance.GetSeaSurface("prefab_fleet");
                // The Camera_fleet child is searched for only while mFleetCamera is unset. Once
                // found, it is deactivated and kept, so later reads skip the search; while the
                // child is missing, every read searches again.
                if (mFleetCamera == null && seaSurface != null)
                {
                    // find camera.
                    Transform cameTransform = seaSurface.transform.Find("Camera_fleet");
                    if (cameTransform)
                    {
                        mFleetCamera = cameTransform.GetComponent<Camera>();
                        if (mFleetCamera != null)
                        {
                            mFleetCamera.gameObject.SetActive(false);
                        }
                    }
                }
                return seaSurface;
            }
        }

        public FleetView FleetView
        {
            get
            {
                FleetView fleetView =  ShareData.Instance.LocalFleetView;
                return fleetView;
            }
        }

        public Transform MotherShipSpawnPoint { get { return mMotherShipSpawnPoint; } }
		public Transform MerchantShipSpawnPoint { get { return mMerchantShipSpawnPoint; }}
		public Transform GuildShipSpawnPoint { get { return mGuildShipSpawnPoint; }}
		public Transform EnergyShipSpawnPoint { get { return mEnergyShipSpawnPoint; }}
        public Transform LabShipSpawnPoint { get { return mLabShipSpawnPoint; } }
        public List<Transform> ExplorationShipSpawnPoints{get { return mExplorationShipSpawnPointList; }}
        public List<Transform> BattleShipSpawnPointList { get { return mBattleShipSpawnPointList; } }

        public Camera HomeTownCamera
        {
			get 
            {
                if (mHomeTownCamera == null)
                {
                    // Unlike the fleet camera, this path must exist: a null result from Find makes
                    // the GetComponent call throw.
                    Transform cameTransform = HomeTownSeaSurface.transform.Find("main_ship_position/Camera");
                    mHomeTownCamera = cameTransform.GetComponent<Camera>();
                    if (mHomeTownCamera != null)
                    {
                        // Deactivated on first lookup; Start passes it to CopyPresetCameraParams.
                        mHomeTownCamera.gameObject.SetActive(false);
                    }
                }
				return mHomeTownCamera; 
			}
        }

        public Camera FleetCameraPreset
        {
            get { return mFleetCamera; }
        }

        void Awake()
        {
            // A second HomeTown logs a warning and destroys its own GameObject, leaving the first
            // as Instance.
            if (sInstance != null)
            {
                LoggerSingleton<AppLogger>.Warn(
                    "HomeTown: Another HomeTown has already been created previously. " + gameObject.name + " is goning to be destroyed.");
                GameObject.Destroy(gameObject);
                return;
            }
            sInstance = this;
        }

        void Start()
        {
            //一定要复制主摄像机的全部参数（包括局部坐标系的坐标、旋转、缩放）。
            UIUtils.CopyPresetCameraParams(Camera.main, HomeTownCamera);

            // Spawn points are collected here, so SpawnAndPlaceFunctionShips and
            // SpawnAndPlaceInFormationBattleShips need Start to have run first. Before that, the
            // lists and point transforms are null.
            LoadFunctionShipSpawnPoints();
            LoadBattleShipSpawnPoints();

            // The cast yields null when the current state is not a LobbyState, and then no
            // sub-state switch happens.
            LobbyState lobbyState = GameStateMachine.Instance.Current as LobbyState;
            if (lobbyState != null)
            {
                lobbyState.SwitchSubState(GameState.GameState.SubState.eInit);
            }
        }

        /// <summary>
        /// 生成母星的功能舰船，并放到指定的位置；
        /// </summary>
        public void SpawnAndPlaceFunctionShips()
        {
            // Function ships are spawned first and then each is moved onto its own named point.
            // Each move uses a separate point, so the order of the five moves does not change the
            // result.
            FleetView.SpawnFunctionShips();
            PlaceShipToSpawnPoint(FleetView.MotherShipView, mMotherShipSpawnPoint);
            PlaceShipToSpawnPoint(FleetView.MerchantShipView, mMerchantShipSpawnPoint);
            PlaceShipToSpawnPoint(FleetView.EnergyShipView, mEnergyShipSpawnPoint);
            PlaceShipToSpawnPoint(FleetView.LabShipView, mLabShipSpawnPoint);
            PlaceShipToSpawnPoint(FleetView.GuildShipView, mGuildShipSpawnPoint);
            PlaceExplorationShips();
        }

        private void PlaceExplorationShips()
        {
            // Pairs ship i with point i. Example: five exploration ships and three points place
            // ships 0 to 2, then log an error for ships 3 and 4, which stay where they are.
            for (int i = 0; i < FleetView.ExplorationShipViewList.Count; ++i)
            {
                ExplorationShipView explorationShipView = FleetView.ExplorationShipViewList[i];
                Transform spawnPoint = null;
                if (i < mExplorationShipSpawnPointList.Count)
                {
                    spawnPoint = mExplorationShipSpawnPointList[i];
                }
                if (spawnPoint!=null)
                {
                    PlaceShipToSpawnPoint(explorationShipView, spawnPoint);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Error("Exploration ship:{0} spawn point is null.",explorationShipView.ShipModel.Id);
                }
            }
        }

        private void PlaceShipToSpawnPoint(ShipView shipView, Transform spawnPoint)
        {
            // Spawns the GameObject only when it is not visible, so a ship already shown is moved
            // rather than recreated.
            if (! shipView.ShipGameObjectVisible)
            {
                shipView.SpawnShipGameObject();
            }
            // World position and Euler rotation are copied from the point. Scale is not taken from
            // the point but set to one in local space.
            shipView.ShipGameObject.transform.position = spawnPoint.position;
            shipView.ShipGameObject.transform.eulerAngles = spawnPoint.eulerAngles;
            shipView.ShipGameObject.transform.localScale = Vector3.one;

            shipView.ShipComponent.RestoreStatusInHomeTown();
        }

        /// <summary>
        /// 隐藏母星的功能舰船；
        /// </summary>
        public void DespawnFunctionShips()
        {
            FleetView.DespawnFunctionShips();
        }

        public void SpawnAndPlaceInFormationBattleShips()
        {
            FleetView.SpawnInFormationBattleShips();

            for (int i = 0; i < FleetView.InFormationBattleShipViewList.Count; ++i)
            {
                ShipView shipView = FleetView.InFormationBattleShipViewList[i];
                // Every in-formation view must hold a BattleShipModel; otherwise the as cast gives
                // null and the next line throws.
                BattleShipModel battleShipModel = shipView.ShipModel as BattleShipModel;
                ShipShapeProtype shipShapeProtype = DataBase.Instance.GetShipShapeProtype(battleShipModel.Protype.Shape);
                LoggerSingleton<AppLogger>.Info("{0} Ship: {1} Shape Priority: {2}", shipView.name, battleShipModel.GetShipNameText(), shipShapeProtype.priority);

                Transform spawnPoint = null;
                // Ships beyond the number of battle points are skipped without a log, unlike
                // exploration ships.
                if (i < mBattleShipSpawnPointList.Count)
                {
                    spawnPoint = mBattleShipSpawnPointList[i];
                }
                if (spawnPoint!=null)
                {
                    PlaceShipToSpawnPoint(shipView, spawnPoint);
                }
            }
        }

        public void DespawnInFormationBattleShips()
        {
            FleetView.DespawnInFormationBattleShips();
        }

        public void SetHomeTownSeaSurfaceActive(bool active)
        {
			// Passing false returns with no change. Passing true hands prefab_zion to
			// EnableSingleSurface, provided that surface exists.
			if (HomeTownSeaSurface == null || !active)
			{
				return;
			}
			SeaSurfaceManager.Instance.EnableSingleSurface("prefab_zion");
        }

        public void SetFleetSeaSurfaceActive(bool active)
        {
            // Same rule for the fleet surface. Reading FleetSeaSurface here also triggers the
            // one-time fleet camera lookup.
            if (FleetSeaSurface == null || !active)
            {
                return;
            }
            SeaSurfaceManager.Instance.EnableSingleSurface("prefab_fleet");
        }

        private void LoadFunctionShipSpawnPoints()
        {
            // All function ship points sit under main_ship_position. A missing dummy leaves its
            // field null, and placing a ship onto it would throw.
            string homeSpawnPoint = "main_ship_position";
            mMotherShipSpawnPoint = HomeTownSeaSurface.transform.Find(string.Format("{0}/{1}", homeSpawnPoint, "dummy_mothership"));
            mMerchantShipSpawnPoint = HomeTownSeaSurface.transform.Find(string.Format("{0}/{1}", homeSpawnPoint, "dummy_merchantship"));
            mEnergyShipSpawnPoint = HomeTownSeaSurface.transform.Find(string.Format("{0}/{1}", homeSpawnPoint, "dummy_energyship"));
            mLabShipSpawnPoint = HomeTownSeaSurface.transform.Find(string.Format("{0}/{1}", homeSpawnPoint, "dummy_labship"));
            mGuildShipSpawnPoint = HomeTownSeaSurface.transform.Find(string.Format("{0}/{1}", homeSpawnPoint, "dummy_guildship"));
            LoadExplorationShipSpawnPoints();
        }

        private void LoadExplorationShipSpawnPoints()
        {
            mExplorationShipSpawnPointList = new List<Transform>();
            int index = 1;
            while (true)
            {
                // Probes numbered children from 01 upward and stops at the first missing one, so
                // with 01, 02 and 04 present only two points load. D2 pads to two digits: index 7
                // probes _07 and index 12 probes _12.
                string name = string.Format("main_ship_position/dummy_explorationship_{0:D2}", index);
                Transform dummy = HomeTownSeaSurface.transform.Find(name);
                LoggerSingleton<AppLogger>.Info("Dummy Name : {0}  Dummy : {1}",name,dummy);
                if (dummy == null)
                {
                    break;
                }
                mExplorationShipSpawnPointList.Add(dummy);
                ++index;
            }
        }

        private void LoadBattleShipSpawnPoints()
        {
            // Same probing scheme for the battle ship points, without the per-probe log.
            mBattleShipSpawnPointList = new List<Transform>();
            int index = 1;
            while (true)
            {
                string name = string.Format("main_ship_position/dummy_battleship_{0:D2}", index);
                Transform dummy = HomeTownSeaSurface.transform.Find(name);
                if (dummy == null)
                {
                    break;
                }
                mBattleShipSpawnPointList.Add(dummy);
                ++index;
            }
        }
    }
}
