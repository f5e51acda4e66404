using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// Small helpers used all over the game: readers of the Hashtables that UtilsJson.JsonDecode
    /// gives (callable as Utils.LoadInt(table, key) or table.LoadInt(key)), sea surface picking,
    /// and a few conversions.
    /// </summary>
    public static class Utils
    {
        #region Hashtable readers

        /// <summary>
        /// The readers below take a null table, a null key, a missing key and a null value alike:
        /// each gives the default. Numbers may come as any number type or as a string.
        /// </summary>
        private static object GetValue(Hashtable table, string key)
        {
            if (table == null || key == null)
            {
                return null;
            }
            return table[key];
        }

        private static bool TryGetLong(object value, out long result)
        {
            result = 0;
            if (value is bool)
            {
                result = (bool)value ? 1 : 0;
                return true;
            }

            string text = value as string;
            if (text != null)
            {
                if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    return true;
                }
            }

            double number;
            if (!TryGetDouble(value, out number))
            {
                return false;
            }
            if (value is long || value is ulong)
            {
                result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return true;
            }
            if (double.IsNaN(number) || number >= long.MaxValue || number <= long.MinValue)
            {
                return false;
            }
            result = (long)number;
            return true;
        }

        private static bool TryGetDouble(object value, out double result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                result = (bool)value ? 1 : 0;
                return true;
            }

            string text = value as string;
            if (text != null)
            {
                return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }

            if (value is int || value is long || value is double || value is float || value is short || value is byte ||
                value is uint || value is ulong || value is sbyte || value is ushort || value is decimal)
            {
                result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        public static int LoadInt(this Hashtable table, string key, int defaultValue = 0)
        {
            object value = GetValue(table, key);
            if (value is int)
            {
                return (int)value;
            }

            long result;
            if (TryGetLong(value, out result))
            {
                return unchecked((int)result);
            }
            return defaultValue;
        }

        public static uint LoadUint(this Hashtable table, string key, uint defaultValue = 0)
        {
            long result;
            if (TryGetLong(GetValue(table, key), out result))
            {
                return unchecked((uint)result);
            }
            return defaultValue;
        }

        public static long LoadLong(this Hashtable table, string key, long defaultValue = 0)
        {
            long result;
            if (TryGetLong(GetValue(table, key), out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static float LoadFloat(this Hashtable table, string key, float defaultValue = 0f)
        {
            double result;
            if (TryGetDouble(GetValue(table, key), out result))
            {
                return (float)result;
            }
            return defaultValue;
        }

        /// <summary>
        /// true/false, or a number (non-zero is true), or their text ("true", "1").
        /// </summary>
        public static bool LoadBool(this Hashtable table, string key, bool defaultValue = false)
        {
            object value = GetValue(table, key);
            if (value is bool)
            {
                return (bool)value;
            }

            string text = value as string;
            if (text != null)
            {
                bool flag;
                if (bool.TryParse(text.Trim(), out flag))
                {
                    return flag;
                }
            }

            double number;
            if (TryGetDouble(value, out number))
            {
                return number != 0;
            }
            return defaultValue;
        }

        /// <summary>
        /// A string as it is; a number in invariant text; a table or list as its JSON text.
        /// </summary>
        public static string LoadString(this Hashtable table, string key, string defaultValue = "")
        {
            object value = GetValue(table, key);
            if (value == null)
            {
                return defaultValue;
            }

            string text = value as string;
            if (text != null)
            {
                return text;
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is IDictionary || value is IList)
            {
                return UtilsJson.JsonEncode(value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static Hashtable LoadHashtable(this Hashtable table, string key)
        {
            return GetValue(table, key) as Hashtable;
        }

        public static ArrayList LoadArrayList(this Hashtable table, string key)
        {
            object value = GetValue(table, key);
            ArrayList list = value as ArrayList;
            if (list != null)
            {
                return list;
            }
            if (value is IList)
            {
                return new ArrayList((IList)value);
            }
            return null;
        }

        /// <summary>
        /// The Hashtable of a JSON object text; null for null, empty or non-object text.
        /// </summary>
        public static Hashtable ConvertStringToHashtable(this string jsonText)
        {
            if (string.IsNullOrEmpty(jsonText))
            {
                return null;
            }
            return UtilsJson.JsonDecode(jsonText) as Hashtable;
        }

        #endregion

        #region ArrayList conversions

        /// <summary>
        /// Null gives null. An element that is not a number gives 0.
        /// </summary>
        public static int[] ConvertArrayListToIntArray(ArrayList list)
        {
            if (list == null)
            {
                return null;
            }
            int[] result = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                long value;
                result[i] = TryGetLong(list[i], out value) ? unchecked((int)value) : 0;
            }
            return result;
        }

        public static float[] ConvertArrayListToFloatArray(ArrayList list)
        {
            if (list == null)
            {
                return null;
            }
            float[] result = new float[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                double value;
                result[i] = TryGetDouble(list[i], out value) ? (float)value : 0f;
            }
            return result;
        }

        public static string[] ConvertArrayListToStringArray(ArrayList list)
        {
            if (list == null)
            {
                return null;
            }
            string[] result = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = list[i] == null ? null : Convert.ToString(list[i], CultureInfo.InvariantCulture);
            }
            return result;
        }

        #endregion

        #region Sea surface

        /// <summary>
        /// Casts the ray of a screen point from Camera.main onto the sea surface, the plane y = 0.
        /// False when there is no main camera or the ray does not go down to the plane.
        /// </summary>
        public static bool ScreenPointRaycastToSeaSurface(Vector2 screenPoint, out Vector3 seaSurfacePoint)
        {
            seaSurfacePoint = Vector3.zero;
            UnityEngine.Camera camera = UnityEngine.Camera.main;
            if (camera == null)
            {
                return false;
            }
            return RaycastToSeaSurface(camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f)), out seaSurfacePoint);
        }

        /// <summary>
        /// The sea surface point under a screen point, or Vector3.zero when the ray misses it.
        /// </summary>
        public static Vector3 ScreenPointToSeaSurfacePoint(Vector2 screenPoint)
        {
            Vector3 seaSurfacePoint;
            ScreenPointRaycastToSeaSurface(screenPoint, out seaSurfacePoint);
            return seaSurfacePoint;
        }

        /// <summary>
        /// Where the main camera's forward axis meets the sea surface. A camera that does not look
        /// down gives the point below it.
        /// </summary>
        public static Vector3 GetMainCameraLookAtPointOnSeaSurface()
        {
            UnityEngine.Camera camera = UnityEngine.Camera.main;
            if (camera == null)
            {
                return Vector3.zero;
            }

            Transform cameraTransform = camera.transform;
            Vector3 lookAtPoint;
            if (!RaycastToSeaSurface(new Ray(cameraTransform.position, cameraTransform.forward), out lookAtPoint))
            {
                lookAtPoint = cameraTransform.position;
                lookAtPoint.y = 0f;
            }
            return lookAtPoint;
        }

        private static bool RaycastToSeaSurface(Ray ray, out Vector3 point)
        {
            point = Vector3.zero;
            float enter;
            Plane seaSurface = new Plane(Vector3.up, Vector3.zero);
            if (!seaSurface.Raycast(ray, out enter))
            {
                return false;
            }
            point = ray.origin + ray.direction * enter;
            return true;
        }

        #endregion

        /// <summary>
        /// point turned by angle degrees around the axis through pivot.
        /// </summary>
        public static Vector3 RotateAround(Vector3 point, Vector3 pivot, Vector3 axis, float angle)
        {
            return Quaternion.AngleAxis(angle, axis) * (point - pivot) + pivot;
        }

        /// <summary>
        /// Sets the render queue of every material under root (root included). A null root does
        /// nothing.
        /// </summary>
        public static void SetRenderQueue(Transform root, int renderQueue)
        {
            if (root == null)
            {
                return;
            }
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.materials;
                if (materials == null)
                {
                    continue;
                }
                foreach (Material material in materials)
                {
                    if (material != null)
                    {
                        material.renderQueue = renderQueue;
                    }
                }
            }
        }

        private const int LABEL_FONT_SIZE_NORMAL = 24;
        private const int LABEL_FONT_SIZE_BETTER = 28;
        private static readonly Color LABEL_COLOR_BETTER = new Color(0.2f, 0.9f, 0.2f);
        private static readonly Color LABEL_COLOR_WORSE = new Color(0.9f, 0.25f, 0.2f);

        /// <summary>
        /// Styles the two labels of one compared stat: the side with the larger value gets the
        /// bigger font and green, the other red; equal values leave both plain white.
        /// </summary>
        public static void SetLabelSizeAndColor(int myValue, int rivalValue, UILabel myLabel, UILabel rivalLabel)
        {
            if (myLabel == null || rivalLabel == null)
            {
                return;
            }

            if (myValue == rivalValue)
            {
                myLabel.fontSize = LABEL_FONT_SIZE_NORMAL;
                rivalLabel.fontSize = LABEL_FONT_SIZE_NORMAL;
                myLabel.color = Color.white;
                rivalLabel.color = Color.white;
                return;
            }

            UILabel betterLabel = myValue > rivalValue ? myLabel : rivalLabel;
            UILabel worseLabel = myValue > rivalValue ? rivalLabel : myLabel;
            betterLabel.fontSize = LABEL_FONT_SIZE_BETTER;
            betterLabel.color = LABEL_COLOR_BETTER;
            worseLabel.fontSize = LABEL_FONT_SIZE_NORMAL;
            worseLabel.color = LABEL_COLOR_WORSE;
        }

        /// <summary>
        /// The MD5 of a file's bytes as 32 lower-case hex digits, as the checklists give it.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(file);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static bool IsInt(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The quality named by its colour in the tables, as the battleship table reads it.
        /// </summary>
        public static EnumShipQuality ParseShipQuality(string color)
        {
            return BattleShipProtype.ParseShipQuality(color);
        }

        /// <summary>
        /// Exp gained since the player's level began (the level's cumulative sum is subtracted).
        /// </summary>
        public static int GetPlayerCurrentLevelExp(PlayerModel player)
        {
            return player.Exp - DataBase.Instance.GetExpSumAtLevel(player.Level);
        }

        /// <summary>
        /// Exp from the start of the player's level to the next one.
        /// </summary>
        public static int GetPlayerUpgradeNeedExp(PlayerModel player)
        {
            return DataBase.Instance.GetExpDelta(player.Level, player.Level + 1);
        }
    }
}
