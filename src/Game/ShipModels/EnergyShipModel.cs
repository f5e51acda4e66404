/*
 * Keeps the client-side state of an energy ship, looking up its current and next-level prototypes
 * in the shared database and applying server replies to ship operations. LoadInfo reads the ship
 * table and, for unlocked ships, refreshes both prototypes. The response handler reloads the ship
 * from the reply, raises upgrade notifications, then completes and removes the pending callback
 * stored under the reply's transaction.
 */
using System.Collections;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.ShipModels
{
    public class EnergyShipModel : FunctionShipModel
    {
        public EnergyShipProtype Protype { get; private set; }

        public EnergyShipProtype NextLevelProtype { get; private set; }

        public EnergyShipModel(int ownerPlayerUin)
        {
            OwnerPlayerUin = ownerPlayerUin;
        }

        public override void LoadInfo(Hashtable infoHashtable)
        {
            base.LoadInfo(infoHashtable);
            // Locked ships skip the lookup, so Protype and NextLevelProtype keep whatever they
            // held before, which may be null.
            if (!IsLock)
            {
                Protype = DataBase.Instance.GetFunctionShipProtype<EnergyShipProtype>(Level);
                NextLevelProtype = DataBase.Instance.GetFunctionShipProtype<EnergyShipProtype>(Level + 1);
                ReadProtype(Protype);
            }
        }

        protected override void OnRequestShipOperationResponse(NetonTalk talk)
        {
            if (!HandleRequestErrorTalk(talk))
            {
                return;
            }
            NetonMsg responseMsg = talk.GetResponseMsg();
            Hashtable responseHashtable = responseMsg.GetPayloadHashtable();
            if (!ShipModel.DictOnRequestShipOperationResponse.ContainsKey(responseMsg.transaction))
            {
                return;
            }
            if (!responseHashtable.Contains("data"))
            {
                return;
            }
            Hashtable requestHashtable = talk.GetRequestMsg().GetPayloadHashtable();
            string subCmd = Utils.Utils.LoadString(requestHashtable, "subcmd");
            // The upgrade cost must be read from NextLevelProtype before LoadInfo runs, because
            // reloading at the new level replaces NextLevelProtype with the one above it. For a
            // ship going from level 3 to 4, the reported cost is level 4's cost.
            CostStruct costStruct = null;
            if (subCmd == KeySubcmdUpgrade)
            {
                costStruct = NextLevelProtype.Cost;
            }

            Hashtable dataHashtable = Utils.Utils.LoadHashtable(responseHashtable, "data");
            Hashtable shipHashtable = Utils.Utils.LoadHashtable(dataHashtable, KeyShipInfo);
            LoadInfo(shipHashtable);

            if (subCmd == KeySubcmdUpgrade)
            {
                if (ShareData.Instance.LocalPlayer.OnEnergyShipUpgrade != null)
                {
                    ShareData.Instance.LocalPlayer.OnEnergyShipUpgrade(this);
                }
            }

            if (subCmd == KeySubcmdUpgrade && costStruct != null)
            {
                SDKBridge.Instance.OnEventEnergyShipUpgrade(this, costStruct);
            }

            // The callback is invoked before it is removed. Replies with no registered transaction
            // or no data entry returned earlier and leave the dictionary untouched.
            ShipModel.DictOnRequestShipOperationResponse[responseMsg.transaction](EnumFaildType.None);
            ShipModel.DictOnRequestShipOperationResponse.Remove(responseMsg.transaction);
        }

        public override int TopLevel()
        {
            // Returns the highest key in the energy ship table, or 0 when the table is empty.
            int result = 0;
            foreach (var kv in DataBase.Instance.DictEnergyShipProtype)
            {
                if (result < kv.Key)
                    result = kv.Key;
            }
            return result;
        }
    }
}
