/*
 * Exposes the most recently awakened VOBase as a static instance, cleared whenever a VOBase is
 * destroyed; VO singletons parent under it.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
    //楼层
    public class VOBase : MonoBehaviour
    {
        private static VOBase mInstance;

        public static VOBase It
        {
            get { return mInstance; }
        }

        private void Awake()
        {
            mInstance = this;
        }

        private void OnDestroy()
        {
            mInstance = null;
        }
    }
}
