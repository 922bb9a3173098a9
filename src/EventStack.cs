using System.Collections.Generic;
using System.Linq;
using Machine = MachineManager.Machine;
using Layout = System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>;

/// <summary>
/// The history of a level's layout for undo, redo and restart. An entry is the blueprint of every
/// placed machine; the first entry is the layout the level started with.
/// </summary>
public static class EventStack
{
    private static readonly List<Layout> history = new List<Layout>();
    private static int current = -1;

    /// <summary>
    /// Clears the history and takes the current layout as its first entry.
    /// </summary>
    public static void ResetStack()
    {
        history.Clear();
        history.Add(CaptureLayout());
        current = 0;
    }

    /// <summary>
    /// Adds the current layout as a new step when it differs from the current entry, dropping the
    /// steps that redo could have brought back.
    /// </summary>
    public static void Record()
    {
        Layout layout = CaptureLayout();
        if (AreLayoutsEqual(layout, history[current]))
        {
            return;
        }

        history.RemoveRange(current + 1, history.Count - current - 1);
        history.Add(layout);
        current++;
    }

    public static void Undo()
    {
        if (current > 0)
        {
            current--;
            RestoreLayout(history[current]);
        }
    }

    public static bool CanRedo()
    {
        return current < history.Count - 1;
    }

    public static void Redo()
    {
        if (CanRedo())
        {
            current++;
            RestoreLayout(history[current]);
        }
    }

    /// <summary>
    /// Brings back the first entry and records it as a new step, so undo takes the restart back.
    /// </summary>
    public static void RestoreStart()
    {
        RestoreLayout(history[0]);
        Record();
    }

    private static Layout CaptureLayout()
    {
        return LevelInfo.GetPlacedMachines().Select(machine => machine.GenerateBlueprint()).ToList();
    }

    private static bool AreLayoutsEqual(Layout a, Layout b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        List<Dictionary<string, object>> unmatched = new List<Dictionary<string, object>>(b);
        foreach (Dictionary<string, object> blueprint in a)
        {
            int index = unmatched.FindIndex(other => MachineManager.AreBlueprintsEqual(blueprint, other));
            if (index < 0)
            {
                return false;
            }
            unmatched.RemoveAt(index);
        }
        return true;
    }

    private static void RestoreLayout(Layout layout)
    {
        foreach (Machine machine in LevelInfo.GetPlacedMachines().ToList())
        {
            LevelInfo.RemoveMachine(machine);
        }

        foreach (Dictionary<string, object> blueprint in layout)
        {
            LevelInfo.LevelBlueprint.CreateMachineBlueprint(LevelInfo.LevelBlueprint.CloneMachineBlueprint(blueprint));
        }

        foreach (Machine machine in LevelInfo.GetPlacedMachines())
        {
            machine.UpdateSurroundings();
        }
    }
}
