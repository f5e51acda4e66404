/*
 * Turns renderers grey and back by swapping in greyscale copies of their materials and main
 * textures. Setting IsGrey walks every Renderer under the component's GameObject through
 * GreyGameObject or NormalizeGameObject, which hand each renderer to Grey or Normalize. Grey
 * clones a material once, renders its main texture through the grey shader into a RenderTexture,
 * and records both directions in static dictionaries. Every component and caller therefore shares
 * one cache, and Normalize can find the original of any copy. The grey shader material is created
 * lazily, the first time a texture needs greying.
 */
using UnityEngine;
using System.Collections.Generic;
using Logger = LoggerSingleton<AppLogger>;

public class GreyMaterial : MonoBehaviour
{
    /// <summary>
    /// Serialized so the starting state can be set in the Inspector; assigning the field directly
    /// bypasses the setter and recolours nothing.
    /// </summary>
    [SerializeField]
    bool mIsGrey = false;
    public bool IsGrey
    {
        get { return mIsGrey; }
        set {
            // Assigning the current value returns early, so renderers are only walked again on a
            // real change.
            if (mIsGrey == value) {
                return;
            }
            mIsGrey = value;
            OnGreyStateChanged ();
        }
    }

    void OnGreyStateChanged () {
        if (mIsGrey) {
            GreyGameObject (gameObject);
        }
        else {
            NormalizeGameObject (gameObject);
        }
    }

    public const string GREY_SHADER = "SailCraft/Grey Texture";
    private static Material mGreyTextureMaterial = null;
    /// <summary>
    /// Source-to-copy and copy-to-source maps, filled together by Grey, so each grey copy is a key
    /// in the second map and its source a key in the first.
    /// </summary>
    private static Dictionary<Material, Material> mNormal2GreyMaterial = new Dictionary<Material, Material>();
    private static Dictionary<Material, Material> mGrey2NormalMaterial = new Dictionary<Material, Material>();
    /// <summary>
    /// The same pairing for textures, filled only by GetGreyTexture.
    /// </summary>
    private static Dictionary<Texture, Texture> mNormal2GreyTexture = new Dictionary<Texture, Texture>();
    private static Dictionary<Texture, Texture> mGrey2NormalTexture = new Dictionary<Texture, Texture>();



    public static void GreyGameObject (GameObject go, bool includeInActive = true)
    {
        // With includeInActive true by default, renderers on inactive children are changed too.
        var renderers = go.GetComponentsInChildren<Renderer>(includeInActive);
        foreach (var renderer in renderers) {
            Grey (renderer);      
        }
    }

    public static void NormalizeGameObject (GameObject go, bool includeInActive = true)
    {
        var renderers = go.GetComponentsInChildren<Renderer>(includeInActive);
        foreach (var renderer in renderers) {
            Normalize (renderer);      
        }
    }


    static void Grey (Renderer renderer)
    {
        var materials = new List<Material> ();

        if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 0) {
            foreach (var material in renderer.sharedMaterials) {
                // A null slot stays null so the array keeps its length and material indices still
                // line up with submeshes.
                if (material == null) {
                    materials.Add (null);
                    continue;
                }
				
                // A material that is already a grey copy is kept, so greying twice never makes a
                // copy of a copy.
                if (mGrey2NormalMaterial.ContainsKey(material)) {
                    materials.Add (material);
                }
                else if (mNormal2GreyMaterial.ContainsKey(material)) {
                    materials.Add (mNormal2GreyMaterial [material]);
                }
                else {
                    // First time this material is seen: the clone is greyed, so the source
                    // material itself is left untouched.
                    var greyMat = GameObject.Instantiate (material) as Material;
                    greyMat.mainTexture = GetGreyTexture (greyMat.mainTexture);
                    materials.Add (greyMat);
					
                    mNormal2GreyMaterial.Add (material, greyMat);
                    mGrey2NormalMaterial.Add (greyMat, material);
                }
            }
			
            // The whole array is assigned back because editing entries of the array read from
            // sharedMaterials does not change the renderer.
            renderer.sharedMaterials = materials.ToArray ();
        }
        else {
            // With no shared materials, instance materials get their textures greyed in place;
            // these are not recorded, and materials found in either map are skipped.
            foreach (var material in renderer.materials) {
                if (material == null || mNormal2GreyMaterial.ContainsKey (material) || mGrey2NormalMaterial.ContainsKey (material)) {
                    continue;
                }
				
                material.mainTexture = GetGreyTexture (material.mainTexture);
            }
        }
    }

    static void Normalize (Renderer renderer)
    {
        if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 0) {
            var materials = new List<Material> ();
            foreach (var material in renderer.sharedMaterials) {
                if (material == null) {
                    materials.Add (null);
                    continue;
                }
				
                // Only registered grey copies are swapped back; any other material stays as it is.
                if (mGrey2NormalMaterial.ContainsKey(material)) {
                    materials.Add (mGrey2NormalMaterial[material]);
                }
                else {
                    materials.Add (material);
                }
            }
			
            renderer.sharedMaterials = materials.ToArray ();
        }
        else {
            foreach (var material in renderer.materials) {
                if (material == null || mNormal2GreyMaterial.ContainsKey (material) || mGrey2NormalMaterial.ContainsKey (material)) {
                    continue;
                }
				
                // The texture is restored only when GetGreyTexture produced it; any other texture
                // comes back unchanged.
                material.mainTexture = GetNormalTexture (material. mainTexture);
            }
        }
    }

    public static bool IsGreyedMaterial (Material material) {
        return mGrey2NormalMaterial.ContainsKey (material);
    }

    /// <summary>
    /// True when the material has a grey copy or simply is not one, so a material never passed to
    /// Grey also counts as normal.
    /// </summary>
    public static bool IsNormalMaterial (Material material) {
        return mNormal2GreyMaterial.ContainsKey (material) || !mGrey2NormalMaterial.ContainsKey (material);
    }

	
    /// <summary>
    /// 灰度材質，獨立運行可以從此屬性中獲取得到
    /// </summary>
    /// <value>返回灰度材质.</value>
    public static Material GreyTextureMaterial {
        get {
            // If the shader is not found, a warning is logged, null is returned, and the lookup is
            // tried again on the next access.
            if (mGreyTextureMaterial == null) {
                var greyShader = Shader.Find (GREY_SHADER);
                if (greyShader != null) {
                    mGreyTextureMaterial = new Material (greyShader);
                }
                else {
                    Logger.Warn ("Shader \"SailCraft/Grey Texture\" is not found.");
                }
            }
            return mGreyTextureMaterial;
        }
    }
	
	
    static Texture GetGreyTexture (Texture sourceTexture)
    {
        if (sourceTexture == null) {
            return null;
        }
		
        // Each source texture is rendered once; later calls reuse the cached RenderTexture.
        if (mNormal2GreyTexture.ContainsKey (sourceTexture)) {
            return mNormal2GreyTexture [sourceTexture];
        }
		
        // Same size as the source with a 24-bit depth buffer; mip settings are copied only when
        // the source is a Texture2D.
        var greyTexture = new RenderTexture (sourceTexture.width, sourceTexture.height, 24);
        var texture2d = sourceTexture as Texture2D;
        if (texture2d != null) {
            greyTexture. mipMapBias = texture2d. mipMapBias;
            greyTexture. useMipMap = (texture2d. mipmapCount > 1);
        }
        // Draws the source through the grey shader material into the new texture.
        Graphics.Blit (sourceTexture, greyTexture, GreyTextureMaterial);
        mNormal2GreyTexture.Add (sourceTexture, greyTexture);
        mGrey2NormalTexture.Add (greyTexture, sourceTexture);
        return greyTexture;
    }
	
	
    static Texture GetNormalTexture (Texture greyTexture)
    {
        if (greyTexture == null) {
            return null;
        }
		
        if (mGrey2NormalTexture.ContainsKey (greyTexture)) {
            return mGrey2NormalTexture [greyTexture];
        }
		
        return greyTexture;
    }
	
    static bool IsGreyedTexture (Texture texture) {
        return mGrey2NormalTexture.ContainsKey (texture);
    }
	
    static bool IsNormalTexture (Texture texture) {
        return mNormal2GreyTexture.ContainsKey (texture) || !mGrey2NormalTexture.ContainsKey (texture);
    }
}
