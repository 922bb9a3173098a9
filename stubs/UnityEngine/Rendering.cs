// Stand-in for the game engine's rendering API: shaders, materials, meshes, renderers and draw calls.
// Nothing is drawn: draw calls are recorded so that the host and tests can read what was asked for.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace UnityEngine
{
    /// <summary>A shader by name; there are no shader programs, so every name is found.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        private Shader(string name) { this.name = name; }

        /// <summary>The same Shader object for the same name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (Shaders)
            {
                if (!Shaders.TryGetValue(name, out Shader shader)) Shaders[name] = shader = new Shader(name);
                return shader;
            }
        }

        /// <summary>A stable id per property name for the life of the process.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }

    /// <summary>A shader with colour properties. A property exists once it has been set (or loaded).</summary>
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly Dictionary<int, Color> colors;

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            colors = new Dictionary<int, Color>();
        }

        /// <summary>A copy with the same shader, name and property values.</summary>
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
        }

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => colors.ContainsKey(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : Color.clear;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }

    public sealed class Mesh : Object
    {
    }

    /// <summary>Per-draw property values; a getter gives the type's default for a value never set.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : Color.clear;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float f) ? f : 0f;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture t) ? t : null;
    }

    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        /// <summary>The copies this renderer made through <see cref="materials"/>; they are not copied again.</summary>
        private HashSet<Material> ownCopies = new HashSet<Material>();

        public bool enabled = true;
        public int sortingOrder;

        /// <summary>A copy of the material array; assigning stores a copy of the given array.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])slots.Clone();
            set => slots = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>
        /// As in the engine: each material not yet this renderer's own is replaced by a copy of it
        /// that belongs to this renderer, so changing it leaves the shared material alone.
        /// </summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    Material m = slots[i];
                    if (m == null || ownCopies.Contains(m)) continue;
                    var copy = new Material(m) { name = m.name + " (Instance)" };
                    ownCopies.Add(copy);
                    slots[i] = copy;
                }
                return (Material[])slots.Clone();
            }
        }

        protected internal override void AfterClone()
        {
            base.AfterClone();
            slots = (Material[])slots.Clone();
            ownCopies = new HashSet<Material>();
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    /// <summary>One recorded instanced draw (from Graphics or a CommandBuffer).</summary>
    public sealed class InstancedDraw
    {
        public Mesh mesh;
        public Material material;
        /// <summary>A copy of the instances drawn: exactly the call's count.</summary>
        public Matrix4x4[] matrices;
        public MaterialPropertyBlock properties;

        internal static InstancedDraw Record(Mesh mesh, Material material,
            IList<Matrix4x4> matrices, int count, MaterialPropertyBlock properties)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
            if (count < 0 || count > Graphics.MaxInstances || count > matrices.Count)
                throw new ArgumentOutOfRangeException(nameof(count), $"An instanced draw takes 0 to {Graphics.MaxInstances} instances, and no more than it is given.");
            var copy = new Matrix4x4[count];
            for (int i = 0; i < count; i++) copy[i] = matrices[i];
            return new InstancedDraw
            {
                mesh = mesh, material = material, matrices = copy, properties = properties,
            };
        }
    }

    public static class Graphics
    {
        internal const int MaxInstances = 1023;
        private static int drawFrame = -1;

        /// <summary>
        /// Stand-in: the draws asked for in the latest frame that drew anything (the list is emptied
        /// by the first draw of a new frame, as a frame's draws are gone once it is shown). Tests may
        /// read and clear it.
        /// </summary>
        public static readonly List<InstancedDraw> drawn = new List<InstancedDraw>();

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices,
            MaterialPropertyBlock properties)
        {
            InstancedDraw draw = InstancedDraw.Record(mesh, material, matrices, matrices?.Count ?? 0, properties);
            if (drawFrame != Time.frameCount)
            {
                drawn.Clear();
                drawFrame = Time.frameCount;
            }
            drawn.Add(draw);
        }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        /// <summary>Stand-in: the texture of the last SetCursor (null is the system cursor).</summary>
        public static Texture2D currentTexture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => currentTexture = texture;
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { AfterDepthNormalsTexture }

    public enum BuiltinRenderTextureType { CameraTarget }

    /// <summary>Names a render target: a built-in one or a texture.</summary>
    public readonly struct RenderTargetIdentifier : IEquatable<RenderTargetIdentifier>
    {
        private readonly BuiltinRenderTextureType type;
        private readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; texture = null; }
        public RenderTargetIdentifier(Texture texture) { type = default; this.texture = texture; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);

        public bool Equals(RenderTargetIdentifier other) =>
            ReferenceEquals(texture, other.texture) && (texture != null || type == other.type);
        public override bool Equals(object obj) => obj is RenderTargetIdentifier other && Equals(other);
        public override int GetHashCode() => texture != null ? texture.GetHashCode() : type.GetHashCode();
        public static bool operator ==(RenderTargetIdentifier a, RenderTargetIdentifier b) => a.Equals(b);
        public static bool operator !=(RenderTargetIdentifier a, RenderTargetIdentifier b) => !a.Equals(b);
        public override string ToString() => texture != null ? "Texture " + texture.name : type.ToString();
    }

    /// <summary>A list of recorded commands that a camera or effect runs; here it only keeps them.</summary>
    public class CommandBuffer
    {
        public string name = "";
        /// <summary>Stand-in: the instanced draws recorded since the last Clear.</summary>
        public readonly List<InstancedDraw> draws = new List<InstancedDraw>();
        /// <summary>Stand-in: the full-screen blits recorded since the last Clear.</summary>
        public readonly List<FullscreenBlit> blits = new List<FullscreenBlit>();

        public void Clear()
        {
            draws.Clear();
            blits.Clear();
        }

        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) =>
            draws.Add(InstancedDraw.Record(mesh, material, matrices, count, null));
    }
}
