// Stand-in for the Unity engine: prefabs read from the stand-in's plain-text view files (Assets/Resources/<path>.prefab)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A view file is UTF-8 text, one statement a line; "#" starts a comment line.
    /// <code>
    /// PATH: [inactive] Type ...     an object at PATH ("." is the root; "a/b" makes a and b as needed) with those components
    /// [PATH] field = VALUE          a field of a component on the object at PATH (default: the root)
    /// PATH localPosition = (x, y, z)   the object's placement as the designer left it (also localEulerAngles, localScale)
    /// </code>
    /// VALUE is "none" (stays null), "@RESOURCE" (the prefab asset at that Resources path, a template), a count N for an
    /// array or list (N blank elements, children named field0, field1 ..., or of the object at PATH with "N PATH"), a
    /// number, word, "text" or (x, y, z) for a plain field, or the PATH of an object in the file (its component of the field's type). A type is a class name, or its full name
    /// where two share one. A list of event delegates takes "PATH METHOD": the designer's delegate, the public METHOD of
    /// the component at PATH that has one; "PATH METHOD OBJECT" gives the delegate its one parameter, the object at that PATH.
    /// Then, as the designer bound them: on the game's own components, every object field left unset gets a blank child
    /// named after the field with a component of the field's type (filled the same way), a list or array left unset is
    /// empty, a string is "", an art asset is a blank placeholder. The objects of a view under UIPrefabs/ are on the UI
    /// layer, where the designer lays the UI.
    /// </summary>
    internal static class Prefab
    {
        static readonly Dictionary<string, GameObject> sCache = new Dictionary<string, GameObject>();
        static Dictionary<string, List<Type>> sTypes;

        internal static void Reset() { sCache.Clear(); }

        /// <summary>The prefab asset for the file, built once (an asset: not in the scene, not woken).</summary>
        internal static GameObject Load(string file, string path)
        {
            GameObject root;
            if (sCache.TryGetValue(file, out root) && Object.Alive(root)) return root;
            root = Build(Path.GetFileName(path), File.ReadAllLines(file), file);
            if (path.StartsWith("UIPrefabs/")) OnLayer(root.transform, LayerMask.NameToLayer("UI"));
            sCache[file] = root;
            return root;
        }

        /// <summary>A prefab asset from the lines of a view (a file, or a bundle's prefab asset in the same form).</summary>
        internal static GameObject Build(string name, string[] lines, string source)
        {
            GameObject root = new GameObject(name, true);
            HashSet<string> none = new HashSet<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Statement(root, line, none); }
                catch (Exception e) { throw new FormatException(source + ":" + (i + 1) + ": " + e.Message, e); }
            }
            Fill(root, none, new List<Type>());
            return root;
        }

        static void Statement(GameObject root, string line, HashSet<string> none)
        {
            int eq = line.IndexOf(" = ", StringComparison.Ordinal);
            int colon = line.IndexOf(':');
            if (eq < 0 && colon > 0)
            {
                GameObject go = At(root, line.Substring(0, colon).Trim(), true);
                foreach (string name in line.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (name == "inactive") go.mActiveSelf = false;
                    else if (go.GetComponent(TypeOf(name)) == null) go.AddComponent(TypeOf(name));
                }
                return;
            }
            if (eq < 0) throw new FormatException("neither \"PATH: Type ...\" nor \"[PATH] field = VALUE\"");
            string[] left = line.Substring(0, eq).Trim().Split(' ');
            string value = line.Substring(eq + 3).Trim();
            GameObject owner = left.Length > 1 ? At(root, string.Join(" ", left, 0, left.Length - 1), false) : root;
            string fieldName = left[left.Length - 1];
            FieldInfo field = null;
            Component target = null;
            foreach (Component c in owner.mComponents)
            {
                field = FieldOf(c.GetType(), fieldName);
                if (field != null) { target = c; break; }
            }
            PropertyInfo placement = field == null ? typeof(Transform).GetProperty(fieldName) : null;
            if (placement != null && placement.PropertyType == typeof(Vector3))
            {
                placement.SetValue(owner.transform, Vector3Of(value));
                return;
            }
            if (field == null) throw new FormatException("no component of " + owner.name + " has a field " + fieldName);
            if (value == "none") { none.Add(Key(target, field)); field.SetValue(target, null); return; }
            field.SetValue(target, Value(root, owner, field, value));
        }

        static object Value(GameObject root, GameObject owner, FieldInfo field, string value)
        {
            Type ft = field.FieldType;
            if (value.StartsWith("@"))
            {
                string file = Path.Combine(Application.dataPath, "Resources", value.Substring(1) + ".prefab");
                if (!File.Exists(file)) throw new FormatException("no view " + value.Substring(1));
                return Of(Load(file, value.Substring(1)), ft);
            }
            Type element = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            int count;
            string[] countAt = value.Split(new[] { ' ' }, 2);
            if (element != null && int.TryParse(countAt[0], out count))
            {
                GameObject parent = countAt.Length > 1 ? At(root, countAt[1], false) : owner;
                IList list = ft.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(ft);
                for (int i = 0; i < count; i++)
                {
                    object item = Blank(parent, field.Name + i, element, new List<Type>());
                    if (ft.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            string[] words = value.Split(' ');
            if (element != null && (words.Length == 2 || words.Length == 3) && element.GetConstructor(new[] { typeof(MonoBehaviour), typeof(string) }) != null)
            {
                string method = words[1];
                GameObject parameter = words.Length == 3 ? At(root, words[2], false) : null;
                Type[] parameters = parameter != null ? new[] { typeof(GameObject) } : Type.EmptyTypes;
                foreach (Component c in At(root, words[0], false).mComponents)
                {
                    if (!(c is MonoBehaviour) || c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, parameters, null) == null) continue;
                    IList list = (IList)Activator.CreateInstance(ft);
                    list.Add(parameter != null ? Activator.CreateInstance(element, c, method, parameter) : Activator.CreateInstance(element, c, method));
                    return list;
                }
                throw new FormatException("no component of " + words[0] + " has a method " + method + (parameter != null ? "(GameObject)" : "()"));
            }
            if (ft == typeof(Vector3)) return Vector3Of(value);
            if (ft == typeof(string)) return value.Trim('"');
            if (ft.IsEnum) return Enum.Parse(ft, value);
            if (ft.IsPrimitive) return Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            return Of(At(root, value, false), ft);
        }

        static Vector3 Vector3Of(string value)
        {
            float[] xyz = Array.ConvertAll(value.Trim('(', ')').Split(','), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        /// <summary>The object itself, its transform, or its component of the type (added if it lacks one).</summary>
        static object Of(GameObject go, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            return go.GetComponent(type) ?? (type.IsAbstract ? null : go.AddComponent(type));
        }

        static GameObject At(GameObject root, string path, bool make)
        {
            if (path == ".") return root;
            Transform t = root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    if (!make) throw new FormatException("no object " + path);
                    GameObject go = new GameObject(part, true);
                    go.transform.mParent = t;
                    t.mChildren.Add(go.transform);
                    next = go.transform;
                }
                t = next;
            }
            return t.gameObject;
        }

        static void OnLayer(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            foreach (Transform child in t.mChildren) OnLayer(child, layer);
        }

        static string Key(Component c, FieldInfo f) { return c.GetHashCode() + "." + f.DeclaringType.FullName + "." + f.Name; }

        /// <summary>The game's own classes: neither the engine's nor a plug-in's stand-in nor .NET's.</summary>
        static bool IsGameType(Type t)
        {
            return t.Assembly != typeof(GameObject).Assembly && !t.Assembly.GetName().Name.StartsWith("System");
        }

        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (Type t = type; t != null && IsGameType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    yield return f;
                }
            }
        }

        static FieldInfo FieldOf(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>Fills the unset fields of the game's components in the tree, as the designer bound them.</summary>
        static void Fill(GameObject go, HashSet<string> none, List<Type> chain)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                if (!IsGameType(c.GetType())) continue;
                foreach (FieldInfo f in Serialized(c.GetType()))
                {
                    if (f.GetValue(c) != null || none.Contains(Key(c, f))) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (typeof(Object).IsAssignableFrom(ft)) f.SetValue(c, Blank(go, f.Name, ft, chain));
                }
            }
            foreach (Transform child in go.transform.mChildren.ToArray()) Fill(child.gameObject, none, chain);
        }

        /// <summary>A blank child of the owner named after the field, with a component of the type; an art asset for any
        /// other engine type. Null where the type is already being filled above (a template of its own kind).</summary>
        static object Blank(GameObject owner, string name, Type type, List<Type> chain)
        {
            if (type.IsAbstract || (chain != null && chain.Contains(type))) return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                if (!typeof(Object).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) return null;
                Object art = (Object)Activator.CreateInstance(type);
                art.name = name;
                return art;
            }
            GameObject go = new GameObject(name, true);
            go.transform.mParent = owner.transform;
            owner.transform.mChildren.Add(go.transform);
            object made = Of(go, type);
            if (chain != null)
            {
                chain.Add(type);
                Fill(go, new HashSet<string>(), chain);
                chain.RemoveAt(chain.Count - 1);
            }
            return made;
        }

        /// <summary>A type by its name or full name, among the loaded assemblies.</summary>
        static Type TypeOf(string name)
        {
            if (sTypes == null)
            {
                sTypes = new Dictionary<string, List<Type>>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                    {
                        if (t == null || !typeof(Component).IsAssignableFrom(t)) continue;
                        foreach (string key in new[] { t.Name, t.FullName })
                        {
                            List<Type> list;
                            if (!sTypes.TryGetValue(key, out list)) sTypes[key] = list = new List<Type>();
                            if (!list.Contains(t)) list.Add(t);
                        }
                    }
                }
            }
            List<Type> found;
            if (!sTypes.TryGetValue(name, out found)) throw new FormatException("no component type " + name);
            if (found.Count > 1) throw new FormatException("more than one type " + name + ": give the full name");
            return found[0];
        }
    }
}
