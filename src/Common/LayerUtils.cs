/*
 * Central list of the game's layer names. It also holds the matching layer masks and layer
 * indices, resolved once from those names when the class is first used. Two helpers move parts of
 * a hierarchy onto a given layer.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common {
    public class LayerUtils {
        // 层名常量
        public const string LayerNameShipShapeCell = "ShipShapeCell";
        public const string LayerNameChessBoardCell = "ChessBoardCell";
        public const string LayerNameShip = "Ship";
        public const string LayerNameUI = "UI";
        public const string LayerNameUIToppest = "UIToppest";
        public const string LayerNameViewPortStaff = "ViewPortStaff";
        public const string LayerNameGroundCollider = "GroundCollider";
        public const string LayerNameGuide = "Guide";
        public const string LayerNameTransparentFX = "TransparentFX";
        public const string LayerNameEveryplayHudCamera = "EveryplayHudCamera";
        public const string LayerNameExit = "Exit";

        // 层掩码常量
        public static LayerMask LayerMaskShipShapeCell = LayerMask.GetMask(LayerNameShipShapeCell);
        /// <summary>
        /// Masks are bit sets used by raycasts and culling. A name missing from the project's layer
        /// settings gives an empty mask here, not an error.
        /// </summary>
        public static LayerMask LayerMaskChessBoardCell = LayerMask.GetMask(LayerNameChessBoardCell);
        public static LayerMask LayerMaskShip = LayerMask.GetMask(LayerNameShip);
        public static LayerMask LayerMaskUI = LayerMask.GetMask(LayerNameUI);
        public static LayerMask LayerMaskUIToppest = LayerMask.GetMask(LayerNameUIToppest);
        public static LayerMask LayerMaskViewPortStaff = LayerMask.GetMask(LayerNameViewPortStaff);
        public static LayerMask LayerMaskGroundCollider = LayerMask.GetMask(LayerNameGroundCollider);
        public static LayerMask LayerMaskGuide = LayerMask.GetMask(LayerNameGuide);
        public static LayerMask LayerMaskEveryplayHudCamera = LayerMask.GetMask(LayerNameEveryplayHudCamera);
        public static LayerMask LayerMaskExit = LayerMask.GetMask(LayerNameExit);

        // 层常量(慎用, 尽量用层名常量做转化, 如果不知道, 也请检查功能效果是否正常)
        public static int LayerChessBoardCell = LayerMask.NameToLayer(LayerNameChessBoardCell);
        /// <summary>
        /// These hold layer indices (0–31), not masks, and an unknown name gives -1. An index and a
        /// mask are not interchangeable: index 8 is mask 1 &lt;&lt; 8 = 256.
        /// </summary>
        public static int LayerShipShapeCell = LayerMask.NameToLayer(LayerNameShipShapeCell);
        public static int LayerShip = LayerMask.NameToLayer(LayerNameShip);
        public static int LayerUI = LayerMask.NameToLayer(LayerNameUI);
        public static int LayerUIToppest = LayerMask.NameToLayer(LayerNameUIToppest);
        public static int LayerViewPortStaff = LayerMask.NameToLayer(LayerNameViewPortStaff);
        public static int LayerGroundCollider = LayerMask.NameToLayer(LayerNameGroundCollider);
        public static int LayerGuide = LayerMask.NameToLayer(LayerNameGuide);
        public static int LayerTransparentFX = LayerMask.NameToLayer(LayerNameTransparentFX);
        public static int LayerEveryplayHudCamera = LayerMask.NameToLayer(LayerNameEveryplayHudCamera);
        public static int LayerExit = LayerMask.NameToLayer(LayerNameExit);

        /// <summary>
        /// Moves the GameObject of each active ParticleSystem under trans, including one on trans
        /// itself, onto the layer. NGUITools.SetLayer also recurses into that object's children, so
        /// objects below a particle system change too.
        /// </summary>
        public static void SetParticlesToLayer(Transform trans, int layer) {
            ParticleSystem[] particlesSystems = trans.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particlesSystems.Length; i++) {
                NGUITools.SetLayer(particlesSystems[i].gameObject, layer);
            }
        }

        /// <summary>
        /// Finds the flag by the fixed path body/flag relative to trans. A ship with a different
        /// hierarchy is left untouched. The flag and all its children take the layer.
        /// </summary>
        public static void SetShipFlagToLayer(Transform trans, int layer) {
            Transform flag = trans.Find("body/flag");
            if (flag != null) {
                NGUITools.SetLayer(flag.gameObject, layer);
            }
        }
    }
}
