/*
 * Holds one ship's id, dead flag and skill list, filled from a server hashtable by LoadInfo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class ShipStatus
    {
        public int shipId;
        public bool dead;//若该船已死亡，就不参与计算
        public List<StShipSkill> shipSkillList = new List<StShipSkill>();

        public ShipStatus()
        {
        }

        public void LoadInfo(Hashtable tb)
        {
            shipId = Utils.Utils.LoadInt(tb, "id");
            // Only status 1 means dead; any other value counts as alive.
            dead = Utils.Utils.LoadInt(tb, "status") == 1;

            // A missing or non-array skills entry leaves the list unchanged. Loading appends to
            // the existing list rather than replacing it.
            ArrayList skillArray = tb["skills"] as ArrayList;
            if (skillArray != null)
            {
                for (int i = 0; i < skillArray.Count; i++)
                {
                    Hashtable skillHashtable = skillArray[i] as Hashtable;
                    StShipSkill shipSkill = new StShipSkill();
                    shipSkill.holdByShipId = this.shipId;
                    shipSkill.skillId = Utils.Utils.LoadInt(skillHashtable, "id");
                    shipSkill.castTimesRemain = Utils.Utils.LoadInt(skillHashtable, "amount");
                    // Each skill inherits the ship's dead flag.
                    shipSkill.holderHasBeenDestroyed = dead;

                    // Skills with an id of 0 or below are dropped. Energy cost stays 0 when the id
                    // has no prototype.
                    if (shipSkill.skillId > 0)
                    {
                        var skilProtoType = Skill.Skill.GetProtype(shipSkill.skillId);
                        if (skilProtoType != null)
                        {
                            shipSkill.castCostEnergy = skilProtoType._energy_cost;
                        }
                        shipSkillList.Add(shipSkill);
                    }
                }
            }
        }
    }
}
