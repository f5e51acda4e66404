/*
 * Extension methods for Transforms: a recursive, slash-separated hierarchy path and a reset of
 * local position, rotation and scale.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
    public static class TransformExt
    {
        public static string GetPath(this Transform current)
        {
            if (current.parent == null)
                return current.name;
            // Recurses up to the root, so a child "Ship" under "Root" gives "Root/Ship".
            return current.parent.GetPath() + "/" + current.name;
        }

        public static string GetTransformPath(this Component component)
        {
            return component.transform.GetPath();
        }

        public static void NormalizedLocal(this Transform current)
        {
            current.localPosition = Vector3.zero;
            current.localEulerAngles = Vector3.zero;
            current.localScale = Vector3.one;
        }
    }
}
