/*
 * Debug overlay that lists every tutorial key with its server state and lets each one be toggled.
 * A bulk button flips all of them at once by setting or clearing that key's bit in the manager's
 * tutorial state mask. The component is attached lazily to the GameStateMachine object.
 */
using Telnenex.SailCraft.Game.GameState;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionTest : MonoBehaviour
    {
        public static TuitionTest mInstance;
        public static TuitionTest Instance
        {
            get
            {
                // Reuses a component already on the state machine object before adding a new one,
                // so repeated access does not stack instances.
                if (mInstance == null)
                {
                    mInstance = GameStateMachine.Instance.GetComponent<TuitionTest>();
                    if (mInstance == null)
                        mInstance = GameStateMachine.Instance.gameObject.AddComponent<TuitionTest>();
                }
                return mInstance;
            }
        }

        public bool debug = false;
        public bool open = false;

        void Update()
        {
            if(!debug)
            {
                // Once disabled it is not re-enabled here, and a disabled component also gets no
                // OnGUI calls, so the overlay only draws while debug is true.
                this.enabled = false;
            }
        }

        void OnGUI()
        {
            if (GUILayout.Button(open ? "Close" : "Open"))
                open = !open;
            if (open)
            {
                // Stays true only if every key reports done, in which case the bulk button resets
                // all instead of completing all.
                bool allSet = true;
                var it = TuitionMgr.Instance.DictTuitionId.GetEnumerator();
                while (it.MoveNext())
                {
                    var state = TuitionMgr.Instance.CheckServerState(it.Current.Key);
                    if (!state)
                    {
                        allSet = false;
                    }
                    if (GUILayout.Button(it.Current.Key + (state ? " : Done" : " : Doing")))
                        SetTuition(it.Current.Key, !state);
                }

                if (GUILayout.Button(allSet ? "Reset All" : "Done All"))
                {
                    it = TuitionMgr.Instance.DictTuitionId.GetEnumerator();
                    while (it.MoveNext())
                        SetTuition(it.Current.Key, !allSet);
                }
            }
        }

        void SetTuition(string key, bool done)
        {
            if (TuitionMgr.Instance.DictTuitionId.ContainsKey(key))
            {
                int index = TuitionMgr.Instance.DictTuitionId[key];
                if (done)
                {
                    uint state = TuitionMgr.Instance.tuitionState;
                    // Example: index 3 gives 1 << 3 = 8, so OR sets bit 3, and the AND with ~8 in
                    // the other branch clears it, leaving all other bits unchanged.
                    state = state | (uint)(1 << index);
                    TuitionMgr.Instance.SetTuitionState(state);
                }
                else
                {
                    uint state = TuitionMgr.Instance.tuitionState;
                    state = state & ~(uint)(1 << index);
                    TuitionMgr.Instance.SetTuitionState(state);
                }
            }
        }
    }
}
