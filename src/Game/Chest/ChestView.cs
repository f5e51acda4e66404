/*
 * Turns the parameterless OnChestOpen and OnChestShake calls this component receives into the
 * public callbacks, skipping any callback left unassigned.
 */
using UnityEngine;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Chest
{
    public class ChestView : MonoBehaviour
    {
        public System.Action onChestOpen;
        public System.Action onChestShake;

        void OnChestOpen()
        {
            if (onChestOpen != null)
            {
                onChestOpen();
            }
        }

        void OnChestShake()
        {
            if (onChestShake != null)
            {
                onChestShake();
            }
        }
    }
}
