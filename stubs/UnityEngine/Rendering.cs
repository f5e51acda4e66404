// Stand-in for the Unity engine: cameras, renderers, materials, shaders, textures, meshes, Graphics, Gizmos and GUI (nothing is drawn)
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Depth = 3 }
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    /// <summary>A perspective camera; its projections use Screen's size.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = (CameraClearFlags)1;
        public int cullingMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        /// <summary>
        /// This is always the screen's width over height and can't be set, whereas Unity's aspect
        /// follows the camera's pixel rect and can be overridden.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public void RenderWithShader(Shader shader, string replacementTag) { }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (GameObject go in Engine.Objects)
                {
                    Camera c = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (c != null && c.enabled) list.Add(c);
                }
                return list.ToArray();
            }
        }

        float HalfHeight(float z) { return z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            Vector3 local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Ray ViewportPointToRay(Vector3 v) { Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)); return new Ray(near, near - transform.position); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f * Screen.width, (local.y / h + 1f) * 0.5f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public class Renderer : Component
    {
        Material[] mMaterials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This is a zero-size box at the transform's position, whereas Unity's bounds enclose the
        /// rendered geometry in world space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Material sharedMaterial { get { return mMaterials.Length > 0 ? mMaterials[0] : null; } set { mMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); } }
        /// <summary>
        /// This returns the shared material itself, so a change to it reaches every renderer that
        /// shares it; Unity's material instead gives a per-renderer copy on first use.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Shader : Object
    {
        public bool isSupported { get { return true; } }
        /// <summary>Any name gives a shader of that name.</summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>Keeps what is set on it and gives it back.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>A material from shader source text.</summary>
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; foreach (KeyValuePair<string, object> p in source.mProperties) mProperties[p.Key] = p.Value; }
        internal Material() { }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// This is always true here, while Unity's HasProperty checks the material's shader for the
        /// property.
        /// </summary>
        public bool HasProperty(string propertyName) { return true; }
        public void SetFloat(string propertyName, float value) { mProperties[propertyName] = value; }
        public void SetColor(string propertyName, Color value) { mProperties[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 value) { mProperties[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { mProperties[propertyName] = value; }
        public Color GetColor(string propertyName) { object v; return mProperties.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.white; }
        public Texture GetTexture(string propertyName) { object v; return mProperties.TryGetValue(propertyName, out v) ? v as Texture : null; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        /// <summary>
        /// Only 2 or 1 is recorded, whereas Unity counts the full mip chain. For example, a 256x256
        /// texture with mipmaps has 9 levels in Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; mipmapCount = mipmap ? 2 : 1; }
        public int mipmapCount { get; private set; } = 1;
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public bool useMipMap { get; set; }
        /// <summary>
        /// A new texture is made on every call and ReleaseTemporary does nothing, whereas Unity
        /// reuses released temporaries from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        /// <summary>
        /// This never reports a click, so code guarded by the button never runs here.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
    }

    public static class GUILayout
    {
        public static bool Button(string text) { return false; }
    }
}
