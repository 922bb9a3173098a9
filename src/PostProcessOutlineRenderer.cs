using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

// Draws the outline effect: every PostProcessOutline setting goes to the outline shader's
// property sheet, with the colour lookup baked by OutlineColorTableBinder.
public sealed class PostProcessOutlineRenderer : PostProcessEffectRenderer<PostProcessOutline>
{
    const float ReferenceHeight = 1080f;

    public override void Render(PostProcessRenderContext context)
    {
        PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/PostProcessOutline"));
        MaterialPropertyBlock properties = sheet.properties;

        // The scale is set in pixels at 1080p, so it grows with the target's height.
        properties.SetFloat("_Scale", settings.scale.value * context.screenHeight / ReferenceHeight);
        properties.SetFloat("_WorldDepthThreshold", settings.worldDepthThreshold.value);
        properties.SetFloat("_SlopeCompensation", settings.slopeCompensation.value ? 1 : 0);
        properties.SetFloat("_RawDepthSlope", settings.rawDepthSlope.value ? 1 : 0);
        properties.SetFloat("_NormalEdgeDetection", settings.normalEdgeDetection.value ? 1 : 0);
        properties.SetFloat("_NormalThreshold", settings.normalThreshold.value);
        properties.SetFloat("_ColorDiffEdgeDetection", settings.colorDiffEdgeDetection.value ? 1 : 0);
        properties.SetFloat("_ShowOverlay", settings.showOverlay.value ? 1 : 0);
        if (OutlineColorTableBinder.LookupTexture != null)
            properties.SetTexture("_ColorLookup", OutlineColorTableBinder.LookupTexture);

        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }
}
