// Stands in for the Unity engine: Resources.Load. Data assets are read from Resources/<path>.json next to the program;
// art and prefabs are blank placeholders named after their path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Environment variable that overrides the folder the data files are read from.</summary>
        public const string FolderVariable = "PEX_RESOURCES_PATH";

        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Action<GameObject>> prefabBuilders = new Dictionary<string, Action<GameObject>>();

        /// <summary>The folder holding the data files: $PEX_RESOURCES_PATH, or Resources/ next to the program.</summary>
        public static string Folder
        {
            get
            {
                string env = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "Resources") : env;
            }
        }

        /// <summary>Stand-in member for the host: fills the prefab at this path (instead of a blank one) the first time it is loaded.</summary>
        public static void RegisterPrefab(string path, Action<GameObject> build) { prefabBuilders[path] = build; }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out Object hit) && hit) return hit;
            Object asset = Make(path, type);
            if (asset != null) cache[(path, type)] = asset;
            return asset;
        }

        static string FileFor(string path, params string[] extensions)
        {
            foreach (string ext in extensions)
            {
                string f = Path.Combine(Folder, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        static Object Make(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
            {
                string file = FileFor(path, ".json");
                if (file == null) return null;
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                    Fill(so, doc.RootElement);
                so.name = name;
                Messages.Send(so, "Awake", null);
                Messages.Send(so, "OnEnable", null);
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FileFor(path, ".json", ".txt", ".bytes", ".xml", ".csv");
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }
            // When no asset exists at the path, Unity's Resources.Load returns null, but here a
            // GameObject or component request still gets a fresh blank prefab, with the component
            // added if it is not already there.
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = new GameObject(name, true);
                if (type == typeof(RectTransform) || prefabBuilders.ContainsKey(path)) prefab.AddComponent(typeof(RectTransform));
                if (prefabBuilders.TryGetValue(path, out Action<GameObject> build)) BuildPrefab(prefab, build);
                if (typeof(Component).IsAssignableFrom(type))
                    return prefab.GetComponent(type) ?? (type.IsAbstract || type.IsInterface ? null : prefab.AddComponent(type));
                return prefab;
            }
            // Sprites, textures, materials and any other non-ScriptableObject type get an empty
            // placeholder even when nothing exists at the path, where Unity would give null.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(0, 0) { name = name }, new Rect(0, 0, 0, 0), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(0, 0) { name = name };
            if (type == typeof(Material)) return new Material() { name = name };
            if (type == typeof(ScriptableObject)) return null;
            Object placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }

        // Objects made while the host builds a prefab are prefab parts: no messages, not in any scene.
        static void BuildPrefab(GameObject prefab, Action<GameObject> build)
        {
            EngineLoop.suppressAwake++;
            try { build(prefab); }
            finally { EngineLoop.suppressAwake--; }
            MarkAsset(prefab.transform);
        }
        static void MarkAsset(Transform t)
        {
            t.gameObject.isAsset = true;
            EngineLoop.Unregister(t.gameObject);
            foreach (Transform c in t.children) MarkAsset(c);
        }

        // ---- JSON to fields, by name (public and [SerializeField] fields; engine objects stay null)
        static void Fill(object target, JsonElement json)
        {
            for (Type t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (!Property(json, f, out JsonElement value)) continue;
                    object v = Convert(value, f.FieldType, f.GetValue(target));
                    if (v != null || !f.FieldType.IsValueType) f.SetValue(target, v);
                }
        }

        static bool Property(JsonElement json, FieldInfo f, out JsonElement value)
        {
            if (json.TryGetProperty(f.Name, out value)) return true;
            foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                if (json.TryGetProperty(old.oldName, out value)) return true;
            return false;
        }

        static object Convert(JsonElement v, Type type, object current)
        {
            // Fields that hold engine objects always stay null here, whereas a loaded Unity asset
            // keeps its serialized references to other assets.
            if (v.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract) return null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetInt32() != 0 : v.GetBoolean();
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                Array a = Array.CreateInstance(e, v.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in v.EnumerateArray()) a.SetValue(Convert(item, e, null), i++);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) l.Add(Convert(item, type.GetGenericArguments()[0], null));
                return l;
            }
            object obj = current ?? (type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true));
            Fill(obj, v);
            return obj;
        }

        internal static void Reset() { cache.Clear(); prefabBuilders.Clear(); }
    }
}
