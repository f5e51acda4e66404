/*
 * Keeps the local player's model, and a FleetView built from it, on a lazily created shared
 * instance. InitLocalPlayer attaches the FleetView to a new GameObject that survives scene loads;
 * Clear destroys that object and drops both references. A tutorial helper can overwrite some of
 * the player's values.
 */
namespace Telnenex.SailCraft.Game.Common
{
    using SailCraft.Common;
    using SailCraft.Game;
    using SailCraft.Game.Ships;
    using SailCraft.Game.Tuition;

    using UnityEngine;

    public class ShareData
    {
        private static ShareData mInstance;
        #region property

        public Game.ShipModels.PlayerModel LocalPlayer { get; private set; }
        public FleetView LocalFleetView { get; private set; }
        #endregion

        public ShareData() { }

        public static ShareData Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ShareData();
                }
                return mInstance;
            }
        }

        public void InitLocalPlayer(Game.ShipModels.PlayerModel playerModel)
        {
            // Each call creates a new persistent object, and Clear destroys only the one the
            // LocalFleetView property points to at that time.
            GameObject _localPlayerObj = new GameObject("LocalPlayer");
            GameObject.DontDestroyOnLoad(_localPlayerObj);

            LocalPlayer = playerModel;
            LocalFleetView = _localPlayerObj.AddComponent<FleetView>();
            // FleetView.Init receives the model's FleetModel, so playerModel has to be non-null
            // here.
            LocalFleetView.Init(LocalPlayer.FleetModel);
        }

        public void Clear() {
            if (LocalFleetView != null) {
                GameObject.Destroy(LocalFleetView.gameObject);
            }

            LocalPlayer = null;
            LocalFleetView = null;
        }


        public void FakeLocalPlayerDataBeforeSecondBattleTuitionDone() {
            if (LocalPlayer != null && Game.Tuition.TuitionMgr.Instance != null
                && Game.Tuition.TuitionMgr.Instance.GetTuition("SecondBattle") != null) {
                var tuition = Game.Tuition.TuitionMgr.Instance.GetTuition("SecondBattle") as TuitionSecondBattle;
                // Values are replaced only while the SecondBattle tutorial exists and is not done:
                // MedalNum 60, LeagueLevel 1, Mineral 10 and Gold 1005.
                if (!tuition.IsDone) {
                    LoggerSingleton<AppLogger>.Debug("Fake local player basic info before second battle tuition");
                    LocalPlayer.MedalNum = 60;
                    LocalPlayer.LeagueLevel = 1;
                    LocalPlayer.Mineral = 10;
                    LocalPlayer.Gold = 1005;
                }
            }
        }
    }
}
