/*
 * Drives Gameplay through scripted pointer, key and click commands on a small kitchen level, then
 * checks the grid, the state machine and the undo history after each group of commands. Every test
 * begins with StartKitchen, which parses the Kitchen JSON and hands it to Game.Load, so each one
 * starts from a fresh program and data folder with the same four machines. At and Conveyors read
 * the placed machines back through LevelInfo, and position checks compare against
 * Utility.GridToWorld.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Machine = MachineManager.Machine;

/// <summary>
/// The player's building moves in Gameplay: dragging machines, removing conveyors, undo, redo,
/// restart, stopping a run and quitting.
/// </summary>
public class BuildingTests
{
    // A dispenser of raw sashimi at (0, 1), a draggable oven at (2, 0), a crate at (3, 2) and a
    // customer for cooked sashimi at (5, 1).
    const string Kitchen = @"{ ""name"": ""Kitchen"", ""width"": 6, ""height"": 3,
        ""boundingBoxes"": [ { ""x1"": 0, ""y1"": 0, ""x2"": 5, ""y2"": 2 } ],
        ""machineBlueprints"": [
            { ""type"": ""Dispenser"", ""x"": 0, ""y"": 1, ""direction"": ""Right"", ""itemType"": ""Raw Sashimi"" },
            { ""type"": ""Oven"", ""x"": 2, ""y"": 0, ""direction"": ""Right"" },
            { ""type"": ""Crate"", ""x"": 3, ""y"": 2 },
            { ""type"": ""Customer"", ""x"": 5, ""y"": 1, ""direction"": ""Right"", ""itemType"": ""Cooked Sashimi"" } ] }";

    /// <summary>
    /// Game.Load starts the program again before loading, so no grid or undo state carries over
    /// from an earlier test.
    /// </summary>
    static void StartKitchen() => Game.Load(LevelInfo.LevelBlueprint.UnserializeLevelJson(Kitchen));

    /// <summary>
    /// Gives null for an empty tile, which the asserts use to check that a machine left a tile or a
    /// conveyor was removed.
    /// </summary>
    static Machine At(int x, int y) => LevelInfo.GetMachineAt(x, y);

    /// <summary>
    /// Counts only conveyors, so the fixed dispenser, oven, crate and customer never change the
    /// figure: a stroke through (1, 1) and (2, 1) counts 2.
    /// </summary>
    static int Conveyors() => LevelInfo.GetPlacedMachines().Count(m => m is MachineManager.Conveyor);

    [Fact]
    public void ADraggedMachineLandsOnAFreeTileAndGoesBackFromAnOccupiedOne()
    {
        StartKitchen();
        Machine oven = At(2, 0);
        // While the oven is still held, Gameplay is in the dragging state, (2, 0) is already empty
        // and the oven's transform sits on the hovered tile (2, 1).
        Game.Run("tile 2 0", "down", "tile 2 1");
        Assert.True(GameplayStateMachine.IsInState<DraggingMachineState>());
        Assert.Null(At(2, 0));
        Assert.Equal(Utility.GridToWorld(2, 1), oven.GetTransform().position);

        // Ten frames after the release let the oven settle on (2, 1), and the position check
        // allows up to 0.01 of drift rather than exact equality.
        Game.Run("up", "frames 10");
        Assert.Same(oven, At(2, 1));
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
        Assert.True((oven.GetTransform().position - Utility.GridToWorld(2, 1)).magnitude < 0.01f);

        // Two refused drops: the oven is let go over the crate at (3, 2), then a press and release
        // at x 6, outside the 6-wide grid; after both the oven is still on (2, 1).
        Game.Run("down", "tile 3 2", "up", "frames 10", "tile 6 1", "down", "up");
        Assert.Same(oven, At(2, 1));
        Assert.True((oven.GetTransform().position - Utility.GridToWorld(2, 1)).magnitude < 0.01f);

        // Pressing on the dispenser and moving off it draws a conveyor rather than moving the
        // dispenser, which stays on (0, 1).
        Game.Run("tile 0 1", "down", "tile 0 2", "up");
        Assert.IsType<MachineManager.Dispenser>(At(0, 1));

        // The refused drops changed nothing, so they are not recorded: after the conveyor drawn
        // from the dispenser, undo takes back the move.
        Game.Run("key Z", "key Z");
        // Had the refused drops been recorded, the second undo would only take one of them back
        // and the oven would still be on (2, 1).
        Assert.IsType<MachineManager.Oven>(At(2, 0));
        Assert.Null(At(2, 1));
    }

    [Fact]
    public void ARightPressRemovesAConveyorAndItsNeighbourChangesShape()
    {
        StartKitchen();
        // The shape of a conveyor is read from which child under Rotate is active; the line turns
        // at (1, 1), so (1, 2) shows ConveyorLeft.
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 1 2", "up");
        Machine next = At(1, 2);
        Assert.True(next.GetTransform().Find("Rotate").Find("ConveyorLeft").gameObject.activeSelf);

        // A right press and release removes the conveyor at (1, 1), and its neighbour at (1, 2)
        // switches to ConveyorNone.
        Game.Run("tile 1 1", "rdown", "rup");
        Assert.Null(At(1, 1));
        Assert.True(next.GetTransform().Find("Rotate").Find("ConveyorNone").gameObject.activeSelf);

        // The same right press on the customer leaves it in place.
        Game.Run("tile 5 1", "rdown", "rup");
        Assert.IsType<MachineManager.Customer>(At(5, 1));
    }

    [Fact]
    public void ALineDrawnOntoAMachineFromTheSideTurnsToFeedItWithinTheStroke()
    {
        Game.Start();
        // Level 1 from the level select: the stroke runs along y 2 and climbs into (4, 1) from (4,
        // 2), yet the conveyor at (4, 1) points right at the customer on (5, 1) by the end of the
        // stroke.
        Game.Run("click B (1)", "tile 0 1", "down", "tile 1 1", "tile 1 2", "tile 2 2", "tile 3 2", "tile 4 2", "tile 4 1", "tile 5 1", "up");
        Assert.Equal(Utility.Direction.RIGHT, At(4, 1).GetDirection());

        // Undo then redo gives back the same stroke, and Space with 80 frames is enough for the
        // run to bring up WinMenu.
        Game.Run("key Z", "key Y", "key Space", "frames 80");
        Assert.True(Game.Active("WinMenu"));
    }

    [Fact]
    public void UndoAndRedoStepThroughTheEdits()
    {
        StartKitchen();
        // One stroke places conveyors on (1, 1) and (2, 1), then the right press removes (2, 1),
        // leaving 1.
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 2 1", "up", "tile 2 1", "rdown", "rup");
        Assert.Equal(1, Conveyors());

        // The first undo restores the removed conveyor, the button undoes the whole stroke at
        // once, and a third undo with nothing left changes nothing.
        Game.Run("key Z");
        Assert.Equal(2, Conveyors());
        Game.Run("click UndoButton");
        Assert.Equal(0, Conveyors());
        Game.Run("key Z");
        Assert.Equal(0, Conveyors());

        // Redo replays the stroke, and the conveyor at (2, 1) comes back facing right.
        Game.Run("key Y");
        Assert.Equal(2, Conveyors());
        Assert.Equal(Utility.Direction.RIGHT, At(2, 1).GetDirection());

        // A new edit drops the redo side.
        Game.Run("tile 2 2", "rdown", "rup", "tile 0 1", "down", "tile 0 2", "up");
        // After the new stroke from (0, 1) to (0, 2), Y has nothing to redo and the count stays at
        // 3: (1, 1), (2, 1) and (0, 2).
        Assert.False(EventStack.CanRedo());
        Game.Run("key Y");
        Assert.Equal(3, Conveyors());
    }

    [Fact]
    public void UndoWhileDraggingOrPlayingOnlyReturnsToBuilding()
    {
        StartKitchen();
        // Z mid-drag drops the drag: the oven is back on (2, 0) and the earlier stroke's conveyor
        // is kept, so the stroke was not undone.
        Game.Run("tile 0 1", "down", "tile 1 1", "up", "tile 2 0", "down", "tile 2 2", "key Z");
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
        Assert.IsType<MachineManager.Oven>(At(2, 0));
        Assert.Equal(1, Conveyors());

        // Z during a run, 12 frames in, likewise only stops the run and leaves the conveyor in
        // place.
        Game.Run("up", "key Space", "frames 12", "key Z");
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
        Assert.Equal(1, Conveyors());
    }

    [Fact]
    public void RestartBringsBackTheStartAndUndoTakesItBack()
    {
        StartKitchen();
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 2 1", "up", "tile 2 0", "down", "tile 3 0", "up");
        // R restores the level's start: no conveyors and the oven back on (2, 0).
        Game.Run("key R");
        Assert.Equal(0, Conveyors());
        Assert.IsType<MachineManager.Oven>(At(2, 0));

        // The restart can itself be undone: one Z brings back both conveyors and the oven on (3,
        // 0).
        Game.Run("key Z");
        Assert.Equal(2, Conveyors());
        Assert.IsType<MachineManager.Oven>(At(3, 0));
    }

    [Fact]
    public void StoppingARunClearsItemsAndRefillsTheDispenser()
    {
        StartKitchen();
        // 25 frames into the run, the dispenser has let go of its item and one item sits on the
        // conveyor at (2, 1).
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 2 1", "up", "key Space", "frames 25");
        Assert.Empty(At(0, 1).GetHeldItems());
        Assert.Single(At(2, 1).GetHeldItems());

        // A second Space stops the run, clearing the item off the line and giving the dispenser
        // its item again.
        Game.Run("key Space");
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
        Assert.Empty(At(2, 1).GetHeldItems());
        Assert.Single(At(0, 1).GetHeldItems());

        // Escape while building leads to the LevelSelect scene one frame later.
        Game.Run("key Escape", "frames 1");
        Assert.Equal("LevelSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
