/*
 * Keeps the object that carries this component alive across scene loads, starting from Awake.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common {
    public class GameNotDestory : MonoBehaviour {
        void Awake() {
            DontDestroyOnLoad(this);
        }
    }
}
