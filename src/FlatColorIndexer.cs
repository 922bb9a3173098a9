using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

// Swaps each "Custom/FlatColor" material on a renderer for the cached
// index-encoding material matching its color, as resolved through
// OutlineColorTableBinder. Materials whose color doesn't resolve are left as-is.
//
// OnEnable re-indexes every time the renderer becomes enabled; [ExecuteAlways]
// runs that same hook in edit mode as well as in play.
[ExecuteAlways]
public class FlatColorIndexer : MonoBehaviour
{
    void OnEnable()
    {
        // With no Renderer, Apply returns false; the pending result is ignored here.
        Apply(GetComponent<Renderer>());
    }

    /// <summary>
    /// Cached once so the property name isn't hashed on every call.
    /// </summary>
    static readonly int s_Color = Shader.PropertyToID("_Color");

    // Returns true if the renderer has at least one FlatColor material without a
    // recorded source color whose color didn't resolve through
    // OutlineColorTableBinder — the caller's signal that the sweep may need to
    // be run again once the table is available.
    public static bool Apply(Renderer renderer)
    {
        if (renderer == null) return false;

        // The array is a copy, so it is assigned back only when something changed.
        Material[] shared = renderer.sharedMaterials;
        bool changed = false;
        bool tableColorPending = false;
        for (int i = 0; i < shared.Length; i++)
        {
            Material mat = shared[i];
            if (mat == null || mat.shader == null || mat.shader.name != "Custom/FlatColor")
                continue;

            // Prefer the recorded source color (see
            // OutlineColorTableBinder.TryGetSourceColor) over mat.GetColor(s_Color)
            // when present.
            Color color;
            bool hasSourceColor = OutlineColorTableBinder.TryGetSourceColor(mat, out color);
            if (!hasSourceColor)
            {
                if (!mat.HasProperty(s_Color)) continue;
                color = mat.GetColor(s_Color);
            }

            Color indexColor;
            if (!OutlineColorTableBinder.TryGetIndexColor(color, out indexColor))
            {
                // Not a color the table knows about — leave it looking exactly
                // as-is; only a material without a recorded source color counts
                // as pending.
                if (!hasSourceColor)
                    tableColorPending = true;
                continue;
            }

            Material indexMaterial = OutlineColorTableBinder.GetIndexColorMaterial(indexColor, color);
            // An already-indexed material maps to itself, so this skip keeps repeated runs from
            // reassigning anything.
            if (indexMaterial == mat) continue;

            shared[i] = indexMaterial;
            changed = true;
        }
        if (changed)
            renderer.sharedMaterials = shared;

        return tableColorPending;
    }

    /// <summary>
    /// Includes inactive children so disabled renderers are indexed too. Returns true if any
    /// renderer reported a pending colour.
    /// </summary>
    public static bool ApplyToHierarchy(GameObject root)
    {
        bool tableColorPending = false;
        foreach (Renderer r in root.GetComponentsInChildren<Renderer>(includeInactive: true))
            if (Apply(r)) tableColorPending = true;
        return tableColorPending;
    }
}
