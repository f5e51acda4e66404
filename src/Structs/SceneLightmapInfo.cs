/*
 * Converts a scene's lightmap data between nested Hashtables and typed objects. SceneLightmapInfo
 * holds the scene name, a LightmapSettingsInfo with the lightmap mode and per-lightmap texture
 * names, and a dictionary from prefab name to PrefabRendererLightmapInfo. That class in turn maps
 * renderer paths to RendererLightmapItem, which holds a lightmap index and a tiling offset. Each
 * class has a ToHashtable that writes the layout its static Parse reads, with text encodings for
 * the mode, "far,near" texture pairs and "x#y#z#w" vectors.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using System.Globalization;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// 让Hashtable转换为C#对象的类，生产这个类比解析一个Hashtable更快
    /// </summary>
    public class SceneLightmapInfo
    {
        public string sceneName;
        public LightmapSettingsInfo lightmapSettingsInfo;
        public Dictionary<string, PrefabRendererLightmapInfo> prefabRendererLightmapInfoDict;
        public SceneLightmapInfo(string sceneName,
            LightmapSettingsInfo lightmapSettingsInfo,
            Dictionary<string, PrefabRendererLightmapInfo> prefabRendererLightmapInfoDict)
        {
            this.sceneName = sceneName;
            this.lightmapSettingsInfo = lightmapSettingsInfo;
            this.prefabRendererLightmapInfoDict = prefabRendererLightmapInfoDict;
        }

        /// <summary>
        /// Produces {"scene_name", "lightmap_data": {"lightmap_settings", "prefabs"}}, the layout
        /// Parse reads back. lightmapSettingsInfo must be set, because it is serialized without a
        /// null check.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("scene_name", sceneName);

            Hashtable lightmapDataHashtable = new Hashtable();
            lightmapDataHashtable.Add("lightmap_settings", lightmapSettingsInfo.ToHashtable());
            
            // A null or empty prefab dictionary writes no "prefabs" key. Parse turns that back
            // into an empty dictionary, not null.
            if (prefabRendererLightmapInfoDict != null && prefabRendererLightmapInfoDict.Count > 0)
            {
                Hashtable prefabsHashtable = new Hashtable();
                foreach (var item in prefabRendererLightmapInfoDict)
                {
                    string prefabName = item.Key;
                    Hashtable prefabRendererLightmapInfoHashtable = item.Value.ToHashtable();
                    prefabsHashtable.Add(prefabName, prefabRendererLightmapInfoHashtable);
                }
                lightmapDataHashtable.Add("prefabs", prefabsHashtable);
            }

            hashtable.Add("lightmap_data", lightmapDataHashtable);
            return hashtable;
        }

        public static SceneLightmapInfo Parse(Hashtable hashtable)
        {
            if (hashtable == null) return null;
            string sceneName = Utils.Utils.LoadString(hashtable, "scene_name");
            Hashtable lightmapDataHashtable = hashtable["lightmap_data"] as Hashtable;

            // "lightmap_data" must be present, because this lookup indexes it without a null
            // check.
            LightmapSettingsInfo lightmapSettingsInfo = LightmapSettingsInfo.Parse(lightmapDataHashtable["lightmap_settings"] as Hashtable);

            Dictionary<string, PrefabRendererLightmapInfo> prefabRendererLightmapInfoDict = new Dictionary<string, PrefabRendererLightmapInfo>();
            // Each key under "prefabs" is a prefab name. It becomes both the dictionary key and
            // the prefabName of the parsed entry.
            Hashtable prefabFoldHashtable = lightmapDataHashtable["prefabs"] as Hashtable;
            if (prefabFoldHashtable != null)
            {
                foreach (DictionaryEntry entry in prefabFoldHashtable)
                {
                    string key = entry.Key as string;
                    PrefabRendererLightmapInfo prefabRendererLightmapInfo = PrefabRendererLightmapInfo.Parse(key, entry.Value as Hashtable);
                    prefabRendererLightmapInfoDict.Add(key, prefabRendererLightmapInfo);
                }
            }

            return new SceneLightmapInfo(sceneName, lightmapSettingsInfo, prefabRendererLightmapInfoDict);
        }
    }

    public class LightmapSettingsInfo
    {
        public LightmapsMode lightmapsMode;
        public LightmapDataInfo[] lightmaps;
        public LightmapSettingsInfo(LightmapsMode lightmapsMode, LightmapDataInfo[] lightmaps)
        {
            this.lightmapsMode = lightmapsMode;
            this.lightmaps = lightmaps;
        }

        /// <summary>
        /// lightmaps must not be null. Each entry is stored as the short text from
        /// LightmapDataInfo.ToString, in array order.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("lightmaps_mode", LightmapsModeToString(lightmapsMode));
            ArrayList lightmapsArrayList = new ArrayList();
            foreach (LightmapDataInfo lightmapDataInfo in lightmaps)
            {
                lightmapsArrayList.Add(lightmapDataInfo.ToString());
            }
            hashtable.Add("lightmaps", lightmapsArrayList);
            return hashtable;
        }

        /// <summary>
        /// Only two modes have their own names. Any other mode is written as "Single", which parses
        /// back as NonDirectional, so it does not survive a round trip.
        /// </summary>
        static string LightmapsModeToString(LightmapsMode mode)
        {
            switch (mode)
            {
                case LightmapsMode.NonDirectional:
                    return "Single";
                case LightmapsMode.CombinedDirectional:
                    return "Directional";
            }
            return "Single";
        }

		/// <summary>
		/// "Dual" and "Directional" both map to CombinedDirectional. Unknown or null text falls
		/// back to NonDirectional, because a null switch value matches no case.
		/// </summary>
		static LightmapsMode StringToLightmapsMode(string str)
        {
            switch (str)
            {
                case "Single":
                    return LightmapsMode.NonDirectional;
                case "Dual":
                    return LightmapsMode.CombinedDirectional;
                case "Directional":
                    return LightmapsMode.CombinedDirectional;
            }
            return LightmapsMode.NonDirectional;
        }

        public static LightmapSettingsInfo Parse(Hashtable hashtable)
        {
            if (hashtable == null) return null;
            LightmapsMode lightmapsMode = StringToLightmapsMode(Utils.Utils.LoadString(hashtable, "lightmaps_mode"));
            List<LightmapDataInfo> lightmapDataInfoList = new List<LightmapDataInfo>();
            ArrayList lightmaps = Utils.Utils.LoadArrayList(hashtable, "lightmaps");
           
            if (lightmaps != null)
            {
                // Each list element is cast to string, so a non-string element throws
                // InvalidCastException.
                foreach(string i in lightmaps)
                {
                    LightmapDataInfo lightmapDataInfo = LightmapDataInfo.Parse(i);
                    // Null or empty strings produce no entry and are dropped, so later lightmaps
                    // move to lower positions in the array.
                    if (lightmapDataInfo != null)
                    {
                        lightmapDataInfoList.Add(lightmapDataInfo);
                    }
                }
            }
            LightmapDataInfo[] lightmapsArray = lightmapDataInfoList.ToArray();

            return new LightmapSettingsInfo(lightmapsMode, lightmapsArray);
        }
    }

    public class LightmapDataInfo
    {
        public string lightmapFar;
        public string lightmapNear;
        public LightmapDataInfo(string lightmapFar, string lightmapNear)
        {
            this.lightmapFar = lightmapFar;
            this.lightmapNear = lightmapNear;
        }

        /// <summary>
        /// Example: far "A" and near "B" give "A,B", while far "A" with an empty near gives just
        /// "A".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(lightmapNear))
            {
                return lightmapFar;
            }
            else
            {
                return string.Format("{0},{1}", lightmapFar, lightmapNear);
            }
        }

        /// <summary>
        /// Splits on commas: "A,B" gives far "A" and near "B", and "A" gives an empty near. A third
        /// part is ignored, so a name containing a comma does not survive a round trip.
        /// </summary>
        public static LightmapDataInfo Parse(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            string[] split = str.Split(',');
            string lightmapFar = string.Empty;
            string lightmapNear = string.Empty;
            if (split.Length > 0)
            {
                lightmapFar = split[0];
            }
            if (split.Length > 1)
            {
                lightmapNear = split[1];
            }
            return new LightmapDataInfo(lightmapFar, lightmapNear);
        }
    }
   
    public class PrefabRendererLightmapInfo
    {
        public string prefabName;
        public Dictionary<string, RendererLightmapItem> rendererLightmapItemDict;

        public PrefabRendererLightmapInfo(string prefabName,
            Dictionary<string, RendererLightmapItem> rendererLightmapItemDict)
        {
            this.prefabName = prefabName;
            this.rendererLightmapItemDict = rendererLightmapItemDict;
        }

        /// <summary>
        /// Keys come from each item's rendererTransformNameWithRelativePath, not from the
        /// dictionary key, and Hashtable.Add throws if two items share a path. prefabName is not
        /// written here, because the caller stores it as the enclosing key.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            if (rendererLightmapItemDict != null && rendererLightmapItemDict.Count > 0)
            {
                foreach (var item in rendererLightmapItemDict)
                {
                    string rendererTransformNameWithRelativePath = item.Value.rendererTransformNameWithRelativePath;
                    hashtable.Add(rendererTransformNameWithRelativePath, item.Value.ToHashtable());      
                }
            }
       
            return hashtable;
        }

        /// <summary>
        /// Each key is a renderer path, used both as the dictionary key and as the item's path, so
        /// parsed entries keep the two equal.
        /// </summary>
        public static PrefabRendererLightmapInfo Parse(string prefabName, Hashtable hashtable)
        {
            if (hashtable == null) return null;

            Dictionary<string, RendererLightmapItem> rendererLightmapItemDict = new Dictionary<string, RendererLightmapItem>();
            foreach (DictionaryEntry entry in hashtable)
            {
                string key = entry.Key as string;
                RendererLightmapItem rendererLightmapItem = RendererLightmapItem.Parse(key, entry.Value as Hashtable);
                rendererLightmapItemDict.Add(key, rendererLightmapItem);
            }

            return new PrefabRendererLightmapInfo(prefabName, rendererLightmapItemDict);
        } 
    }

    public class RendererLightmapItem
    {
        public string rendererTransformNameWithRelativePath;
        public int lightmapIndex;
        public Vector4 lightmapTilingOffset;
        public RendererLightmapItem(string rendererTransformNameWithRelativePath,
            int lightmapIndex,
            Vector4 lightmapTilingOffset)
        {
            this.rendererTransformNameWithRelativePath = rendererTransformNameWithRelativePath;
            this.lightmapIndex = lightmapIndex;
            this.lightmapTilingOffset = lightmapTilingOffset;
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("lightmap_index", lightmapIndex);
            hashtable.Add("lightmap_tiling_offset", Vector4ToString(lightmapTilingOffset));
            return hashtable;
        }

        /// <summary>
        /// The path is passed in by the caller, because it is the key of the enclosing table rather
        /// than a value inside hashtable.
        /// </summary>
        public static RendererLightmapItem Parse(string rendererTransformNameWithRelativePath, Hashtable hashtable)
        {
            if (hashtable == null) return null;
            int index = Utils.Utils.LoadInt(hashtable, "lightmap_index");
            Vector4 tilingOffset = StringToVector4(Utils.Utils.LoadString(hashtable, "lightmap_tiling_offset"));

            return new RendererLightmapItem(rendererTransformNameWithRelativePath, index, tilingOffset);
        }

        /// <summary>
        /// Example: (1, 1, 0, 0.5) gives "1#1#0#0.5". Numbers are formatted with the invariant
        /// culture, and StringToVector4 parses with the same culture.
        /// </summary>
        public static string Vector4ToString(Vector4 val)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}#{1}#{2}#{3}", val.x, val.y, val.z, val.w);
        }

        /// <summary>
        /// Missing parts stay zero: "2#3" gives (2, 3, 0, 0), and null or empty text gives
        /// Vector4.zero. Parts after the fourth are ignored, and a non-numeric part makes
        /// float.Parse throw.
        /// </summary>
        public static Vector4 StringToVector4(string str)
        {
            Vector4 vec = Vector4.zero;

            if(!string.IsNullOrEmpty(str))
            {
                string[] split = str.Split('#');
                if (split.Length > 0)
                {
                    vec.x = float.Parse(split[0], CultureInfo.InvariantCulture);
                }
                if (split.Length > 1)
                {
                    vec.y = float.Parse(split[1], CultureInfo.InvariantCulture);
                }
                if (split.Length > 2)
                {
                    vec.z = float.Parse(split[2], CultureInfo.InvariantCulture);
                }
                if (split.Length > 3)
                {
                    vec.w = float.Parse(split[3], CultureInfo.InvariantCulture);
                }
            }
           
            return vec;
        }

        /// <summary>
        /// Wraps the item in a one-key table under its path and encodes it with
        /// UtilsJson.JsonEncode, in the same shape as one entry of a prefab table.
        /// </summary>
        public override string ToString()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add(rendererTransformNameWithRelativePath, ToHashtable());
            return UtilsJson.JsonEncode(hashtable);
        }
    }
}
