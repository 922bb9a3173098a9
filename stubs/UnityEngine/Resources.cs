// Stand-in for the game engine's Resources folder and its assets (TextAsset, ScriptableObject).
//
// Resources.Load<T>(path) reads from <program folder>/Resources, with '/' in path. A missing file
// gives null. Each (type, path) is loaded once and the same object is handed out after that. The
// engine imports art into its own formats; this stand-in reads these plain files instead:
//
// - TextAsset:   <path>.json, else <path>.txt; `text` is the whole file.
// - Texture2D:   <path>.png, an 8-bit PNG (RGB, RGBA, grey or grey+alpha, not interlaced).
// - Sprite:      <path>.png, a sprite covering the whole texture, pivot at its centre.
// - Material:    <path>.mat.json
//                  {"shader": "Custom/FlatColor",
//                   "colors": {"_Color": {"r": 1, "g": 0, "b": 0, "a": 1}}}
//                "shader" (a Shader.Find name) and "colors" are optional; in a colour "a" may be left
//                out (1).
// - Mesh:        <path>.mesh.json   {"name": "ScaleTail"}   Geometry is not kept: the file stands for
//                the mesh, and "name" (optional) defaults to the file's name.
// - GameObject:  <path>.prefab.json, a prefab that belongs to no scene (Instantiate puts copies in one):
//                  {"name": "Conveyor", "active": true,
//                   "components": [{"type": "MeshRenderer", "materials": ["3D/ConveyorArt/Mat1"]},
//                                  {"type": "SpriteRenderer"}, {"type": "RectTransform"}],
//                   "children": [ objects of the same shape ]}
//                "name" defaults to the file's name (children: "GameObject"); "active" defaults to
//                true; "type" is the name of a component class of this engine stand-in; "materials"
//                (renderers only) are Material paths as above, loaded with Resources.Load.
// - ScriptableObject subclasses: <path>.asset.json, one JSON object whose properties set the
//                instance's serialized fields (public ones, and others marked [SerializeField]) by
//                name or by a [FormerlySerializedAs] name; fields it leaves out keep the value the
//                constructor gave them. Nested [Serializable] classes and structs are objects of the
//                same kind, lists and arrays are JSON arrays, enums are names or numbers, a Color is
//                {"r":..,"g":..,"b":..,"a":..} ("a" optional), and a field holding an engine asset
//                (Sprite, Material...) is that asset's Resources path as a string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; private set; }

        internal TextAsset(string text) { this.text = text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, nonPublic: true);
            instance.name = "";
            return instance;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<(Type, string), Object> Loaded = new Dictionary<(Type, string), Object>();

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        private static Object Load(string path, Type type)
        {
            if (path == null) return null;
            if (Loaded.TryGetValue((type, path), out Object cached)) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path.TrimStart('/'));
            string name = Path.GetFileName(path);
            Object asset = Read(path, file, name, type);
            if (asset == null) return null;
            asset.name ??= name;
            Loaded[(type, path)] = asset;
            return asset;
        }

        private static Object Read(string path, string file, string name, Type type)
        {
            if (type == typeof(TextAsset))
            {
                string text = ReadText(file + ".json") ?? ReadText(file + ".txt");
                return text == null ? null : new TextAsset(text) { name = name };
            }
            if (type == typeof(Texture2D))
            {
                if (!File.Exists(file + ".png")) return null;
                var texture = new Texture2D(1, 1) { name = name };
                if (!texture.LoadImage(File.ReadAllBytes(file + ".png")))
                    throw new InvalidDataException($"Resources: '{file}.png' is not a PNG this stand-in reads.");
                return texture;
            }
            if (type == typeof(Sprite))
            {
                if (!File.Exists(file + ".png")) return null;
                var texture = (Texture2D)Load(path, typeof(Texture2D));
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(Material))
            {
                using JsonDocument doc = ReadJson(file + ".mat.json");
                return doc == null ? null : ReadMaterial(doc.RootElement, name);
            }
            if (type == typeof(Mesh))
            {
                using JsonDocument doc = ReadJson(file + ".mesh.json");
                if (doc == null) return null;
                return new Mesh { name = doc.RootElement.TryGetProperty("name", out JsonElement n) ? n.GetString() : name };
            }
            if (type == typeof(GameObject))
            {
                using JsonDocument doc = ReadJson(file + ".prefab.json");
                return doc == null ? null : ReadPrefab(doc.RootElement, name);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                using JsonDocument doc = ReadJson(file + ".asset.json");
                if (doc == null) return null;
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                Populate(asset, doc.RootElement);
                asset.name = name;
                return asset;
            }
            return null;
        }

        private static string ReadText(string file) => File.Exists(file) ? File.ReadAllText(file) : null;

        private static JsonDocument ReadJson(string file) =>
            File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)) : null;

        private static Material ReadMaterial(JsonElement e, string name)
        {
            Shader shader = e.TryGetProperty("shader", out JsonElement s) ? Shader.Find(s.GetString()) : null;
            var material = new Material(shader) { name = name };
            if (e.TryGetProperty("colors", out JsonElement colors))
                foreach (JsonProperty p in colors.EnumerateObject()) material.SetColor(p.Name, ReadColor(p.Value));
            return material;
        }

        private static Color ReadColor(JsonElement e) => new Color(
            e.GetProperty("r").GetSingle(), e.GetProperty("g").GetSingle(), e.GetProperty("b").GetSingle(),
            e.TryGetProperty("a", out JsonElement a) ? a.GetSingle() : 1f);

        private static GameObject ReadPrefab(JsonElement e, string defaultName)
        {
            string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName;
            GameObject go = GameObject.CreateAsset(name);
            if (e.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = ComponentType(typeName)
                        ?? throw new InvalidDataException($"Resources: prefab '{name}' names an unknown component '{typeName}'.");
                    if (type == typeof(Transform)) continue;
                    Component component = go.AddComponent(type);
                    if (component is Renderer renderer && c.TryGetProperty("materials", out JsonElement materials))
                    {
                        renderer.sharedMaterials = materials.EnumerateArray().Select(m =>
                        {
                            Material material = Load<Material>(m.GetString());
                            if (material == null) Debug.LogWarning($"Resources: prefab '{name}': material '{m.GetString()}' not found.");
                            return material;
                        }).ToArray();
                    }
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement c in children.EnumerateArray())
                    ReadPrefab(c, "GameObject").transform.SetParent(go.transform, false);
            }
            if (e.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
            return go;
        }

        private static Type ComponentType(string name) =>
            typeof(Resources).Assembly.GetTypes().FirstOrDefault(t =>
                (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);

        /// <summary>Sets the serialized fields of target that the JSON object names.</summary>
        private static void Populate(object target, JsonElement e)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    IEnumerable<string> names = new[] { f.Name }.Concat(f.GetCustomAttributes<FormerlySerializedAsAttribute>().Select(a => a.oldName));
                    foreach (string fieldName in names)
                    {
                        if (!e.TryGetProperty(fieldName, out JsonElement value)) continue;
                        f.SetValue(target, ReadValue(value, f.FieldType));
                        break;
                    }
                }
            }
        }

        private static object ReadValue(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(Color)) return ReadColor(e);
            if (typeof(Object).IsAssignableFrom(type)) return Load(e.GetString(), type);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JsonElement[] items = e.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(ReadValue(items[i], element), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ReadValue(item, type.GetGenericArguments()[0]));
                return list;
            }
            bool plain = type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(IEnumerable).IsAssignableFrom(type);
            if (!plain && e.ValueKind == JsonValueKind.Object)
            {
                object value = Activator.CreateInstance(type, nonPublic: true);
                Populate(value, e);
                return value;
            }
            return e.Deserialize(type, Options);
        }
    }
}
