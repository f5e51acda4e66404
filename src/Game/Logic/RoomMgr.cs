/*
 * Tracks the other players in the room by their Uin and keeps one FleetView child object per
 * player, through a single MonoBehaviour instance. AddPlayer creates a view for a new Uin or
 * re-initialises the existing one for a known Uin. RemovePlayer and Clear destroy the views and
 * drop the entries. Both dictionaries are keyed by the same Uin and are kept in step.
 */
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.ShipModels;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 房间管理。处理其他同房间内Player信息
/// </summary>
namespace Telnenex.SailCraft.Game.Logic
{
    public class RoomMgr : MonoBehaviour
    {

        private static RoomMgr mInstance;

        public static RoomMgr Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// 所有船队预制体数据列表
        /// </summary>
        public Dictionary<int, FleetView> mFleetViewsDict = new Dictionary<int, FleetView>();

        /// <summary>
        /// 与我连通的玩家信息列表
        /// </summary>
        Dictionary<int, PlayerModel> mPlayerDict = new Dictionary<int, PlayerModel>();

        public FleetView GetFleetView(PlayerModel player)
        {
            if (!mFleetViewsDict.ContainsKey(player.Uin))
                return null;
            return mFleetViewsDict[player.Uin];

        }



        private void Awake()
        {
            // A later duplicate destroys its own GameObject, so the first instance and its room
            // state stay in place across scene loads.
            if (mInstance != null && mInstance != this)
            {
                Destroy(gameObject);
                return;
            }
            mInstance = this;
            DontDestroyOnLoad(this);
        }

        public void AddPlayer(PlayerModel player)
        {
            if (player == null)
                return;
            // A repeated Uin replaces the stored model and re-initialises the existing view,
            // because CreateFleetView's Dictionary.Add would throw on a duplicate key.
            if (!mPlayerDict.ContainsKey(player.Uin))
            {
                mPlayerDict.Add(player.Uin, player);
                CreateFleetView(player);
            }
            else
            {
                mPlayerDict[player.Uin] = player;
                UpdateFleetView(player);
            }
        }

        void CreateFleetView(PlayerModel player)
        {
            var go = new GameObject(player.Name);
            var fView = go.AddComponent<FleetView>();
            // The view is parented under the manager, so it stays in the manager's hierarchy.
            go.transform.parent = transform;
            fView.Init(player.FleetModel);
            mFleetViewsDict.Add(player.Uin, fView);
        }

        void UpdateFleetView(PlayerModel player)
        {
            if (!mFleetViewsDict.ContainsKey(player.Uin))
                return;
            var fView = mFleetViewsDict[player.Uin];
            if (fView != null)
                fView.ReInit(player.FleetModel);
        }

        void RemoveFleetView(int playerUin)
        {
            if (!mFleetViewsDict.ContainsKey(playerUin))
                return;
            var fView = mFleetViewsDict[playerUin];
            // The entry is dropped before Destroy, so lookups stop returning the view at once,
            // even though Unity destroys the object later.
            mFleetViewsDict.Remove(playerUin);
            Destroy(fView.gameObject);

        }

        public void RemovePlayer(int playerUin)
        {
            // An unknown Uin leaves both dictionaries unchanged.
            RemoveFleetView(playerUin);
            mPlayerDict.Remove(playerUin);
        }

        public PlayerModel GetPlayer(int playerUin)
        {
            if (mPlayerDict.ContainsKey(playerUin))
                return mPlayerDict[playerUin];
            return null;
        }

        public void Clear()
        {
            // This loop can run over mPlayerDict while views are removed, because RemoveFleetView
            // only changes mFleetViewsDict.
            foreach (var pair in mPlayerDict)
            {
                RemoveFleetView(pair.Value.Uin);
            }
            mPlayerDict.Clear();
        }
    }
}
