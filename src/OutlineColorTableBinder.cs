using System.Collections.Generic;
using UnityEngine;

// Bakes a ColorObjectTable for the outline effect: each entry gets a 9-bit index colour (3 bits a
// channel) that FlatColorIndexer paints objects with, and a lookup texture gives the outline
// shader each index's mapped colour, outline colour and outline group.
public class OutlineColorTableBinder : MonoBehaviour
{
    const int MaxColors = 512;

    public ColorObjectTable table;

    /// <summary>
    /// Goes up by one on every bake, so holders of index colours know to look them up again.
    /// </summary>
    public static int BakeGeneration { get; private set; }

    /// <summary>
    /// Row 0 holds each index's mapped colour, row 1 its outline colour, row 2 its outline group
    /// in the red channel (group / 255).
    /// </summary>
    public static Texture2D LookupTexture { get; private set; }

    static readonly Dictionary<Color, Color> s_IndexColors = new Dictionary<Color, Color>();
    static readonly Dictionary<Color, Material> s_IndexMaterials = new Dictionary<Color, Material>();
    static readonly Dictionary<Material, Color> s_SourceColors = new Dictionary<Material, Color>();

    void OnEnable()
    {
        if (table != null)
            Bake(table);
    }

    // Every folder's colours back to back, at most 512: entry i claims index i, and where a colour
    // repeats, the earlier entry keeps the lookup.
    public static void Bake(ColorObjectTable table)
    {
        s_IndexColors.Clear();
        LookupTexture = new Texture2D(MaxColors, 3);
        int index = 0;
        foreach (ColorEntryFolder folder in table.folders)
        {
            foreach (ColorEntry entry in folder.colors)
            {
                if (index >= MaxColors)
                    break;
                if (!s_IndexColors.ContainsKey(entry.color))
                    s_IndexColors[entry.color] = EncodeIndex(index);
                LookupTexture.SetPixel(index, 0, entry.mappedColor);
                LookupTexture.SetPixel(index, 1, entry.outlineColor);
                LookupTexture.SetPixel(index, 2, new Color(entry.outlineGroup / 255f, 0, 0));
                index++;
            }
        }
        LookupTexture.Apply();
        BakeGeneration++;
    }

    static Color EncodeIndex(int index)
    {
        return new Color(((index >> 6) & 7) / 7f, ((index >> 3) & 7) / 7f, (index & 7) / 7f);
    }

    public static bool TryGetIndexColor(Color color, out Color indexColor)
    {
        return s_IndexColors.TryGetValue(color, out indexColor);
    }

    // One cached "Custom/FlatColor" material per index colour, remembering the source colour it
    // stands for.
    public static Material GetIndexColorMaterial(Color indexColor, Color sourceColor)
    {
        if (!s_IndexMaterials.TryGetValue(indexColor, out Material material))
        {
            material = new Material(Shader.Find("Custom/FlatColor")) { color = indexColor };
            s_IndexMaterials[indexColor] = material;
            s_SourceColors[material] = sourceColor;
        }
        return material;
    }

    public static bool TryGetSourceColor(Material material, out Color sourceColor)
    {
        return s_SourceColors.TryGetValue(material, out sourceColor);
    }
}
