
/*
 * Reads Application.version on first use and caches it; if the value is empty, it is read again on
 * every later access.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Utils {
    public class BundleVersionChecker {

        private static string mBundleVersion = string.Empty;
        public static string BundleVersion {
            get {
                if (string.IsNullOrEmpty(mBundleVersion)) {
                    mBundleVersion = Application.version;
                }
                return mBundleVersion;
            }
        }
    }
}
