// Stand-in for the game engine's post-processing package: effect settings, their renderers, and a
// plain layer on a camera that runs each enabled effect's renderer every frame. Nothing is drawn:
// the renderers' commands are recorded in the layer's command buffer.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> parameter) => parameter.value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool> { }

    public enum PostProcessEvent { BeforeStack }

    /// <summary>Names the renderer class of an effect settings class.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
        }
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public abstract class PostProcessEffectRenderer
    {
        public abstract void Render(PostProcessRenderContext context);

        internal abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; set; }

        internal override void SetSettings(PostProcessEffectSettings settings) => this.settings = (T)settings;
    }

    /// <summary>A shader's property values for a full-screen pass.</summary>
    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();

        internal PropertySheet() { }
    }

    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        /// <summary>The same sheet for the same shader, frame after frame.</summary>
        public PropertySheet Get(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            if (!sheets.TryGetValue(shader, out PropertySheet sheet)) sheets[shader] = sheet = new PropertySheet();
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; }
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public int screenHeight { get; set; }
        public PropertySheetFactory propertySheets { get; set; }
    }

    /// <summary>One recorded full-screen pass.</summary>
    public sealed class FullscreenBlit
    {
        public RenderTargetIdentifier source;
        public RenderTargetIdentifier destination;
        public PropertySheet sheet;
        public int pass;
    }

    public static class RuntimeUtilities
    {
        /// <summary>Draws source to destination through the sheet's shader pass: recorded in the buffer.</summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source,
            RenderTargetIdentifier destination, PropertySheet propertySheet, int pass)
        {
            cmd.blits.Add(new FullscreenBlit { source = source, destination = destination, sheet = propertySheet, pass = pass });
        }
    }

    /// <summary>
    /// On a camera: each frame (LateUpdate) while the camera is enabled, clears its command buffer
    /// and calls Render of each enabled effect's renderer, made once per effect from the effect's
    /// PostProcessAttribute. Every effect draws from the camera's target to its target (the target
    /// texture if it has one).
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public List<PostProcessEffectSettings> effects = new List<PostProcessEffectSettings>();

        private Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer> renderers =
            new Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer>();

        /// <summary>Stand-in: the context of the latest frame (its command buffer and property sheets).</summary>
        public PostProcessRenderContext context { get; private set; }

        private void LateUpdate()
        {
            Camera camera = GetComponent<Camera>();
            if (camera == null || !camera.enabled) return;

            context ??= new PostProcessRenderContext
            {
                command = new CommandBuffer { name = "Post-processing" },
                propertySheets = new PropertySheetFactory(),
            };
            context.camera = camera;
            context.command.Clear();
            context.source = BuiltinRenderTextureType.CameraTarget;
            context.destination = camera.targetTexture != null ? camera.targetTexture : BuiltinRenderTextureType.CameraTarget;
            context.screenHeight = camera.PixelHeight;

            foreach (PostProcessEffectSettings effect in effects)
            {
                if (effect == null || !effect.enabled.value) continue;
                if (!renderers.TryGetValue(effect, out PostProcessEffectRenderer renderer))
                {
                    PostProcessAttribute attribute = effect.GetType().GetCustomAttribute<PostProcessAttribute>();
                    if (attribute == null) continue;
                    renderer = (PostProcessEffectRenderer)Activator.CreateInstance(attribute.renderer);
                    renderers[effect] = renderer;
                }
                renderer.SetSettings(effect);
                renderer.Render(context);
            }
        }
    }
}
