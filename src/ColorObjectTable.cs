using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

// Lookup table of colors, grouped into folders: one ColorEntry per authored color,
// with the color it displays as and the outline color drawn at its edges.
[CreateAssetMenu(menuName = "Belvezo/Color Object Table", fileName = "ColorObjectTable")]
public sealed class ColorObjectTable : ScriptableObject
{
    // Every entry bakes back to back in plain list order — folders only keep the
    // colors organized in the inspector. A new table starts out with one
    // "Folder" holding a single red entry.
    [Tooltip("Folders exist purely to organize this list in the inspector — " +
             "bake order is every folder's colors back to back, top to bottom, " +
             "and matters twice over: it's the order colors claim their 9-bit index " +
             "slot (there are 512 of them; each folder/color is otherwise " +
             "independent), and it's each color's edge tie-break priority (see " +
             "OutlineColorTableBinder.Bake) — earlier in the list always wins a " +
             "same-depth tie against later.")]
    public List<ColorEntryFolder> folders;

    /// <summary>
    /// Unity also calls this constructor when loading a saved table; the deserialized list then
    /// replaces this default.
    /// </summary>
    public ColorObjectTable()
    {
        folders = new List<ColorEntryFolder>
        {
            new ColorEntryFolder
            {
                label = "Folder",
                colors = new List<ColorEntry>
                {
                    new ColorEntry
                    {
                        color = Color.red,
                        mappedColor = Color.red,
                        outlineColor = new Color(0.5f, 0f, 0f)
                    }
                }
            }
        };
    }
}

// A labeled group of ColorEntry in the inspector. Which folder a color lives in
// carries no meaning to the bake itself — only list position does.
[System.Serializable]
public sealed class ColorEntryFolder
{
    public string label = "Folder";
    public List<ColorEntry> colors = new List<ColorEntry>();
}

/// <summary>
/// Only an exact match on color ties a renderer to this entry. FormerlySerializedAs lets data saved
/// under "isDecoration" load into outlineGroup.
/// </summary>
[System.Serializable]
public sealed class ColorEntry
{
    // Colors only get a color-difference outline against entries with the same
    // group number; depth/normal outlines still draw regardless of group.
    [Tooltip("Colors whose outline group numbers differ don't get a " +
             "color-difference outline against each other (a depth or normal edge " +
             "between them still draws one) — use for texture-only detail painted " +
             "onto a surface that shouldn't seam against the surface itself. " +
             "Colors that share a group number, including the default 0, still " +
             "outline against each other normally.")]
    [FormerlySerializedAs("isDecoration")]
    public int outlineGroup = 0;
    public string label = "Color";
    [Tooltip("The authored color this entry matches. Renderers using this exact color get index-encoded so the outline system can identify them.")]
    public Color color = Color.white;
    [Tooltip("Color this entry actually displays as in the final render. Usually the same as Color — set it differently to use Color purely as an internal tag (e.g. several distinguishable marker colors painted on one object's submeshes that should all read as that object's single true color once composited).")]
    public Color mappedColor = Color.white;
    [Tooltip("Outline color drawn at edges bordering this color.")]
    public Color outlineColor = Color.black;
}
