/*
 * Holds the outline effect's tunable values for the post-processing stack, which blends them
 * across volumes and hands them to PostProcessOutlineRenderer. The attribute runs that renderer at
 * BeforeStack, ahead of the stack's built-in effects, and its final true lets the effect draw in
 * the scene view as well.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

// Settings for the outline post-process effect rendered by
// PostProcessOutlineRenderer. Each ParameterOverride field appears on the
// PostProcessVolume's inspector entry for this effect.
[Serializable]
[PostProcess(typeof(PostProcessOutlineRenderer), PostProcessEvent.BeforeStack, "Belvezo/Post Process Outline", true)]
public sealed class PostProcessOutline : PostProcessEffectSettings
{
    [Tooltip("Outline thickness in pixels at 1080p. Automatically scales at other resolutions to keep visual thickness constant.")]
    public FloatParameter scale = new FloatParameter { value = 1.5f };

    /// <summary>
    /// The value is in eye-depth units, so the default 0.05 needs neighbours more than 0.05 apart
    /// along the view direction.
    /// </summary>
    [Tooltip("World-space (linear eye depth) difference required to draw a depth edge.")]
    public FloatParameter worldDepthThreshold = new FloatParameter { value = 0.05f };

    [Tooltip("Fit the expected depth from whichever neighbouring side has the smaller jump, instead of a flat threshold, so a real edge doesn't get its slope fitted across itself on tilted/curved surfaces.")]
    public BoolParameter slopeCompensation = new BoolParameter { value = true };

    [Tooltip("Fit the slope from raw (non-linear) depth instead of linear eye depth.")]
    public BoolParameter rawDepthSlope = new BoolParameter { value = false };

    [Tooltip("Also draw an edge where neighbouring surface normals diverge sharply — catches creased/curved geometry at similar depth that a depth-only test would miss.")]
    public BoolParameter normalEdgeDetection = new BoolParameter { value = true };

    /// <summary>
    /// Matching normals give a dot of 1 and perpendicular ones 0, so the default 0.7 flags
    /// neighbours more than about 45 degrees apart.
    /// </summary>
    [Range(-1f, 1f)]
    [Tooltip("Min dot product between neighbouring normals before it's an edge. Lower = only sharper creases count.")]
    public FloatParameter normalThreshold = new FloatParameter { value = 0.7f };

    /// <summary>
    /// Colors in different ColorEntry.outlineGroup numbers don't get this edge against each other.
    /// </summary>
    [Tooltip("Also draw an edge where neighbouring pixel colors differ at all — catches flat-shaded/textured boundaries that share depth and normal.")]
    public BoolParameter colorDiffEdgeDetection = new BoolParameter { value = true };

    [Tooltip("Draw the outline overlay at all. Turn off to see just the index-color-corrected scene with no outlines.")]
    public BoolParameter showOverlay = new BoolParameter { value = true };
}
