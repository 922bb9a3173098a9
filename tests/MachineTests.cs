/*
 * Builds small levels in code, loads each through Game.Load, runs it for a number of ticks, and
 * then checks customers, held items and the win menu to test one machine's rules. Play counts 11
 * frames per tick. Some tests instead step single frames and read TimeManager.time to catch a
 * moment inside a tick. Level gives a grid from (0, 0), Add builds a machine from its type's
 * default parameters, and At and Satisfied read the placed machines back.
 */
using System.Collections.Generic;
using Xunit;
using Item = ItemManager.ItemType;
using Machine = MachineManager.Machine;
using MachineType = MachineManager.MachineType;
using Direction = Utility.Direction;

/// <summary>
/// The machines' rules in play, each through a small level loaded in Gameplay and played.
/// </summary>
public class MachineTests
{
    /// <summary>
    /// Rectangle corners are inclusive, so Level(4, 3) covers x 0 to 3 and y 0 to 2.
    /// </summary>
    static LevelInfo.LevelBlueprint Level(int width, int height) =>
        new LevelInfo.LevelBlueprint(new Utility.Rectangle(0, 0, width - 1, height - 1));

    /// <summary>A machine with its type's default parameters, as the level editor places it.</summary>
    static void Add(LevelInfo.LevelBlueprint level, MachineType type, int x, int y, Direction direction)
    {
        // Cloning first keeps the x, y and direction edits off the dictionary GetDefaultParameters
        // returned.
        Dictionary<string, object> machine = LevelInfo.LevelBlueprint.CloneMachineBlueprint(type.GetDefaultParameters());
        machine["x"] = x;
        machine["y"] = y;
        machine["direction"] = direction.GetName();
        level.AddMachine(machine);
    }

    static void Play(LevelInfo.LevelBlueprint level, int ticks)
    {
        Game.Load(level);
        // Ticks become frames at 11 each, so Play(level, 5) runs 55 frames after Space starts the
        // run.
        Game.Run("key Space", "frames " + ticks * 11);
    }

    static Machine At(int x, int y) => LevelInfo.GetMachineAt(x, y);

    static bool Satisfied(int x, int y) => At(x, y).GetSatisfied();

    [Fact]
    public void OvenCooksAnItemOnceAndDestroysOneWithNoCookingResult()
    {
        LevelInfo.LevelBlueprint level = Level(4, 3);
        Item[] dispensed = { Item.RAW_SASHIMI, Item.COOKED_SASHIMI, Item.BURNT_SASHIMI };
        // Row y gets a dispenser, oven and conveyor: row 0 raw sashimi, row 1 cooked, row 2 burnt;
        // only rows 0 and 1 end in a customer.
        for (int y = 0; y < 3; y++)
        {
            level.AddDispenser(0, y, dispensed[y], Direction.RIGHT);
            level.AddMachine(MachineType.OVEN, 1, y, Direction.RIGHT);
            level.AddMachine(MachineType.CONVEYOR, 2, y, Direction.RIGHT);
        }
        level.AddCustomer(3, 0, Item.COOKED_SASHIMI, Direction.RIGHT);
        level.AddCustomer(3, 1, Item.BURNT_SASHIMI, Direction.RIGHT);
        Play(level, 5);

        // Raw comes out cooked, not burnt, and cooked comes out burnt; row 2's burnt item leaves
        // nothing on its oven or conveyor, and the two satisfied customers win the level.
        Assert.True(Satisfied(3, 0));
        Assert.True(Satisfied(3, 1));
        Assert.Empty(At(1, 2).GetHeldItems());
        Assert.Empty(At(2, 2).GetHeldItems());
        Assert.True(Game.Active("WinMenu"));
    }

    [Fact]
    public void IceFreezesPassesItemsOnOneTileAndTakesThemFromTheSky()
    {
        // Row 0 puts ice right after the dispenser; in row 2 a faith plate at (1, 2) must get its
        // item to the ice at (3, 2), with (2, 2) left empty.
        LevelInfo.LevelBlueprint level = Level(5, 3);
        level.AddDispenser(0, 0, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.ICE, 1, 0);
        level.AddCustomer(2, 0, Item.FROZEN_SASHIMI, Direction.RIGHT);
        level.AddDispenser(0, 2, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.LAME_FAITH_PLATE, 1, 2);
        level.AddMachine(MachineType.ICE, 3, 2);
        level.AddCustomer(4, 2, Item.FROZEN_SASHIMI, Direction.RIGHT);
        Play(level, 5);

        Assert.True(Satisfied(2, 0));
        Assert.True(Satisfied(4, 2));
    }

    [Fact]
    public void CombinerKeepsItsRecipeThroughARestart()
    {
        LevelInfo.LevelBlueprint level = CombinerLevel();
        // The combiner's outputType is set to Pizza in the blueprint; after R restarts the level
        // the placed combiner still has Pizza.
        level.GetMachineBlueprints().Find(m => (string)m["type"] == "Combiner")["outputType"] = Item.PIZZA.GetName();
        Game.Load(level);
        Game.Run("key R");

        Assert.Same(Item.PIZZA, ((MachineManager.Combiner)At(3, 1)).outputType);
    }

    /// <summary>
    /// Frozen sashimi should reach only the customer at (1, 0) and cooked only the one at (1, 2);
    /// the customer at (2, 1) gets neither.
    /// </summary>
    [Theory]
    [InlineData("Frozen Sashimi", 1, 0)]
    [InlineData("Cooked Sashimi", 1, 2)]
    public void HeatSorterSendsAnItemOutOfTheSideOfItsTemperature(string item, int x, int y)
    {
        LevelInfo.LevelBlueprint level = Level(3, 3);
        level.AddDispenser(0, 1, Item.FromString(item), Direction.RIGHT);
        Add(level, MachineType.HEAT_SORTER, 1, 1, Direction.RIGHT);
        level.AddCustomer(1, 0, Item.FromString(item), Direction.DOWN);
        level.AddCustomer(2, 1, Item.FromString(item), Direction.RIGHT);
        level.AddCustomer(1, 2, Item.FromString(item), Direction.UP);
        Play(level, 4);

        // Each customer must be satisfied exactly when it sits at the expected tile.
        foreach (Machine customer in LevelInfo.GetPlacedMachines())
        {
            if (customer is MachineManager.Customer)
            {
                Assert.Equal(customer.GetX() == x && customer.GetY() == y, customer.GetSatisfied());
            }
        }
    }

    [Fact]
    public void HeatSorterKeepsAnItemThatNoOpenSideMatches()
    {
        LevelInfo.LevelBlueprint level = Level(3, 3);
        level.AddDispenser(0, 1, Item.SUSHI, Direction.RIGHT);
        Add(level, MachineType.HEAT_SORTER, 1, 1, Direction.RIGHT);
        // Index 1 is the heat sorter, the second blueprint added; its directionTemperatures are
        // replaced with the three values shown.
        level.GetMachineBlueprints()[1]["directionTemperatures"] = new Newtonsoft.Json.Linq.JArray { "Cold", "Null", "Hot" };
        level.AddCustomer(2, 1, Item.SUSHI, Direction.RIGHT);
        Play(level, 4);

        // The sushi stays on the sorter and the customer at (2, 1) gets nothing.
        Assert.Single(At(1, 1).GetHeldItems());
        Assert.False(Satisfied(2, 1));
    }

    [Fact]
    public void HeatSorterAndCombinerTakeAnItemLandingFromAFaithPlate()
    {
        // Row 1: a plate at (1, 1) must reach the heat sorter at (3, 1). Row 3: a plate at (1, 3)
        // must reach the combiner at (3, 3), while rice from (2, 2) goes up onto the conveyor at
        // (2, 3) and into it, making nigiri.
        LevelInfo.LevelBlueprint level = Level(5, 4);
        level.AddDispenser(0, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.LAME_FAITH_PLATE, 1, 1);
        Add(level, MachineType.HEAT_SORTER, 3, 1, Direction.RIGHT);
        level.AddCustomer(4, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddDispenser(0, 3, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.LAME_FAITH_PLATE, 1, 3);
        level.AddDispenser(2, 2, Item.RICE, Direction.UP);
        level.AddMachine(MachineType.CONVEYOR, 2, 3, Direction.RIGHT);
        Add(level, MachineType.COMBINER, 3, 3, Direction.RIGHT);
        level.AddCustomer(4, 3, Item.NIGIRI, Direction.RIGHT);
        Play(level, 4);

        Assert.True(Satisfied(4, 1));
        Assert.True(Satisfied(4, 3));
    }

    // Raw sashimi reaches the combiner a tick before the rice, on its own line through (1, 1).
    static LevelInfo.LevelBlueprint CombinerLevel()
    {
        // Sashimi runs from (0, 1) through (1, 1) and (2, 1); rice runs through (1, 0) to (2, 0),
        // which turns it up onto (2, 1), so both enter the combiner from (2, 1).
        LevelInfo.LevelBlueprint level = Level(5, 2);
        level.AddDispenser(0, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 1, 1, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 2, 1, Direction.RIGHT);
        level.AddDispenser(0, 0, Item.RICE, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 1, 0, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 2, 0, Direction.UP);
        Add(level, MachineType.COMBINER, 3, 1, Direction.RIGHT);
        level.AddCustomer(4, 1, Item.NIGIRI, Direction.RIGHT);
        return level;
    }

    [Fact]
    public void CombinerTurnsItsIngredientsIntoItsOutput()
    {
        // Six ticks let both ingredients arrive and the nigiri reach the customer, leaving the
        // combiner empty.
        Play(CombinerLevel(), 6);

        Assert.True(Satisfied(4, 1));
        Assert.Empty(At(3, 1).GetHeldItems());
    }

    [Fact]
    public void CombinerForgetsTheIngredientsOfAStoppedRun()
    {
        Play(CombinerLevel(), 3);
        // After three ticks the run is stopped, (1, 1) is removed so no more sashimi can come, and
        // a new run of 66 frames (6 ticks) fails, so sashimi taken in before the stop was not
        // kept.
        Game.Run("key Space", "tile 1 1", "rdown", "rup", "key Space", "frames 66");

        Assert.False(Satisfied(4, 1));
    }

    [Theory]
    [InlineData("Rice", "Nigiri")]
    [InlineData("Watermelon", "Mush")]
    public void ItemsMeetingOnAConveyorMerge(string second, string result)
    {
        LevelInfo.LevelBlueprint level = Level(4, 2);
        // Sashimi flows right along y 1 while the second item is sent up onto (1, 1); the customer
        // at (3, 1) expects the merged result, Nigiri for rice and Mush for watermelon.
        level.AddDispenser(0, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddDispenser(1, 0, Item.FromString(second), Direction.UP);
        level.AddMachine(MachineType.CONVEYOR, 1, 1, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 2, 1, Direction.RIGHT);
        level.AddCustomer(3, 1, Item.FromString(result), Direction.RIGHT);
        Play(level, 4);

        Assert.True(Satisfied(3, 1));
    }

    [Fact]
    public void FaithPlateLaunchesAnItemItsDistanceInAJump()
    {
        LevelInfo.LevelBlueprint level = Level(5, 1);
        level.AddDispenser(0, 0, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.CRAZY_FAITH_PLATE, 1, 0);
        level.AddCustomer(4, 0, Item.RAW_SASHIMI, Direction.RIGHT);
        Game.Load(level);
        Game.Run("key Space");
        // Steps one frame at a time until the plate holds an item and time reaches 0.75; by then
        // the item's visual z has dropped below -0.1.
        while (At(1, 0).GetHeldItems().Count == 0 || TimeManager.time < 0.75f)
        {
            Game.Run("frames 1");
        }
        Assert.True(At(1, 0).GetHeldItems()[0].GetVisualPosition().z < -0.1f);

        // 33 more frames, three ticks, and the customer at (4, 0), three tiles on, is satisfied.
        Game.Run("frames 33");
        Assert.True(Satisfied(4, 0));
    }

    [Fact]
    public void TogglerAlternatesItsOutputsAndFlipsItsArrowAtTheHalfTick()
    {
        LevelInfo.LevelBlueprint level = Level(3, 4);
        // Sashimi from (0, 1) and rice coming down from (1, 3) through (1, 2) both pass (1, 1)
        // into the toggler at (2, 1), and each has its own customer on a different side.
        level.AddDispenser(0, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 1, 1, Direction.RIGHT);
        level.AddDispenser(1, 3, Item.RICE, Direction.DOWN);
        level.AddMachine(MachineType.CONVEYOR, 1, 2, Direction.DOWN);
        Add(level, MachineType.TOGGLER, 2, 1, Direction.RIGHT);
        level.AddCustomer(2, 0, Item.RAW_SASHIMI, Direction.DOWN);
        level.AddCustomer(2, 2, Item.RICE, Direction.UP);
        Game.Load(level);
        var toggler = (MachineManager.Toggler)At(2, 1);
        Game.Run("key Space");
        while (toggler.GetHeldItems().Count == 0)
        {
            Game.Run("frames 1");
        }
        // The arrow is not facing right when the first item arrives and is facing right once time
        // reaches 0.5.
        Assert.False(toggler.GetArrowScaleFacingRight());
        while (TimeManager.time < 0.5f)
        {
            Game.Run("frames 1");
        }
        Assert.True(toggler.GetArrowScaleFacingRight());

        // 44 more frames, four ticks, finish both deliveries and bring up WinMenu.
        Game.Run("frames 44");
        Assert.True(Game.Active("WinMenu"));
    }

    [Fact]
    public void CratesBlockAndACustomerTakesOnlyItsOwnItem()
    {
        LevelInfo.LevelBlueprint level = Level(4, 2);
        // The crate at (2, 0) stands in the sashimi line's way, and the customer at (1, 1), which
        // wants sashimi, is fed rice.
        level.AddDispenser(0, 0, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.CONVEYOR, 1, 0, Direction.RIGHT);
        level.AddCrates(2, 0);
        level.AddDispenser(0, 1, Item.RICE, Direction.RIGHT);
        level.AddCustomer(1, 1, Item.RAW_SASHIMI, Direction.RIGHT);
        level.AddMachine(MachineType.TIME_TRAVELER_CHILLING, 2, 1);
        Play(level, 4);

        // The sashimi stays on the conveyor and the customer holds the rice unsatisfied, so there
        // is no win and level 1 is not marked done.
        Assert.Single(At(1, 0).GetHeldItems());
        Assert.False(Satisfied(1, 1));
        Assert.Single(At(1, 1).GetHeldItems());
        Assert.False(Game.Active("WinMenu"));
        Assert.False(ProgressMeownager.GetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone));

        // A customer with no item is written and read back as one.
        ((MachineManager.Customer)At(1, 1)).SetItem(null);
        // After SetItem(null), the itemType written in the blueprint reads back through FromString
        // as null.
        Assert.Null(Item.FromString((string)At(1, 1).GenerateBlueprint()["itemType"]));
    }

    [Fact]
    public void ItemTypesKnowTheirRecipesAndLegacyNames()
    {
        // Rice with raw sashimi gives nigiri, a second rice turns it into mush, and freezing raw
        // sashimi gives frozen sashimi.
        Assert.Same(Item.NIGIRI, Item.GetCraftingResult(new List<Item> { Item.RICE, Item.RAW_SASHIMI }));
        Assert.Same(Item.MUSH, Item.GetCraftingResult(new List<Item> { Item.RICE, Item.RAW_SASHIMI, Item.RICE }));
        Assert.Same(Item.FROZEN_SASHIMI, Item.RAW_SASHIMI.GetFreezingResult());
        // The old name Fish still maps to raw sashimi, and an unknown name throws
        // KeyNotFoundException rather than giving null.
        Assert.Same(Item.RAW_SASHIMI, Item.FromString("Fish"));
        Assert.Same(Item.SUSHI, Item.FromString("Sushi"));
        Assert.Throws<KeyNotFoundException>(() => Item.FromString("Pancake"));
    }
}
