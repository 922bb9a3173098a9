/*
 * Builds small levels from blueprints, runs them and checks the recorded draws: conveyor scale
 * meshes per list with their instance counts and sizes, and the command buffer bound to the main
 * camera after depth normals. It also checks the index colours baked by OutlineColorTableBinder
 * and applied by FlatColorIndexer, and the values the outline effect writes to its property sheet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Direction = Utility.Direction;
using Item = ItemManager.ItemType;
using MachineType = MachineManager.MachineType;

/// <summary>
/// The project's rendering parts on a loaded level: conveyor scales, colour indexing and the
/// outline effect. The renderer only records what it is asked to draw.
/// </summary>
public class RenderingTests
{
    /// <summary>
    /// Lays out three tiles on row 0, all facing right: a dispenser, the given machine and a
    /// conveyor, inside a rectangle with corners (0, 0) and (2, 1). The last conveyor points past
    /// the right edge.
    /// </summary>
    static LevelInfo.LevelBlueprint Line(MachineType middle)
    {
        LevelInfo.LevelBlueprint level = new LevelInfo.LevelBlueprint(new Utility.Rectangle(0, 0, 2, 1));
        level.AddDispenser(0, 0, Item.SUSHI, Direction.RIGHT);
        level.AddMachine(middle, 1, 0, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 2, 0, Direction.RIGHT);
        // A customer keeps the level from being won at once.
        level.AddCustomer(0, 1, Item.RICE, Direction.RIGHT);
        return level;
    }

    /// <summary>Draws one tick's scales at the given play time and gives the tails drawn per list.</summary>
    static int[] DrawScales(float time)
    {
        // The time is set directly and UpdateConveyorTime called before the tick so the scales sit
        // at exactly that time. drawn is cleared first so only this tick's draws are counted.
        TimeManager.time = time;
        TimeManager.UpdateConveyorTime();
        Graphics.drawn.Clear();
        LevelInfo.GameUpdateTick();
        return Tails();
    }

    static int[] Tails()
    {
        Mesh tail = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTail");
        return Graphics.drawn.Where(d => d.mesh == tail).Select(d => d.matrices.Length).ToArray();
    }

    /// <summary>
    /// Reads a uniform scale from a matrix. Scale s maps (1, 1, 1) to a point s·√3 from where the
    /// origin lands, so dividing by √3 gives s whatever the rotation or translation.
    /// </summary>
    static float Size(Matrix4x4 matrix) => (matrix.MultiplyPoint(Vector3.one) - matrix.MultiplyPoint(Vector3.zero)).magnitude / Mathf.Sqrt(3);

    [Fact]
    public void ScalesFillTheListsByPoolGroupAndListAndShrinkAtADeadEnd()
    {
        Game.Load(Line(MachineType.CONVEYOR));
        Game.Run("key Space");

        // The dispenser and the customer are fed by nothing, so they have a grow-in scale; the
        // conveyors are fed.
        Assert.Equal(new[] { 2, 2, 2, 1, 2, 2, 2, 1 }, DrawScales(0.5f));
        Assert.Equal(24, Graphics.drawn.Count);
        Material mat3 = Resources.Load<Material>("3D/ConveyorArt/Mat3");
        Matrix4x4[] lastTips = Graphics.drawn.Single(d => d.material == mat3 && d.mesh == Resources.Load<Mesh>("3D/ConveyorArt/ScaleTip")).matrices;
        // At play time 0.5 the second tip of the Mat3 list has size 100; by 0.95 it has shrunk to
        // 50, to two decimals.
        Assert.Equal(100, Size(lastTips[1]), 2);

        DrawScales(0.95f);
        lastTips = Graphics.drawn.Single(d => d.material == mat3 && d.mesh == Resources.Load<Mesh>("3D/ConveyorArt/ScaleTip")).matrices;
        Assert.Equal(50, Size(lastTips[1]), 2);
    }

    [Fact]
    public void ADraggedMachineIsDrawnIsolated()
    {
        Game.Load(Line(MachineType.OVEN));
        Game.Run("frames 1");
        Assert.Equal(14, Tails().Sum());

        // Off the map, the oven has no feeder and no neighbour, and the conveyor loses its feeder.
        Game.Run("tile 1 0", "down", "tile 1 1");
        Assert.True(GameplayStateMachine.IsInState<DraggingMachineState>());
        Assert.Equal(16, Tails().Sum());
    }

    [Fact]
    public void TheDepthNormalsBufferIsBoundOnceToTheMainCameraAndSplitsLargeDraws()
    {
        LevelInfo.LevelBlueprint level = new LevelInfo.LevelBlueprint(new Utility.Rectangle(0, 0, 19, 19));
        for (int x = 0; x < 20; x++)
        {
            for (int y = 0; y < 20; y++)
            {
                level.AddMachine(MachineType.CONVEYOR, x, y, Direction.RIGHT);
            }
        }
        Game.Load(level);
        Game.Run("key Space", "frames 3");
        Camera camera = Camera.main;
        // Exactly one command buffer is attached at AfterDepthNormalsTexture. The expected 20 × (4
        // + 19 × 3) = 1220 tails arrive as one draw of 1023 instances, the limit of an instanced
        // draw, and one of 197.
        CommandBuffer buffer = Assert.Single(camera.GetCommandBuffers(CameraEvent.AfterDepthNormalsTexture));
        Mesh tail = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTail");
        Assert.Equal(new[] { 1023, 20 * (4 + 19 * 3) - 1023 }, buffer.draws.Where(d => d.mesh == tail).Select(d => d.matrices.Length));

        // Leaving for the level select and opening level 1 brings a new main camera, and the same
        // buffer is attached to it, once.
        Game.Run("click QuitButton", "click B (1)", "frames 1");
        Assert.NotSame(camera, Camera.main);
        Assert.Same(buffer, Assert.Single(Camera.main.GetCommandBuffers(CameraEvent.AfterDepthNormalsTexture)));
    }

    [Fact]
    public void ColoursAreIndexedInBakeOrderAndMaterialsSwappedOnce()
    {
        Game.Load(Line(MachineType.CONVEYOR));
        Color a = new Color(0.1f, 0.2f, 0.3f), b = new Color(0.4f, 0.5f, 0.6f);
        Material known = new Material(Shader.Find("Custom/FlatColor")) { color = a };
        Material unknown = new Material(Shader.Find("Custom/FlatColor")) { color = new Color(0.7f, 0.7f, 0.7f) };
        MeshRenderer renderer = new GameObject("Box").AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { known, unknown };
        Assert.True(FlatColorIndexer.Apply(renderer));
        Assert.Same(known, renderer.sharedMaterials[0]);

        ColorObjectTable table = ScriptableObject.CreateInstance<ColorObjectTable>();
        table.folders[0].colors = new List<ColorEntry>
        {
            new ColorEntry { color = b, mappedColor = b },
            new ColorEntry { color = a, mappedColor = Color.white },
            new ColorEntry { color = b, mappedColor = Color.black },
        };
        int generation = OutlineColorTableBinder.BakeGeneration;
        OutlineColorTableBinder.Bake(table);
        Assert.Equal(generation + 1, OutlineColorTableBinder.BakeGeneration);
        // Index colours follow table order: b, first, reads (0, 0, 0) and a, second, reads (0, 0,
        // 1/7). The repeated b keeps its first index, while pixel 2 of the lookup texture holds
        // the third entry's mapped colour, black.
        Assert.True(OutlineColorTableBinder.TryGetIndexColor(b, out Color indexB));
        Assert.True(OutlineColorTableBinder.TryGetIndexColor(a, out Color indexA));
        Assert.Equal(new Color(0, 0, 0), indexB);
        Assert.Equal(new Color(0, 0, 1 / 7f), indexA);
        Assert.Equal(Color.black, OutlineColorTableBinder.LookupTexture.GetPixel(2, 0));

        // After the bake, Apply swaps in a material coloured with a's index and leaves the unknown
        // colour's material as it is. A second call leaves an equal array, so nothing is swapped
        // twice.
        Assert.True(FlatColorIndexer.Apply(renderer));
        Material[] swapped = renderer.sharedMaterials;
        Assert.Equal(indexA, swapped[0].color);
        Assert.Same(unknown, swapped[1]);
        FlatColorIndexer.Apply(renderer);
        Assert.Equal(swapped, renderer.sharedMaterials);

        // The scale lists bind their material's index colour again after each bake: here the
        // scene's colours in reverse order.
        ColorObjectTable reversed = ScriptableObject.CreateInstance<ColorObjectTable>();
        reversed.folders[0].colors = Resources.Load<ColorObjectTable>("ColorObjectTable").folders.SelectMany(f => f.colors).Reverse().ToList();
        OutlineColorTableBinder.Bake(reversed);
        // One frame after the reversed bake, every Mat2 draw carries Mat2's new index, (0, 0, 1)
        // here, in its _Color property.
        Game.Run("frames 1");
        Material mat2 = Resources.Load<Material>("3D/ConveyorArt/Mat2");
        Assert.True(OutlineColorTableBinder.TryGetIndexColor(mat2.color, out Color index2));
        Assert.Equal(new Color(0, 0, 1), index2);
        Assert.All(Graphics.drawn.Where(d => d.material == mat2), d => Assert.Equal(index2, d.properties.GetColor("_Color")));
    }

    [Fact]
    public void TheOutlineEffectRunsEachFrameWithItsSettingsScaledToTheTarget()
    {
        Game.Load(Line(MachineType.CONVEYOR));
        PostProcessLayer layer = Camera.main.GetComponent<PostProcessLayer>();
        var outline = (PostProcessOutline)layer.effects[0];
        outline.normalThreshold.value = 0.25f;
        outline.showOverlay.value = false;
        // The values set above reach the property sheet on the next frame, along with _Scale 1.5
        // at the default target, the shared lookup texture and a single blit.
        Game.Run("frames 1");
        MaterialPropertyBlock properties = layer.context.propertySheets.Get(Shader.Find("Hidden/PostProcessOutline")).properties;
        Assert.Equal(1.5f, properties.GetFloat("_Scale"));
        Assert.Equal(0.25f, properties.GetFloat("_NormalThreshold"));
        Assert.Equal(0, properties.GetFloat("_ShowOverlay"));
        Assert.Equal(1, properties.GetFloat("_SlopeCompensation"));
        Assert.Same(OutlineColorTableBinder.LookupTexture, properties.GetTexture("_ColorLookup"));
        Assert.Single(layer.context.command.blits);

        // With a 1280 × 2160 render target the scale is recomputed to 3 on the next frame, still
        // with one blit.
        Camera.main.targetTexture = new RenderTexture(1280, 2160, 24);
        Game.Run("frames 1");
        Assert.Equal(3f, properties.GetFloat("_Scale"), 4);
        Assert.Single(layer.context.command.blits);
    }
}
