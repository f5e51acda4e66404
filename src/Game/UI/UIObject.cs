/*
 * Routes the Escape key to the topmost active UI panel. Each enabled instance joins a shared
 * static list and leaves it when disabled. On Escape, the list is sorted by the depth of the
 * highest camera that renders each panel's layer, then by panel depth. Null or inactive entries at
 * the top are trimmed, and the last remaining entry gets OnBackPressed. A static frame stamp makes
 * sure only one instance handles a given press, even though every instance polls the key in
 * Update.
 */
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Common;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    using Camera = UnityEngine.Camera;
    [RequireComponent(typeof(UIPanel))]
    public abstract class UIObject : MonoBehaviour
    {
        public UICycle cycle;
        /// <summary>
        /// Unordered between sorts; after Sort the last element is the frontmost panel.
        /// </summary>
        public static List<UIObject> list = new List<UIObject>();
        /// <summary>
        /// Rebuilt on every Sort and holds at most three keys: the UI, UIToppest and Exit layers.
        /// </summary>
        public static Dictionary<int, float> layer2Depth = new Dictionary<int, float>();

        /// <summary>
        /// Called on at most one instance per Escape press: the frontmost active one.
        /// </summary>
        protected abstract void OnBackPressed();

        protected virtual void OnEnable()
        {
            RegisterBackPressedEvent();
        }

        protected virtual void OnDisable()
        {
            UnRegisterBackPressedEvent();
        }

        protected virtual void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Every instance runs Update, so without this stamp one press would be handled
                // once per instance. For example, with three panels at frame 500, the first Update
                // handles the press and stores 500, and the other two skip.
                if (mLastEscapeFrame != Time.frameCount)
                {
                    Sort();
                    int i;
                    // Walks down from the front, skipping destroyed or inactive entries until an
                    // active one is found.
                    for (i=list.Count-1; i>=0; i--)
                    {
                        if (list[i] == null || !list[i].gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        break;
                    }
                    // A negative index means nothing is active, so the whole list is stale.
                    if (i < 0)
                    {
                        list.Clear();
                    } else {
                        // Everything above index i was skipped as null or inactive, so it is
                        // dropped from the list.
                        if (i<list.Count-1) {
                            list.RemoveRange(i+1, list.Count-i-1);
                        }
                        list[i].OnBackPressed();
                    }
                    mLastEscapeFrame = Time.frameCount;
                }
            }
        }

        protected void RegisterBackPressedEvent()
        {
            list.Add(this);
        }

        protected void UnRegisterBackPressedEvent()
        {
            list.Remove(this);
        }

        public static void Sort()
        {
            ReCalculateLayer2Depth();
            list.Sort(CompareFunction);
        }

        /// <summary>
        /// Sorts ascending: null objects first, then objects without a UIPanel, then by layer
        /// camera depth, then by panel depth. For example, a panel on a layer whose camera depth is
        /// 5 compares greater than one at depth 1, so it sorts later and counts as frontmost.
        /// </summary>
        private static int CompareFunction(UIObject a, UIObject b)
        {
            if (a != null && b != null)
            {
                UIPanel ap = a.GetComponent<UIPanel>();
                UIPanel bp = b.GetComponent<UIPanel>();
                if (ap != null && bp != null)
                {
                    // A panel's layer has no entry when the layer is not UI, UIToppest or Exit, or
                    // when no camera renders it; such a panel sorts below every rendered layer.
                    float ad = GetLayerDepth(ap.gameObject.layer);
                    float bd = GetLayerDepth(bp.gameObject.layer);
                    if (ad>bd)
                    {
                        return 1;
                    }
                    if (ad<bd)
                    {
                        return -1;
                    }
                    // Panel depth only breaks ties when both layers have the same camera depth.
                    if (ap.depth>bp.depth)
                    {
                        return 1;
                    }
                    if (ap.depth<bp.depth)
                    {
                        return -1;
                    }
                } else
                {
                    // When exactly one object has a panel, that one sorts higher.
                    if (ap != null)
                        return 1;
                    if (bp != null)
                        return -1;
                }
            } else
            {
                if (a != null)
                    return 1;
                if (b != null)
                    return -1;
            }
            return 0;
        }

        private static void ReCalculateLayer2Depth()
        {
            var cameras = Camera.allCameras;
            // Cleared first so that layers no longer rendered by any camera lose their entries.
            layer2Depth.Clear();
            for (int i=0; i<cameras.Length; i++)
            {
                var camera = cameras[i];
                var cullingMask = camera.cullingMask;
                // Keeps the highest depth among the cameras whose culling mask includes the layer.
                // For example, cameras at depths 0 and 2 that both render UI store 2.
                if ((cullingMask & LayerUtils.LayerMaskUI) != 0)
                {
                    if (layer2Depth.ContainsKey(LayerUtils.LayerUI))
                    {
                        if (camera.depth > layer2Depth[LayerUtils.LayerUI])
                        {
                            layer2Depth[LayerUtils.LayerUI] = camera.depth;
                        }
                    } else
                    {
                        layer2Depth[LayerUtils.LayerUI] = camera.depth;
                    }
                }
                // Same highest-depth rule for the UIToppest layer.
                if ((cullingMask & LayerUtils.LayerMaskUIToppest) != 0)
                {
                    if (layer2Depth.ContainsKey(LayerUtils.LayerUIToppest))
                    {
                        if (camera.depth > layer2Depth[LayerUtils.LayerUIToppest])
                        {
                            layer2Depth[LayerUtils.LayerUIToppest] = camera.depth;
                        }
                    }
                    else
                    {
                        layer2Depth[LayerUtils.LayerUIToppest] = camera.depth;
                    }
                }
                // Same highest-depth rule for the Exit layer.
                if ((cullingMask & LayerUtils.LayerMaskExit) != 0)
                {
                    if (layer2Depth.ContainsKey(LayerUtils.LayerExit))
                    {
                        if (camera.depth > layer2Depth[LayerUtils.LayerExit])
                        {
                            layer2Depth[LayerUtils.LayerExit] = camera.depth;
                        }
                    }
                    else
                    {
                        layer2Depth[LayerUtils.LayerExit] = camera.depth;
                    }
                }
            }
        }

        private static float GetLayerDepth(int layer)
        {
            float depth;
            // Unmapped layers return float.MinValue, so they compare below every real camera
            // depth.
            return layer2Depth.TryGetValue(layer, out depth) ? depth : float.MinValue;
        }

        /// <summary>
        /// Shared by all instances; holds the frame of the last handled press.
        /// </summary>
        static int mLastEscapeFrame = 0;
    }
}
