/*
 * Keeps 3D renderers such as effects drawn just in front of or just behind an NGUI widget by
 * setting their materials' render queue from that widget's draw call. Renderers are gathered once
 * in Awake. The component registers with a UIPanel, taken from initPanel, the inspector or the
 * nearest parent, in Start and on later enables, and unregisters on disable. UpdateSortUI does the
 * queue work and changes nothing until the widget has a draw call.
 */
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIEffectSortBehavior : MonoBehaviour
    {
        public bool AddQueue = true;

        public bool IsSharedMaterial = true;

        public UIPanel panel;

        public UIWidget widgetInFrontOfMe;

        public bool includeChildren = true;

        [NonSerialized]
        private Renderer[] mRendereres;

        /// <summary>
        /// Unity runs OnEnable before Start on first activation; this flag leaves that first
        /// registration to Start so the panel is not added to twice.
        /// </summary>
        private bool mIsStarted = false;

        private void Awake()
        {
            if (includeChildren)
            {
                // The list is fixed here, so renderers created later are not sorted.
                this.mRendereres = base.GetComponentsInChildren<Renderer>();
                return;
            }
            this.mRendereres = base.GetComponents<Renderer>();
        }

        public void initPanel(UIPanel p)
        {
            this.panel = p;
        }

        private void Start()
        {
            if (this.panel == null)
            {
                this.panel = base.GetComponentInParent<UIPanel>();
            }
            if (this.panel != null)
            {
                this.panel.AddUISort(this);
            }
            this.mIsStarted = true;
        }

        private void OnEnable()
        {
            if (this.mIsStarted)
            {
                if (this.panel == null)
                {
                    this.panel = base.GetComponentInParent<UIPanel>();
                }
                if (this.panel != null)
                {
                    this.panel.AddUISort(this);
                }
            }
        }

        private void OnDisable()
        {
            if (this.panel != null)
            {
                this.panel.RemoveUISort(this);
            }
        }

        public void UpdateSortUI()
        {
            if (this.widgetInFrontOfMe != null && this.widgetInFrontOfMe.drawCall != null)
            {
                // With a widget queue of 3000, AddQueue gives 3001 (in front), otherwise 3001 - 2
                // = 2999 (behind).
                int renderQueue = this.widgetInFrontOfMe.drawCall.renderQueue + 1;
                if (!this.AddQueue)
                {
                    renderQueue -= 2;
                }
                for (int i = 0; i < this.mRendereres.Length; i++)
                {
                    Renderer renderer = this.mRendereres[i];
                    // Shared materials change the queue for every renderer using them;
                    // renderer.materials gives this renderer its own material instances.
                    if (this.IsSharedMaterial)
                    {
                        Material[] sharedMaterials = renderer.sharedMaterials;
                        for (int j = 0; j < sharedMaterials.Length; j++)
                        {
                            Material material = sharedMaterials[j];
                            // Writes only when the queue differs, so repeated calls leave matching
                            // materials alone.
                            if (material != null && material.renderQueue != renderQueue)
                            {
                                material.renderQueue = renderQueue;
                            }
                        }
                    }
                    else
                    {
                        Material[] materials = renderer.materials;
                        for (int k = 0; k < materials.Length; k++)
                        {
                            Material material = materials[k];
                            if (material != null && material.renderQueue != renderQueue)
                            {
                                material.renderQueue = renderQueue;
                            }
                        }
                    }
                }
            }
        }

        private void OnDestory()
        {
            if (this.panel != null)
            {
                this.panel.RemoveUISort(this);
            }
        }

        /// <summary>
        /// Clears both references, so the next Start or enable looks up a parent panel again.
        /// </summary>
        public void Reset()
        {
            if (this.panel != null)
            {
                this.panel.RemoveUISort(this);
            }
            this.panel = null;
            this.widgetInFrontOfMe = null;
        }
    }
}
