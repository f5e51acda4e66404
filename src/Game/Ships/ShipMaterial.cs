/*
 * Swaps and animates the materials of one ship object while keeping a snapshot of each renderer's
 * original shared material array to restore from. The snapshot is taken on Awake from enabled,
 * non-particle renderers, can be extended or trimmed as parts are attached or removed, and is
 * built only when missing. AnimationShade loops color tweens tagged with a per-ship id, SetBroken
 * swaps in damaged textures, and the fades put temporary transparent materials in place and tween
 * their transparency. ResetShade is the common way back: it stops shade tweens, restores the
 * snapshot and destroys fade materials, and both fades call it on completion.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Ships
{
    public class ShipMaterial : MonoBehaviour
    {
        public const string BROKEN_TEXTURE_NAME_SUFFIX = "_destroyed"; //建立規範：受破損的shipPart texName + "_destroyed"

		/// <summary>
		/// Values are assigned back wholesale on restore, replacing whatever arrays the renderers
		/// hold at that time.
		/// </summary>
		private Dictionary<Renderer, Material[]> mShipNormalRendererSharedMaterialsDict; //船隻一般renderers代換材質前的材質
        /// <summary>
        /// Lets SetBroken and SetNormal act only on a change of state.
        /// </summary>
        private bool mBeingShowingBrokenTexture;
        private float mShadeAnimateDuration = 0.6f;
        private Color mShadeToColor = Color.gray;
        /// <summary>
        /// Fade materials created by SetFadeShader; ResetShade destroys them.
        /// </summary>
        private List<Material> mOpenBoxEffectMat;
        /// <summary>
        /// Current fade tween; starting another fade kills it if it hasn't completed.
        /// </summary>
        private Tween mFadeTween;

        /// <summary>
        /// True while any tween with this ship's shade id runs; AnimationShade uses it to avoid
        /// stacking loops.
        /// </summary>
        private bool IsShading
        {
            get { return DOTween.IsTweening(ShadeAnimationTweenId); }
        }

        private bool IsShowingBrokenTexture
        {
            get { return mBeingShowingBrokenTexture; }
        }

        /// <summary>
        /// Per-ship tween id built from the ShipView's Guid, so Restart and Kill touch only this
        /// ship's shade; needs a ShipComponent on the same object.
        /// </summary>
        private string ShadeAnimationTweenId
        {
            get
            {
                ShipComponent shipComponent = GetComponent<ShipComponent>();
                string id = string.Format("{0}_Shade", shipComponent.ShipView.Guid);
                return id;
            }
        }

        void Awake()
        {
            InitShipNormalRendererSharedMaterialsDict();
        }

		private void InitShipNormalRendererSharedMaterialsDict()
		{
			// Only the first call builds the snapshot, so materials swapped in later are never
			// recorded as originals.
			if(mShipNormalRendererSharedMaterialsDict == null)
			{
				mShipNormalRendererSharedMaterialsDict = new Dictionary<Renderer, Material[]>();
				
				// Includes inactive children; disabled renderers and those on ParticleSystem
				// objects are skipped, and a renderer with no shared materials is never added
				// because the inner loop body doesn't run.
				var renderers = gameObject.GetComponentsInChildren<Renderer>(true);
				foreach(var renderer in renderers)
				{
					for(int i = 0; i < renderer.sharedMaterials.Length; ++i)
					{
						if(renderer.enabled && renderer.transform.GetComponent<ParticleSystem>() == null)
						{
							// The inner loop repeats the same check per material slot; ContainsKey
							// keeps one entry per renderer.
							if (!mShipNormalRendererSharedMaterialsDict.ContainsKey(renderer))
								mShipNormalRendererSharedMaterialsDict.Add(renderer, renderer.sharedMaterials);
						}
					}
				}
			}
		}

        /// <summary>
        /// Adds renderers under a newly attached transform with the same filters as the initial
        /// snapshot; the dictionary must already have been built.
        /// </summary>
        public void AddShipNormalRendererSharedMaterialsDict(Transform addTransform)
        {
            Renderer[] renderers = addTransform.gameObject.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                for (int i = 0; i < renderer.sharedMaterials.Length; ++i)
                {
                    if (renderer.enabled && renderer.transform.GetComponent<ParticleSystem>() == null)
                    {
                        if (!mShipNormalRendererSharedMaterialsDict.ContainsKey(renderer))
                            mShipNormalRendererSharedMaterialsDict.Add(renderer, renderer.sharedMaterials);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every renderer found under the transform, without the enabled or particle filters,
        /// so later restores no longer touch them.
        /// </summary>
        public void RemoveShipNormalRendererSharedMaterialsDict(Transform addTransform)
        {
            Renderer[] renderers = addTransform.gameObject.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                if (mShipNormalRendererSharedMaterialsDict.ContainsKey(renderer))
                {
                    mShipNormalRendererSharedMaterialsDict.Remove(renderer);
                }
            }
        }

        public void AnimationShade()
        {
            // Ignored while a shade loop for this ship already runs.
            if (IsShading)
                return;

			InitShipNormalRendererSharedMaterialsDict();
			foreach (var elem in mShipNormalRendererSharedMaterialsDict)
			{
				Renderer renderer = elem.Key;
				if (renderer.sharedMaterial != null)
				{
                    // A slot with _Color tweens to gray; otherwise a slot with _TintColor is
                    // darkened by 0.2 per channel with alpha kept, e.g. (0.5, 0.6, 0.7, 1) to
                    // (0.3, 0.4, 0.5, 1). Slots with neither are left alone.
                    for (int i = 0; i < elem.Key.sharedMaterials.Length; ++i)
                    {
                        Material materialToBeLoop = null;

                        if (renderer.sharedMaterials[i].HasProperty("_Color"))
                        {
                            // Reading renderer.materials gives per-renderer instances, so the
                            // shared originals in the snapshot stay untouched; the yoyo loop runs
                            // until ResetShade kills it.
                            materialToBeLoop = renderer.materials[i];
                            materialToBeLoop
                                .DOColor(mShadeToColor, "_Color", mShadeAnimateDuration)
                                .SetLoops(-1, LoopType.Yoyo)
                                .SetEase(Ease.InOutQuad)
                                .SetId(ShadeAnimationTweenId);
                        }
                        else if (renderer.sharedMaterials[i].HasProperty("_TintColor"))
                        {
                            materialToBeLoop = renderer.materials[i];
                            Color now = materialToBeLoop.GetColor("_TintColor");
                            Color toShadeCol = new Color(now.r - 0.2f, now.g - 0.2f, now.b - 0.2f, now.a);
                            materialToBeLoop
                                .DOColor(toShadeCol, "_TintColor", mShadeAnimateDuration)
                                .SetLoops(-1, LoopType.Yoyo)
                                .SetEase(Ease.InOutQuad)
                                .SetId(ShadeAnimationTweenId);
                        }
                   }
				}
			}
        }

        public void ResetShade()
        {
            // Restart sends the tweens back to their starting color before Kill stops them.
            DOTween.Restart(ShadeAnimationTweenId, true);
            DOTween.Kill(ShadeAnimationTweenId);
            InitShipNormalRendererSharedMaterialsDict();
            // Assigning the snapshot arrays back also takes any instanced or fade materials off
            // the renderers.
            foreach (var elem in mShipNormalRendererSharedMaterialsDict)
            {
                elem.Key.sharedMaterials = elem.Value;
            }

            // Fade materials are destroyed here because they were created with new Material.
            if (mOpenBoxEffectMat != null)
            {
                for (int i = 0; i < mOpenBoxEffectMat.Count; ++i)
                {
                    Destroy(mOpenBoxEffectMat[i]);
                }
            }
        }

        public void SetBroken(ShipBaseProtype shipProtype)
        {
            if (shipProtype == null)
            {
                AppLogger.Warn(string.Format("Ship: {0} set broken, shipProtype is null", gameObject.name));
                return;
            }
            
            // Applied once; a second call before SetNormal does nothing.
            if(IsShowingBrokenTexture) return;
            
            mBeingShowingBrokenTexture = true;
            string lastTexName = string.Empty;
            Texture2D brokenTex = null;
			
			InitShipNormalRendererSharedMaterialsDict();
            foreach (var iter in mShipNormalRendererSharedMaterialsDict)
            {
				var renderer = iter.Key;
                // Works on instanced materials, leaving the snapshot's shared materials intact for
                // SetNormal to restore.
                for (int i = 0; i < renderer.materials.Length; ++i)
                {
                    if (renderer.materials[i].mainTexture != null)
                    {
                        // The damaged texture is looked up only when the name differs from the
                        // previous slot's, so consecutive slots sharing a texture reuse the
                        // result. The lookup is keyed first by the prefab name FixShipPrefabName
                        // derives from the texture name, then by that name plus the suffix.
                        if (!lastTexName.Equals(renderer.materials[i].mainTexture.name))
                        {
                            lastTexName = renderer.materials[i].mainTexture.name;
                            brokenTex = null;
                            var fixedPrefabName = SpawnPoolUtils.FixShipPrefabName(lastTexName);
                            var targetBrokenTexName = lastTexName + BROKEN_TEXTURE_NAME_SUFFIX; 
                            if (SpawnPoolUtils.ShipDestroyTextureDic.ContainsKey(fixedPrefabName)
                                && SpawnPoolUtils.ShipDestroyTextureDic[fixedPrefabName].ContainsKey(targetBrokenTexName))
                            {
                                brokenTex = SpawnPoolUtils.ShipDestroyTextureDic[fixedPrefabName][targetBrokenTexName];
                            }
                        }
                        // A texture with no damaged variant is left as it is.
                        if (brokenTex != null)
                        {
                            iter.Key.materials[i].mainTexture = brokenTex;
                        }
                    }
                }
            }
        }

        public void SetNormal(ShipBaseProtype shipProtype)
        {
            if (shipProtype == null)
            {
                AppLogger.Warn(string.Format("Ship: {0} set normal, shipProtype is null", gameObject.name));
                return;
            }
            
            // Does nothing unless SetBroken's textures are showing.
            if(!IsShowingBrokenTexture) return;
            
            mBeingShowingBrokenTexture = false;
            
			InitShipNormalRendererSharedMaterialsDict();
            // Restoring the shared arrays drops the instanced materials that carried the damaged
            // textures.
            foreach (var elem in mShipNormalRendererSharedMaterialsDict)
            {
                elem.Key.sharedMaterials = elem.Value;
            }
        }
        
        /// <summary>
        /// Restores a renderer's whole snapshot array when any of its current shared materials has
        /// "flag" in its name. Unlike the other methods it doesn't build the snapshot, so it relies
        /// on Awake having run.
        /// </summary>
        public void SetFlagNormal()
        {
            foreach (var elem in mShipNormalRendererSharedMaterialsDict)
            {
                for (int i = 0; i < elem.Key.sharedMaterials.Length; ++i)
                {
                    if (elem.Key.sharedMaterials[i].name.Contains("flag"))
                    {
                        elem.Key.sharedMaterials = elem.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the recorded renderers' materials with transparent materials built from the
        /// snapshot arrays: the main texture is copied, and the lightmap comes from the original's
        /// _LightMap when present, else a white texture loaded from Resources. Every created
        /// material goes into mOpenBoxEffectMat so the fades and ResetShade can reach it.
        /// </summary>
        private void SetFadeShader(EnumShipQuality quality)
        {
            InitShipNormalRendererSharedMaterialsDict();
            mOpenBoxEffectMat = new List<Material>();
            List<Material> fadeMaterialList = new List<Material>();
            Renderer lastRenderer = null;
            foreach (var elem in mShipNormalRendererSharedMaterialsDict)
            {
                var renderer = elem.Key;

                if (lastRenderer == null ||
                    !renderer.sharedMaterial.Equals(lastRenderer.sharedMaterial))
                {
                    fadeMaterialList.Clear();
                    for (int i = 0; i < elem.Value.Length; ++i)
                    {
                        Material material = new Material(Shader.Find(@"Custom/LightmappedTransparent"));
                        material.SetTexture("_MainTex", elem.Value[i].mainTexture);
                        if (elem.Value[i].HasProperty("_LightMap"))
                        {
                            material.SetTexture("_LightmapTex", elem.Value[i].GetTexture("_LightMap"));
                        }
                        else
                        {
                            material.SetTexture("_LightmapTex", Resources.Load<Texture>("UIEffect/Texture/LightingMapWhite"));
                        }
                        material.SetTexture("_MainTex", elem.Value[i].mainTexture);
                        mOpenBoxEffectMat.Add(material);
                        fadeMaterialList.Add(material);
                    }
                    lastRenderer = renderer;
                }
                // ToArray copies the list, so the later Clear doesn't change arrays already
                // assigned.
                renderer.sharedMaterials = fadeMaterialList.ToArray();
            }
        }

        /// <summary>
        /// Fades the ship in by tweening _Transparency from 0 to 1 on the fade materials, then
        /// restores the original materials and runs onCompleted. Returns the tween so callers can
        /// chain or kill it.
        /// </summary>
        public Tween StartFadeIn(EnumShipQuality quality, float duration = 1.125f, Action onCompleted = null, int renderQueue = 2985)
        {
            SetFadeShader(quality);
            // A fade still running is killed first so two tweens don't drive the same materials.
            if (mFadeTween != null && !mFadeTween.IsComplete())
            {
                mFadeTween.Kill();
                mFadeTween = null;
            }

            // Transparency starts at 0 before the tween runs so the ship stays invisible until the
            // first update.
            for (int i = 0; i < mOpenBoxEffectMat.Count; ++i)
            {
                mOpenBoxEffectMat[i].renderQueue = renderQueue;
                mOpenBoxEffectMat[i].SetFloat("_Transparency", 0);
            }

            // The render queue is reapplied on every update along with the transparency value.
            mFadeTween = DOTween.To(value => 
                {
                    for (int i = 0; i < mOpenBoxEffectMat.Count; ++i)
                    {
                        mOpenBoxEffectMat[i].renderQueue = renderQueue;
                        mOpenBoxEffectMat[i].SetFloat("_Transparency", value);
                    }

                }, 0f, 1f, duration);

            mFadeTween.OnComplete(() =>
            {
                // Puts the snapshot materials back and destroys the fade materials, so the ship
                // ends with its normal opaque look.
                ResetShade();
                if (onCompleted != null)
                    onCompleted();
            });

            return mFadeTween;
        }

        /// <summary>
        /// Mirror of StartFadeIn: transparency goes from 1 to 0 with the render queue fixed at
        /// 3001, and on completion the object is deactivated when deactiveAfterFading is true, left
        /// active otherwise, before the materials are restored.
        /// </summary>
        public Tween StartFadeOut(EnumShipQuality quality, float duration = 1.125f, bool deactiveAfterFading = true, Action onCompleted = null)
        {
            SetFadeShader(quality);
            if (mFadeTween != null && !mFadeTween.IsComplete())
            {
                mFadeTween.Kill();
                mFadeTween = null;
            }

            mFadeTween = DOTween.To(value =>
                {
                    for (int i = 0; i < mOpenBoxEffectMat.Count; ++i)
                    {
                        mOpenBoxEffectMat[i].renderQueue = 3001;
                        mOpenBoxEffectMat[i].SetFloat("_Transparency", value);
                    }
                }, 1f, 0f, duration);

            mFadeTween.OnComplete(() =>
            {
                // With the default true, the object is hidden before ResetShade brings back the
                // opaque materials.
                gameObject.SetActive(!deactiveAfterFading);
                ResetShade();
                if (onCompleted != null)
                    onCompleted();
            });

            return mFadeTween;
        }

        /// <summary>
        /// A running fade tween is killed before ResetShade destroys the materials it fades.
        /// </summary>
        public void StopFade()
        {
            if (mFadeTween != null && !mFadeTween.IsComplete())
            {
                mFadeTween.Kill();
                mFadeTween = null;
            }
            // Runs even when no fade was active, so it also ends a shade loop and restores the
            // snapshot.
            ResetShade();
        }
    }
}
