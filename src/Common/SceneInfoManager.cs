/*
 * Holds scene names and scene asset paths as static strings, plus a Levels array built from the
 * paths.
 */
namespace Telnenex.SailCraft.Common
{
    using UnityEngine;

    public class SceneInfoManager
    {
        public SceneInfoManager()
        {

        }

        #region BootScene
        public static string SCENE_NAME_BOOT = "boot";
        public static string SCENE_NAME_HOMETOWN = "hometown";
        public static string SCENE_NAME_GUIDE = "guide";
        public static string SCENE_NAME_PLAYGROUND = "playground";
        public static string SCENE_NAME_REBOOT = "reboot";

        //scenes index
        public static string SCENE_PATH_BOOT = "Assets/Scenes/boot.unity";
        public static string SCENE_PATH_MAIN = "Assets/Scenes/hometown.unity";
        public static string SCENE_PATH_PLAYGROUND = "Assets/Scenes/playground.unity";
        public static string SCENE_PATH_GUIDE = "Assets/Scenes/guide.unity";
        public static string SCENE_PATH_REBOOT = "Assets/Scenes/reboot.unity";
        /// <summary>
        /// Static initializers run in textual order, so the path fields above are already set when
        /// this array is built. The array copies their references at that moment, so reassigning a
        /// path field later leaves Levels unchanged. Its order is boot, hometown, playground,
        /// guide, reboot, which differs from the order of the name fields.
        /// </summary>
        public static string[] Levels = {
                                          SCENE_PATH_BOOT,
                                          SCENE_PATH_MAIN,
                                          SCENE_PATH_PLAYGROUND,
                                          SCENE_PATH_GUIDE,
                                          SCENE_PATH_REBOOT
                                        };
        #endregion
    }
}
