/*
 * Extension helpers for NGUI widgets and scene hierarchies. They clear a transform's children,
 * find the midpoints of a widget's edges in its local space, shift the depths of the widgets under
 * an object, and set a tag through a whole hierarchy.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common {
    public static class NGUIToolsExt {

        /// <summary>
        /// 销毁所有子对象 (transform)
        /// </summary>
        /// <param name="transform"></param>
        public static void DestroyChildren(this Transform transform) {
            if (transform) {
                // The loop ends because NGUITools.Destroy unparents each child before destroying
                // it, so childCount drops on every pass and GetChild(0) always returns a new
                // child.
                while (transform.childCount > 0)
                    NGUITools.Destroy(transform.GetChild(0).gameObject);
            }
        }

        public static Vector3 GetWidgetBottomLocalPosition(this UIWidget widget) {
            // localCorners are ordered bottom-left, top-left, top-right, bottom-right. Each helper
            // lerps halfway between the two corners of one edge, so the bottom uses corners 0 and
            // 3.
            Vector3[] corners = widget.localCorners;
            return Vector3.Lerp(corners[0], corners[3], 0.5f);
        }

        public static Vector3 GetWidgetTopLocalPosition(this UIWidget widget) {
            Vector3[] corners = widget.localCorners;
            return Vector3.Lerp(corners[1], corners[2], 0.5f);
        }

        public static Vector3 GetWidgetLeftLocalPosition(this UIWidget widget) {
            Vector3[] corners = widget.localCorners;
            return Vector3.Lerp(corners[0], corners[1], 0.5f);
        }

        public static Vector3 GetWidgetRightLocalPosition(this UIWidget widget) {
            Vector3[] corners = widget.localCorners;
            return Vector3.Lerp(corners[2], corners[3], 0.5f);
        }

        /// <summary>
        /// 调整所有子Widget的深度
        /// </summary>
        /// <param name="go"></param>
        /// <param name="adjustment"></param>
        public static void BringWidgetForward(GameObject go, int adjustment) {
            if (go == null) {
                return;
            }

            // Includes a widget on go itself and covers active widgets only. Every widget shifts
            // by the same amount, so their order relative to each other is kept, and a negative
            // adjustment sends them back.
            UIWidget[] ws = go.GetComponentsInChildren<UIWidget>();
            foreach (UIWidget w in ws) {
                w.depth += adjustment;
            }
        }

        /// <summary>
        /// 递归设置游戏物体Tag
        /// </summary>
        /// <param name="go"></param>
        /// <param name="tag"></param>
        public static void SetTag(this GameObject go, string tag) {
            // Recurses depth first through every child. Unity rejects a tag that is not defined in
            // the project's tag settings.
            go.tag = tag;
            Transform t = go.transform;
            for (int i = 0, imax = t.childCount; i < imax; ++i) {
                Transform child = t.GetChild(i);
                SetTag(child.gameObject, tag);
            }
        }
    }
}
