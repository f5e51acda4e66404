/*
 * Lets the object and its children be drawn as a faint additive ghost and switched back, and
 * carries the SetInstallationObjectStatus it is given. EnableTransparent swaps each renderer's
 * shared materials for tinted copies using the Particles/Additive shader and remembers the
 * originals. DisableTransparent puts the originals back. Each call returns at once if the object
 * is already in the requested state, so repeated calls are harmless.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;

using UnityEngine;

namespace Telnenex.SailCraft.Game.SetInstallation
{
    public class SetInstallationComponent : MonoBehaviour
    {
        /// <summary>
        /// 碰撞盒状态信息
        /// </summary>
        private SetInstallationObjectStatus mSetInstallationStatus;

        private bool mIsTransparent = false;

        private Dictionary<Renderer, Material[]> mMaterialsBackup = new Dictionary<Renderer, Material[]>();

        /// <summary>
        /// Maps each original material to its transparent copy and is never cleared. Later toggles
        /// therefore reuse copies instead of instantiating new ones, and renderers sharing a
        /// material share one copy.
        /// </summary>
        private Dictionary<Material, Material> mTransparentMaterialBackup = new Dictionary<Material, Material>();

        public SetInstallationObjectStatus SetInstallationStatus
        {
            get { return mSetInstallationStatus; }
        }

        public bool IsTransparent
        {
            get { return mIsTransparent; }
        }

        /// <summary>
        /// 设置需要同步的状态信息
        /// </summary>
        /// <param name="setInstallationStatus"></param>
        public void SetSetInstallation(SetInstallationObjectStatus setInstallationStatus)
        {
            // Only stores the reference; nothing in this component reads from it.
            mSetInstallationStatus = setInstallationStatus;
        }

        public void EnableTransparent()
        {
            if (mIsTransparent)
                return;

            mIsTransparent = true;

            Shader shader = Shader.Find("Particles/Additive");
            Color color = new Color(1f, 0.33f, 0.11f, 0.08f);
            mMaterialsBackup.Clear();
            // The true argument includes renderers on inactive children, so they too are switched
            // and later restored.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                if (!mMaterialsBackup.ContainsKey(renderer))
                {
                    Material[] materials = new Material[renderer.sharedMaterials.Length];

                    for (int i = 0; i < renderer.sharedMaterials.Length; ++i)
                    {
                        Material tmp1 = renderer.sharedMaterials[i];
                        if (tmp1 != null)
                        {
                            if (mTransparentMaterialBackup.ContainsKey(tmp1))
                            {
                                materials[i] = mTransparentMaterialBackup[tmp1];
                            }
                            else
                            {
                                // The copy keeps the original's properties but uses the additive
                                // shader, with _TintColor set to a colour of alpha 0.08.
                                materials[i] = Object.Instantiate(tmp1) as Material;
                                materials[i].shader = shader;
                                materials[i].SetColor("_TintColor", color);
                                mTransparentMaterialBackup.Add(tmp1, materials[i]);
                            }
                        }
                        else
                        {
                            materials[i] = null;
                        }
                    }

                    // renderer.sharedMaterials returns a new array, so it must be stored before
                    // the assignment below replaces the renderer's materials; null slots stay null
                    // in the swapped array.
                    mMaterialsBackup.Add(renderer, renderer.sharedMaterials);
                    renderer.sharedMaterials = materials;
                }
            }
        }

        public void DisableTransparent()
        {
            if (!mIsTransparent)
                return;

            mIsTransparent = false;
            foreach (KeyValuePair<Renderer, Material[]> kvs in mMaterialsBackup)
            {
                // Renderers destroyed while the object was transparent compare equal to null in
                // Unity and are skipped.
                if (kvs.Key != null)
                {
                    kvs.Key.sharedMaterials = kvs.Value;
                }
            }
            mMaterialsBackup.Clear();
        }
    }
}
