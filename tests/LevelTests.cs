/*
 * Plays the game's own levels through Game commands: level 1 is solved by one drawn line and won,
 * and every level ID from 1 up to GetLevelCount is loaded in turn and checked for a customer.
 */
using System.Linq;
using Xunit;
using Machine = MachineManager.Machine;

public class LevelTests
{
    [Fact]
    public void LevelOneIsWonByDrawingALineFromTheDispenserToTheCustomer()
    {
        Game.Start();
        Game.Run("click B (1)", "frames 1");
        Assert.Equal(1, Main.lastLoadedLevel);

        // The stroke ends at (6, 1), past the customer on (5, 1), yet only (1, 1) to (4, 1) get
        // conveyors, all facing right, and the customer stays.
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 2 1", "tile 3 1", "tile 4 1", "tile 5 1", "tile 6 1", "up");
        Assert.Equal(4, LevelInfo.GetPlacedMachines().OfType<MachineManager.Conveyor>().Count());
        Assert.IsType<MachineManager.Customer>(LevelInfo.GetMachineAt(5, 1));
        Assert.All(LevelInfo.GetPlacedMachines().OfType<MachineManager.Conveyor>(),
            conveyor => Assert.Same(Utility.Direction.RIGHT, conveyor.GetDirection()));

        // 80 frames after Space bring up the win menu and mark level 1 NormalDone.
        Game.Run("key Space", "frames 80");
        Assert.True(Game.Active("WinMenu"));
        Assert.True(ProgressMeownager.GetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone));

        Game.Run("click NextLevelButton", "frames 1");
        Assert.Equal(2, Main.lastLoadedLevel);
        Assert.False(Game.Active("WinMenu"));
    }

    [Fact]
    public void EveryLevelLoadsInGameplayWithACustomer()
    {
        Game.Start();
        // The loop starts at 1 and stops before GetLevelCount, so ID 0 is never loaded.
        for (int levelID = 1; levelID < LevelInfo.GetLevelCount(); levelID++)
        {
            LevelInfo.LoadLevel(levelID);
            Game.Run("frames 1");
            Assert.Equal(levelID, Main.lastLoadedLevel);
            Assert.Contains(LevelInfo.GetPlacedMachines(), (Machine machine) => machine is MachineManager.Customer);
        }
    }
}
