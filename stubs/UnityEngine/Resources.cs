// Plain stand-in for the Unity engine (not the engine itself): Resources.Load and AssetsHost, which reads the project's assets (prefabs, ScriptableObjects, layer and tag names) from plain JSON files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Loads the project's assets by path (no extension) under the assets root (see Hosting.AssetsHost).</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            // Reads "<path>.json" under AssetsHost.Root rather than Unity's built Resources
            // folders. A path with no such file gives null, as in Unity. A file that is not valid
            // JSON, or whose fields cannot be applied, throws InvalidDataException, where Unity's
            // Resources.Load reports an asset it cannot load by returning null.
            return Hosting.AssetsHost.Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            // When T derives from Sprite, Material, AudioClip, Mesh, AnimationClip, Texture or
            // Texture2D, a path with no file gives a blank instance of T instead of null. The
            // blank is named after the last path segment and reused for the same type and path.
            // Unity returns null for a missing asset of any type.
            return Hosting.AssetsHost.Load(path, typeof(T)) as T;
        }
    }
}

namespace UnityEngine.Hosting
{
    /// <summary>
    /// The project's assets as plain JSON files in one folder (Root): "&lt;path&gt;.json" for
    /// Resources.Load(path), and "ProjectSettings.json" with the layer and tag names.
    ///
    /// A prefab file is a node:
    ///   {"name": "X" (default: the file name), "layer": "LayerName" or 8, "tag": "Player",
    ///    "active": true, "position": [x,y,z], "rotation": [x,y,z] (Euler degrees), "scale": [x,y,z]
    ///    (all three local to the parent),
    ///    "components": [{"type": "TypeName", "enabled": true, "fields": {"name": value, ...}}, ...],
    ///    "children": [node, ...]}
    /// A node may instead be {"prefab": "path/of/other"}: that file's prefab is built there (its
    /// "ref"s relative to its own root); the node's other keys then override or add to it.
    /// A "Transform" or "RectTransform" component entry sets the object's own transform.
    /// A component type the object already has (added by [RequireComponent]) is reused once.
    /// Any other file is an asset: {"type": "TypeName", "fields": {...}} (a ScriptableObject or
    /// another Object type), named after the file.
    ///
    /// Field values (keys are fields, public or not, or settable properties, applied in order):
    /// numbers, true/false, strings, enums by name ("A" or "A|B") or number, arrays for arrays
    /// and lists, objects for [Serializable] classes and structs, [x,y] / [x,y,z] / [x,y,z,w]
    /// for vectors, [x,y,z] (Euler) or [x,y,z,w] for quaternions, [r,g,b] or [r,g,b,a] for
    /// colors (0..1; Color32 0..255), [x,y,w,h] for Rect, a layer name, number or list of names
    /// for LayerMask, null. Object references:
    ///   {"asset": "path"}            another asset (loaded once, cached; a plain string works too);
    ///                                missing art (Sprite, Material, ...) is a blank placeholder;
    ///   {"ref": "Child/Grandchild", "component": "TypeName"}   inside the same prefab, path from
    ///                                the prefab's root ("" = the root); without "component" the
    ///                                field's own type decides (the GameObject or its component).
    /// Types are found by name across the loaded assemblies: "Name", "Namespace.Name",
    /// "Outer+Inner" or "Outer.Inner" for nested types.
    /// Prefabs are templates: built in the engine's template mode, never in a scene.
    /// </summary>
    public static class AssetsHost
    {
        private static readonly JsonDocumentOptions s_JsonOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        };

        private static readonly string[] s_ArtTypes =
        {
            "Sprite", "Material", "AudioClip", "Mesh", "AnimationClip", "Texture", "Texture2D",
        };

        private static string s_Root;
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_Blanks = new Dictionary<string, Object>();
        private static readonly Dictionary<string, JsonElement> s_Json = new Dictionary<string, JsonElement>();
        private static Dictionary<string, int> s_Layers;
        private static List<string> s_Tags;
        private static int s_BuildDepth;

        /// <summary>
        /// The assets folder. Default: "Resources" beside the program (AppContext.BaseDirectory),
        /// else the first "src/Resources" found upward from there or from the working directory.
        /// Setting it forgets every loaded asset and the settings.
        /// </summary>
        public static string Root
        {
            get
            {
                if (s_Root == null)
                    s_Root = DefaultRoot();
                return s_Root;
            }
            set
            {
                s_Root = value;
                s_Assets.Clear();
                s_Blanks.Clear();
                s_Json.Clear();
                s_Layers = null;
                s_Tags = null;
            }
        }

        private static string DefaultRoot()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(beside))
                return beside;
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string candidate = Path.Combine(d.FullName, "src", "Resources");
                    if (Directory.Exists(candidate))
                        return candidate;
                }
            }
            return beside;
        }

        // ------------------------------------------------------------------ layers and tags

        /// <summary>The layer number of a layer name, or -1 if the project has no such layer.</summary>
        internal static int LayerOf(string name)
        {
            int layer;
            if (name != null && Layers.TryGetValue(name, out layer))
                return layer;
            return -1;
        }

        /// <summary>The name of a layer number, or "" if it has none.</summary>
        internal static string LayerName(int layer)
        {
            foreach (KeyValuePair<string, int> pair in Layers)
                if (pair.Value == layer)
                    return pair.Key;
            return "";
        }

        /// <summary>The project's tag names.</summary>
        internal static IReadOnlyList<string> TagNames
        {
            get
            {
                if (s_Tags == null)
                    LoadSettings();
                return s_Tags;
            }
        }

        private static Dictionary<string, int> Layers
        {
            get
            {
                if (s_Layers == null)
                    LoadSettings();
                return s_Layers;
            }
        }

        private static void LoadSettings()
        {
            Dictionary<string, int> layers = new Dictionary<string, int>
            {
                { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            };
            List<string> tags = new List<string> { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
            string file = Path.Combine(Root, "ProjectSettings.json");
            if (File.Exists(file))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_JsonOptions))
                {
                    JsonElement e;
                    if (doc.RootElement.TryGetProperty("layers", out e) && e.ValueKind == JsonValueKind.Object)
                        foreach (JsonProperty p in e.EnumerateObject())
                            layers[p.Name] = p.Value.GetInt32();
                    if (doc.RootElement.TryGetProperty("tags", out e) && e.ValueKind == JsonValueKind.Array)
                        foreach (JsonElement t in e.EnumerateArray())
                            if (!tags.Contains(t.GetString()))
                                tags.Add(t.GetString());
                }
            }
            s_Layers = layers;
            s_Tags = tags;
        }

        // ------------------------------------------------------------------ loading

        /// <summary>
        /// The asset at path as type (null if it is not of that type; a prefab answers a Component
        /// type with that component of its root). A path without a file gives a blank placeholder
        /// for art types, else null.
        /// </summary>
        internal static Object Load(string path, Type type)
        {
            path = Normalize(path);
            Object asset;
            if (!s_Assets.TryGetValue(path, out asset))
            {
                if (File.Exists(FileOf(path)))
                    asset = LoadFile(path);
                else if (IsArt(type))
                    return Blank(path, type);
                else
                    return null;
            }
            return As(asset, type);
        }

        /// <summary>
        /// Builds scene objects from a prefab node in JSON (the format above; {"asset"} references
        /// load from Root; "ref"s are relative to this node): built as a template, then
        /// instantiated into the scene, so Awake sees the fields set. Returns the scene object.
        /// </summary>
        public static GameObject Build(string json)
        {
            JsonElement node;
            using (JsonDocument doc = JsonDocument.Parse(json, s_JsonOptions))
                node = doc.RootElement.Clone();
            GameObject template = BuildPrefab(node, "(built object)", null);
            GameObject instance = (GameObject)Object.Instantiate(template);
            instance.name = template.name;
            return instance;
        }

        private static string Normalize(string path)
        {
            path = (path ?? "").Replace('\\', '/').Trim();
            while (path.StartsWith("/"))
                path = path.Substring(1);
            return path;
        }

        private static string FileOf(string path)
        {
            return Path.Combine(Root, path + ".json");
        }

        private static string LastSegment(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        private static bool IsArt(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                if (Array.IndexOf(s_ArtTypes, t.Name) >= 0)
                    return true;
            return false;
        }

        private static Object Blank(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object blank;
            if (!s_Blanks.TryGetValue(key, out blank))
            {
                blank = (Object)Activator.CreateInstance(type, true);
                blank.name = LastSegment(path);
                s_Blanks[key] = blank;
            }
            return blank;
        }

        private static Object As(Object asset, Type type)
        {
            if (asset == null || type.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        private static JsonElement JsonOf(string path)
        {
            JsonElement root;
            if (!s_Json.TryGetValue(path, out root))
            {
                string file = FileOf(path);
                if (!File.Exists(file))
                    throw Error(path, "", "no file " + file);
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_JsonOptions))
                        root = doc.RootElement.Clone();
                }
                catch (JsonException e)
                {
                    throw Error(path, "", "not valid JSON: " + e.Message);
                }
                s_Json[path] = root;
            }
            return root;
        }

        private static Object LoadFile(string path)
        {
            JsonElement root = JsonOf(path);
            if (root.ValueKind != JsonValueKind.Object)
                throw Error(path, "", "the file must hold a JSON object");
            bool isPrefab = !root.TryGetProperty("type", out _) || root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _);
            if (isPrefab)
                return BuildPrefab(root, path, path);
            return LoadAssetObject(root, path);
        }

        private static Object LoadAssetObject(JsonElement root, string path)
        {
            string typeName = root.GetProperty("type").GetString();
            Type type = FindType(typeName, typeof(Object), path, "type");
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.IsAbstract)
                throw Error(path, "type", typeName + " cannot be an asset of its own");
            Object asset = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            JsonElement name;
            asset.name = root.TryGetProperty("name", out name) && name.ValueKind == JsonValueKind.String ? name.GetString() : LastSegment(path);
            s_Assets[path] = asset;
            try
            {
                JsonElement fields;
                if (root.TryGetProperty("fields", out fields) && fields.ValueKind != JsonValueKind.Null)
                    ApplyFields(asset, fields, new Context(path, null), "fields");
            }
            catch
            {
                s_Assets.Remove(path);
                throw;
            }
            return asset;
        }

        // ------------------------------------------------------------------ prefabs

        private sealed class Context
        {
            public readonly string Path;
            public GameObject Root;

            public Context(string path, GameObject root)
            {
                Path = path;
                Root = root;
            }
        }

        private struct Pending
        {
            public object Target;
            public JsonElement Fields;
            public Context Context;
            public string Where;
        }

        /// <summary>Builds a prefab node as a template; caches it under cachePath (if given) before its fields are set.</summary>
        private static GameObject BuildPrefab(JsonElement node, string path, string cachePath)
        {
            IDisposable scope = null;
            if (s_BuildDepth++ == 0)
                scope = Engine.TemplateScope();
            try
            {
                List<Pending> pending = new List<Pending>();
                Context context = new Context(path, null);
                GameObject root = BuildNode(node, null, context, pending, LastSegment(path), "", 0);
                if (cachePath != null)
                    s_Assets[cachePath] = root;
                try
                {
                    foreach (Pending p in pending)
                        ApplyFields(p.Target, p.Fields, p.Context, p.Where);
                }
                catch
                {
                    if (cachePath != null)
                        s_Assets.Remove(cachePath);
                    throw;
                }
                return root;
            }
            finally
            {
                if (--s_BuildDepth == 0)
                {
                    if (scope != null)
                        scope.Dispose();
                }
            }
        }

        private static GameObject BuildNode(JsonElement node, Transform parent, Context context, List<Pending> pending, string defaultName, string where, int nesting)
        {
            if (node.ValueKind != JsonValueKind.Object)
                throw Error(context.Path, where, "a node must be a JSON object");
            if (nesting > 32)
                throw Error(context.Path, where, "prefabs nested too deep (a prefab holds itself?)");

            GameObject go;
            JsonElement e;
            if (node.TryGetProperty("prefab", out e))
            {
                string inner = Normalize(e.GetString());
                Context innerContext = new Context(inner, null);
                go = BuildNode(JsonOf(inner), parent, innerContext, pending, LastSegment(inner), "", nesting + 1);
            }
            else
            {
                go = new GameObject(defaultName);
                if (parent != null)
                    go.transform.SetParent(parent, false);
            }
            if (context.Root == null)
                context.Root = go;

            if (node.TryGetProperty("name", out e) && e.ValueKind == JsonValueKind.String)
                go.name = e.GetString();
            string here = where.Length == 0 ? go.name : where;
            if (node.TryGetProperty("layer", out e))
                go.layer = LayerValue(e, context, here + ".layer");
            if (node.TryGetProperty("tag", out e) && e.ValueKind == JsonValueKind.String)
                go.tag = e.GetString();

            if (node.TryGetProperty("components", out e))
            {
                if (e.ValueKind != JsonValueKind.Array)
                    throw Error(context.Path, here, "\"components\" must be an array");
                List<Component> claimed = new List<Component>();
                int i = 0;
                foreach (JsonElement c in e.EnumerateArray())
                    AddComponentFrom(go, c, context, pending, claimed, here + ".components[" + (i++) + "]");
            }

            // The transform may have been replaced by a RectTransform above, so it is set now.
            if (node.TryGetProperty("position", out e))
                go.transform.localPosition = (Vector3)ConvertValue(e, typeof(Vector3), context, here + ".position");
            if (node.TryGetProperty("rotation", out e))
                go.transform.localRotation = (Quaternion)ConvertValue(e, typeof(Quaternion), context, here + ".rotation");
            if (node.TryGetProperty("scale", out e))
                go.transform.localScale = (Vector3)ConvertValue(e, typeof(Vector3), context, here + ".scale");

            if (node.TryGetProperty("children", out e))
            {
                if (e.ValueKind != JsonValueKind.Array)
                    throw Error(context.Path, here, "\"children\" must be an array");
                int i = 0;
                foreach (JsonElement child in e.EnumerateArray())
                {
                    BuildNode(child, go.transform, context, pending, "GameObject", here + ".children[" + i + "]", nesting);
                    i++;
                }
            }

            if (node.TryGetProperty("active", out e))
            {
                if (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False)
                    throw Error(context.Path, here + ".active", "must be true or false");
                go.SetActive(e.GetBoolean());
            }
            return go;
        }

        private static void AddComponentFrom(GameObject go, JsonElement c, Context context, List<Pending> pending, List<Component> claimed, string where)
        {
            JsonElement e;
            if (c.ValueKind != JsonValueKind.Object || !c.TryGetProperty("type", out e) || e.ValueKind != JsonValueKind.String)
                throw Error(context.Path, where, "a component must be {\"type\": \"TypeName\", ...}");
            Type type = FindType(e.GetString(), typeof(Component), context.Path, where);

            Component component = null;
            if (type == typeof(Transform) || (typeof(Transform).IsAssignableFrom(type) && type.IsInstanceOfType(go.transform)))
            {
                component = go.transform;
            }
            else
            {
                // One already there (added by [RequireComponent]) and not yet given by this list is reused.
                foreach (Component existing in go.GetComponents<Component>())
                {
                    if (existing != null && existing.GetType() == type && !claimed.Contains(existing))
                    {
                        component = existing;
                        break;
                    }
                }
                if (component == null)
                {
                    component = go.AddComponent(type);
                    if (component == null)
                        throw Error(context.Path, where, "could not add " + type.Name);
                    if (typeof(Transform).IsAssignableFrom(type))
                        component = go.transform;
                }
            }
            claimed.Add(component);

            if (c.TryGetProperty("enabled", out e))
            {
                PropertyInfo enabled = component.GetType().GetProperty("enabled", BindingFlags.Instance | BindingFlags.Public);
                if (enabled == null || !enabled.CanWrite)
                    throw Error(context.Path, where + ".enabled", type.Name + " cannot be enabled or disabled");
                enabled.SetValue(component, e.ValueKind == JsonValueKind.True);
            }
            if (c.TryGetProperty("fields", out e) && e.ValueKind != JsonValueKind.Null)
                pending.Add(new Pending { Target = component, Fields = e, Context = context, Where = where + ".fields" });
        }

        // ------------------------------------------------------------------ fields and values

        private static void ApplyFields(object target, JsonElement fields, Context context, string where)
        {
            if (fields.ValueKind != JsonValueKind.Object)
                throw Error(context.Path, where, "fields must be a JSON object");
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                string at = where + "." + p.Name;
                MemberInfo member = FindMember(type, p.Name);
                if (member == null)
                    throw Error(context.Path, at, type.Name + " has no field or settable property " + p.Name);
                FieldInfo field = member as FieldInfo;
                if (field != null)
                {
                    field.SetValue(target, ConvertValue(p.Value, field.FieldType, context, at));
                }
                else
                {
                    PropertyInfo property = (PropertyInfo)member;
                    property.SetValue(target, ConvertValue(p.Value, property.PropertyType, context, at));
                }
            }
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, flags);
                if (field != null && !field.IsInitOnly)
                    return field;
                PropertyInfo property = t.GetProperty(name, flags);
                if (property != null && property.GetSetMethod(true) != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        private static object ConvertValue(JsonElement e, Type t, Context context, string where)
        {
            Type underlying = Nullable.GetUnderlyingType(t);
            if (e.ValueKind == JsonValueKind.Null)
                return t.IsValueType && underlying == null ? Activator.CreateInstance(t) : null;
            if (underlying != null)
                t = underlying;

            if (t == typeof(string))
            {
                if (e.ValueKind == JsonValueKind.String)
                    return e.GetString();
                if (e.ValueKind == JsonValueKind.Number || e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
                    return e.GetRawText();
                throw Error(context.Path, where, "expected a string");
            }
            if (t == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
                    return e.GetBoolean();
                throw Error(context.Path, where, "expected true or false");
            }
            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.Number)
                    return Enum.ToObject(t, e.GetInt64());
                if (e.ValueKind == JsonValueKind.String)
                {
                    try
                    {
                        return Enum.Parse(t, e.GetString().Replace('|', ','));
                    }
                    catch (ArgumentException)
                    {
                        throw Error(context.Path, where, "'" + e.GetString() + "' is not a value of " + t.Name + " (" + string.Join(", ", Enum.GetNames(t)) + ")");
                    }
                }
                throw Error(context.Path, where, "expected a name of " + t.Name);
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (e.ValueKind != JsonValueKind.Number)
                    throw Error(context.Path, where, "expected a number");
                try
                {
                    if (t == typeof(float))
                        return (float)e.GetDouble();
                    if (t == typeof(double))
                        return e.GetDouble();
                    if (t == typeof(decimal))
                        return e.GetDecimal();
                    long whole;
                    if (e.TryGetInt64(out whole))
                        return Convert.ChangeType(whole, t);
                    double d = e.GetDouble();
                    if (Math.Floor(d) != d)
                        throw Error(context.Path, where, "expected a whole number");
                    return Convert.ChangeType((long)d, t);
                }
                catch (OverflowException)
                {
                    throw Error(context.Path, where, "number out of range for " + t.Name);
                }
            }
            if (t == typeof(LayerMask))
                return LayerMaskValue(e, context, where);
            if (e.ValueKind == JsonValueKind.Array)
            {
                object special = MathValue(e, t, context, where);
                if (special != null)
                    return special;
            }
            if (typeof(Object).IsAssignableFrom(t))
                return ReferenceValue(e, t, context, where);
            if (t.IsArray)
            {
                if (e.ValueKind != JsonValueKind.Array)
                    throw Error(context.Path, where, "expected an array");
                Type elementType = t.GetElementType();
                Array array = Array.CreateInstance(elementType, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    array.SetValue(ConvertValue(item, elementType, context, where + "[" + i + "]"), i);
                    i++;
                }
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (e.ValueKind != JsonValueKind.Array)
                    throw Error(context.Path, where, "expected an array");
                Type elementType = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(ConvertValue(item, elementType, context, where + "[" + i + "]"));
                    i++;
                }
                return list;
            }
            if (e.ValueKind == JsonValueKind.Object && !t.IsAbstract && !t.IsInterface)
            {
                object instance;
                try
                {
                    instance = Activator.CreateInstance(t, true);
                }
                catch (MissingMethodException)
                {
                    throw Error(context.Path, where, t.Name + " has no constructor without arguments");
                }
                ApplyFields(instance, e, context, where);
                return instance;
            }
            throw Error(context.Path, where, "cannot make a " + t.Name + " from " + e.GetRawText());
        }

        private static float[] Floats(JsonElement e, Context context, string where)
        {
            float[] values = new float[e.GetArrayLength()];
            int i = 0;
            foreach (JsonElement item in e.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Number)
                    throw Error(context.Path, where, "expected an array of numbers");
                values[i++] = (float)item.GetDouble();
            }
            return values;
        }

        /// <summary>Vectors, quaternions, colors and rects from arrays of numbers; null for other types.</summary>
        private static object MathValue(JsonElement e, Type t, Context context, string where)
        {
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4))
            {
                int n = t == typeof(Vector2) ? 2 : t == typeof(Vector3) ? 3 : 4;
                float[] v = Floats(e, context, where);
                if (v.Length < 2 || v.Length > n)
                    throw Error(context.Path, where, "expected 2 to " + n + " numbers");
                return SetFloats(t, new[] { "x", "y", "z", "w" }, v);
            }
            if (t == typeof(Quaternion))
            {
                float[] v = Floats(e, context, where);
                if (v.Length == 3)
                    return Quaternion.Euler(v[0], v[1], v[2]);
                if (v.Length == 4)
                    return SetFloats(t, new[] { "x", "y", "z", "w" }, v);
                throw Error(context.Path, where, "expected [x,y,z] Euler degrees or [x,y,z,w]");
            }
            if (t == typeof(Color))
            {
                float[] v = Floats(e, context, where);
                if (v.Length == 3)
                    return new Color(v[0], v[1], v[2]);
                if (v.Length == 4)
                    return new Color(v[0], v[1], v[2], v[3]);
                throw Error(context.Path, where, "expected [r,g,b] or [r,g,b,a]");
            }
            if (t == typeof(Color32))
            {
                float[] v = Floats(e, context, where);
                if (v.Length != 3 && v.Length != 4)
                    throw Error(context.Path, where, "expected [r,g,b] or [r,g,b,a] (0..255)");
                return new Color32((byte)v[0], (byte)v[1], (byte)v[2], v.Length == 4 ? (byte)v[3] : (byte)255);
            }
            if (t == typeof(Rect))
            {
                float[] v = Floats(e, context, where);
                if (v.Length != 4)
                    throw Error(context.Path, where, "expected [x,y,width,height]");
                return new Rect(v[0], v[1], v[2], v[3]);
            }
            return null;
        }

        private static object SetFloats(Type t, string[] names, float[] values)
        {
            object boxed = Activator.CreateInstance(t);
            for (int i = 0; i < values.Length; i++)
            {
                MemberInfo member = FindMember(t, names[i]);
                if (member is FieldInfo)
                    ((FieldInfo)member).SetValue(boxed, values[i]);
                else if (member is PropertyInfo)
                    ((PropertyInfo)member).SetValue(boxed, values[i]);
            }
            return boxed;
        }

        private static int LayerValue(JsonElement e, Context context, string where)
        {
            if (e.ValueKind == JsonValueKind.Number)
                return e.GetInt32();
            if (e.ValueKind == JsonValueKind.String)
            {
                int layer = LayerOf(e.GetString());
                if (layer < 0)
                    throw Error(context.Path, where, "no layer named '" + e.GetString() + "' in ProjectSettings.json");
                return layer;
            }
            throw Error(context.Path, where, "expected a layer name or number");
        }

        private static LayerMask LayerMaskValue(JsonElement e, Context context, string where)
        {
            if (e.ValueKind == JsonValueKind.Number)
                return e.GetInt32();
            if (e.ValueKind == JsonValueKind.String)
                return 1 << LayerValue(e, context, where);
            if (e.ValueKind == JsonValueKind.Array)
            {
                int mask = 0;
                foreach (JsonElement item in e.EnumerateArray())
                    mask |= 1 << LayerValue(item, context, where);
                return mask;
            }
            throw Error(context.Path, where, "expected a layer mask number, a layer name or a list of layer names");
        }

        private static Object ReferenceValue(JsonElement e, Type t, Context context, string where)
        {
            JsonElement p;
            string assetPath = null;
            if (e.ValueKind == JsonValueKind.String)
                assetPath = e.GetString();
            else if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("asset", out p) && p.ValueKind == JsonValueKind.String)
                assetPath = p.GetString();

            if (assetPath != null)
            {
                string normalized = Normalize(assetPath);
                Object loaded = Load(normalized, t);
                if (loaded == null)
                {
                    if (!s_Assets.ContainsKey(normalized) && !File.Exists(FileOf(normalized)))
                        throw Error(context.Path, where, "no asset '" + assetPath + "' (" + FileOf(normalized) + ")");
                    throw Error(context.Path, where, "asset '" + assetPath + "' is not a " + t.Name);
                }
                return loaded;
            }

            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("ref", out p) && p.ValueKind == JsonValueKind.String)
            {
                if (context.Root == null)
                    throw Error(context.Path, where, "\"ref\" is only for objects inside a prefab");
                GameObject go = FindInPrefab(context.Root, p.GetString());
                if (go == null)
                    throw Error(context.Path, where, "no object '" + p.GetString() + "' inside the prefab");
                JsonElement c;
                Object found;
                if (e.TryGetProperty("component", out c) && c.ValueKind == JsonValueKind.String)
                    found = go.GetComponent(FindType(c.GetString(), typeof(Component), context.Path, where));
                else if (t.IsInstanceOfType(go))
                    found = go;
                else if (typeof(Component).IsAssignableFrom(t))
                    found = go.GetComponent(t);
                else
                    found = null;
                if (found == null)
                    throw Error(context.Path, where, "'" + p.GetString() + "' has no " + t.Name);
                if (!t.IsInstanceOfType(found))
                    throw Error(context.Path, where, "'" + p.GetString() + "' gives a " + found.GetType().Name + ", not a " + t.Name);
                return found;
            }
            throw Error(context.Path, where, "an object reference must be {\"asset\": \"path\"} or {\"ref\": \"Child/Path\", \"component\": \"Type\"}");
        }

        private static GameObject FindInPrefab(GameObject root, string path)
        {
            Transform t = root.transform;
            foreach (string part in Normalize(path).Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                for (int i = 0; i < t.childCount && next == null; i++)
                    if (t.GetChild(i).name == part)
                        next = t.GetChild(i);
                if (next == null)
                    return null;
                t = next;
            }
            return t.gameObject;
        }

        // ------------------------------------------------------------------ types by name

        private static Dictionary<string, List<Type>> s_Types;
        private static int s_TypesAssemblyCount = -1;
        private static bool s_ReferencesLoaded;

        private static bool IsFramework(Assembly a)
        {
            string name = a.GetName().Name ?? "";
            return name == "mscorlib" || name == "netstandard" || name.StartsWith("System") || name.StartsWith("Microsoft");
        }

        private static void IndexTypes()
        {
            if (!s_ReferencesLoaded)
            {
                s_ReferencesLoaded = true;
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    foreach (AssemblyName reference in entry.GetReferencedAssemblies())
                    {
                        try { Assembly.Load(reference); }
                        catch (Exception) { }
                    }
                }
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types != null && assemblies.Length == s_TypesAssemblyCount)
                return;
            Dictionary<string, List<Type>> index = new Dictionary<string, List<Type>>();
            foreach (Assembly a in assemblies)
            {
                if (IsFramework(a) || a.IsDynamic)
                    continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                foreach (Type type in types)
                {
                    if (type == null || type.IsGenericTypeDefinition)
                        continue;
                    string nested = type.Name;
                    for (Type outer = type.DeclaringType; outer != null; outer = outer.DeclaringType)
                        nested = outer.Name + "+" + nested;
                    List<string> keys = new List<string> { nested, nested.Replace('+', '.') };
                    if (!string.IsNullOrEmpty(type.Namespace))
                    {
                        keys.Add(type.Namespace + "." + nested);
                        keys.Add(type.Namespace + "." + nested.Replace('+', '.'));
                    }
                    foreach (string key in keys)
                    {
                        List<Type> list;
                        if (!index.TryGetValue(key, out list))
                            index[key] = list = new List<Type>();
                        if (!list.Contains(type))
                            list.Add(type);
                    }
                }
            }
            s_Types = index;
            s_TypesAssemblyCount = assemblies.Length;
        }

        /// <summary>A type by name deriving from baseType; the game's own (global namespace) wins a tie.</summary>
        private static Type FindType(string name, Type baseType, string path, string where)
        {
            IndexTypes();
            List<Type> found;
            List<Type> fits = new List<Type>();
            if (s_Types.TryGetValue(name.Trim(), out found))
                foreach (Type t in found)
                    if (baseType.IsAssignableFrom(t))
                        fits.Add(t);
            if (fits.Count == 1)
                return fits[0];
            if (fits.Count == 0)
                throw Error(path, where, "no " + baseType.Name + " type named '" + name + "'");
            List<Type> global = fits.FindAll(t => string.IsNullOrEmpty(t.Namespace));
            if (global.Count == 1)
                return global[0];
            throw Error(path, where, "the type name '" + name + "' is ambiguous (" + string.Join(", ", fits.ConvertAll(t => t.FullName)) + "); give its namespace");
        }

        private static Exception Error(string path, string where, string message)
        {
            string at = path + ".json" + (string.IsNullOrEmpty(where) ? "" : " at " + where);
            return new InvalidDataException("Resources " + at + ": " + message);
        }
    }
}
