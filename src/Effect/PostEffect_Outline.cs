/*
 * Draws outlines around chosen GameObjects as a camera image effect. Objects registered through
 * the static DrawOutLine are moved onto the outline camera's layer just before the host camera
 * renders. The outline camera draws them with a solid-colour shader into an off-screen texture,
 * and they are then restored to their saved layers. OnRenderImage blurs that texture by
 * borderWidth and composites it over the frame. Only the last instance to run Start receives
 * DrawOutLine calls, and the effect passes the frame through unchanged while nothing is
 * registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Effect
{
	using Camera = UnityEngine.Camera;
	[RequireComponent (typeof(Camera))]
	public class PostEffect_Outline : MonoBehaviour
	{
		//实际描边相机
		public Camera outterLineCamera;

		//描边合并shader
		public Shader compositeShader;
		private Material m_CompositeMaterial;

		//描边模糊shader
		public Shader blurShader;
		private Material m_BlurMaterial;

		//实时创建边线shader
		private Material m_outterLineMat;

		//輪廓線宽度
		public int borderWidth = 3;
		/// <summary>
		/// This colour is baked into the solid-colour shader when the outline material is first
		/// built, so later changes do not reach an existing material.
		/// </summary>
		public Color outterColor = new Color(0.133F, 1.0F, 0.0F, 1.0F);

		//需要描邊的物體
		public List<GameObject> _listOutlines = new List<GameObject>();
        /// <summary>
        /// Holds each object's layer from the moment it was registered, at the same index as
        /// _listOutlines; the two lists are always added to and removed from together.
        /// </summary>
        private List<int> _listLayers = new List<int>();

		//描線貼圖
		private RenderTexture outterLineTexture;

		/// <summary>
		/// The materials are created lazily from the assigned shaders, marked as hidden and
		/// unsaved, and released in OnDestroy.
		/// </summary>
		protected Material compositeMaterial{
			get {
				if (m_CompositeMaterial == null) {
					m_CompositeMaterial = new Material (compositeShader);
					m_CompositeMaterial.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_CompositeMaterial;
			}
		}

		protected Material blurMaterial{
			get {
				if (m_BlurMaterial == null) {
					m_BlurMaterial = new Material (blurShader);
					m_BlurMaterial.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_BlurMaterial;
			}
		}

		protected Material outterLineMat{
			get {
				if (m_outterLineMat == null) {
					// Builds an inline shader whose single pass outputs outterColor as a constant
					// colour.
					m_outterLineMat = new Material ("Shader\"Hidden/SolidBody1\"{" + 
						"SubShader{" + "Pass{" +
						"Color(" + outterColor.r + ","
						+ outterColor.g + "," + outterColor.b + "," 
						+ outterColor.a  + ")}}}");
					m_outterLineMat.hideFlags = HideFlags.HideAndDontSave;
					m_outterLineMat.shader.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_outterLineMat;
			}
		}

        /// <summary>
        /// Does nothing until some instance has run Start.
        /// </summary>
        public static void DrawOutLine(GameObject go, bool enable)
        {
            if (_inst == null)
            {
                return;
            }
            _inst.DrawOutLineInternal(go, enable);
        }


        private static PostEffect_Outline _inst = null;

        private Camera _hostCamera = null;

        private bool _bValid = false;

        /// <summary>
        /// Disables itself if image effects or any of the three shaders are unsupported. The
        /// outline texture matches the camera's pixel size at Start and has a 16-bit depth buffer.
        /// </summary>
        void Start()
		{
			// Disable if we don't support image effects
            if (!SystemInfo.supportsImageEffects)
            {
                enabled = false;
                return;
            }
			// Disable the image effect if the shader can't
			// run on the users graphics card
            if (!blurMaterial.shader.isSupported)
            {
				enabled = false;
            }
            if (!compositeMaterial.shader.isSupported)
            {
                enabled = false;
            }
            if (!outterLineMat.shader.isSupported)
            {
                enabled = false;
            }

            if (!outterLineTexture)
            {
                outterLineTexture = new RenderTexture(GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight, 16);
                outterLineTexture.hideFlags = HideFlags.DontSave;
            }

            _hostCamera = gameObject.GetComponent<Camera>();

            _inst = this;
        }

        void OnDestroy()
		{
            if (outterLineTexture)
            {
              DestroyImmediate (outterLineTexture);
            }

            if (m_CompositeMaterial)
            {
                DestroyImmediate(m_CompositeMaterial);
            }

            if (m_BlurMaterial)
            {
                DestroyImmediate(m_BlurMaterial);
            }

            if (m_outterLineMat)
            {
                DestroyImmediate(m_outterLineMat);
            }
		}

        /// <summary>
        /// Applies the layer to the object and all its descendants, except objects carrying a
        /// ParticleSystem, which keep their own layer.
        /// </summary>
        void SetLayer(GameObject go, int layer)
        {
            SetLayerFilterParticle(go, layer);

            var trans = go.transform;
            for (int i = 0, imax = trans.childCount; i < imax; ++i)
            {
                var childTrans = trans.GetChild(i);
                SetLayer(childTrans.gameObject, layer);
            }
        }

        void SetLayerFilterParticle(GameObject go, int layer)
        {
            var ps = go.GetComponent<ParticleSystem>();
            if (ps == null)
            {
                go.layer = layer;
            }
        }

        /// <summary>
        /// Layers are swapped only while the outline camera renders and are then restored by index
        /// from _listLayers. Null entries are skipped in both loops, so the indices stay aligned.
        /// </summary>
        void OnPreRender()
        {
            if (!_bValid)
            {
                return;
            }
            
            int outlineLayer = outterLineCamera.gameObject.layer;
            for (int i = 0; i < _listOutlines.Count; i++)
            {
                GameObject obj = _listOutlines[i];
                if (obj == null) continue;
                SetLayer(obj, outlineLayer);
            }
            
            // A matching field of view keeps the outline lined up with the main image.
            outterLineCamera.fieldOfView = _hostCamera.fieldOfView;
            outterLineCamera.targetTexture = outterLineTexture;
            outterLineCamera.RenderWithShader(outterLineMat.shader, string.Empty);

            for (int i = 0; i < _listOutlines.Count; i++)
            {
                GameObject obj = _listOutlines[i];
                if (obj == null) continue;
                SetLayer(obj, _listLayers[i]);
            }
        }

        /// <summary>
        /// When no outlines are registered, the frame is copied through unchanged.
        /// </summary>
        void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
            if (!_bValid)
            {
                Graphics.Blit(source, destination);
                return;
            }

			// Find out the texture sizes we will be working with
            int rtW = outterLineTexture.width;
            int rtH = outterLineTexture.height;

			// The silhouette is blurred into a temporary texture, with tap offsets of borderWidth
			// widening it.
			RenderTexture lineTempTex = RenderTexture.GetTemporary(rtW, rtH, 0);

			// Copy the outterLineTexture to the smaller outterLineTexture
            Graphics.BlitMultiTap(outterLineTexture, lineTempTex, blurMaterial, new Vector2(borderWidth, borderWidth));

			// Restore the rendering target
            Graphics.Blit (source, destination);

            // The scene is copied first, and the blurred silhouette is then drawn over it with the
            // composite material.
            Graphics.Blit(lineTempTex, destination, compositeMaterial);

			RenderTexture.ReleaseTemporary(lineTempTex);
		}

        /// <summary>
        /// Registering an object that is already present is ignored, and removal stops at the first
        /// match. _bValid tracks whether any object remains registered.
        /// </summary>
        void DrawOutLineInternal(GameObject go, bool enable)
        {
            if (enable)
            {
                if (_listOutlines.Contains(go))
                {
                    //exist
                    return;
                }

                _listOutlines.Add(go);
                _listLayers.Add(go.layer);
            }
            else
            {
                for (int i = 0; i < _listOutlines.Count; i++)
                {
                    if (_listOutlines[i] == go)
                    {
                        _listOutlines.RemoveAt(i);
                        _listLayers.RemoveAt(i);
                        break;
                    }
                }
            }

            if (_listOutlines.Count > 0)
            {
                _bValid = true;
            }
            else
            {
                _bValid = false;
            }
        }
	}
}
