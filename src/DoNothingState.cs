using UnityEngine;
using Machine = MachineManager.Machine;

/// <summary>
/// Building: the state a level starts in. Conveyors are drawn with the left button held, machines
/// that can be dragged are picked up with a left press, and conveyors are removed with a right
/// press. Each finished edit is recorded on the <see cref="EventStack"/>.
/// </summary>
public class DoNothingState : GameplayState
{
    private Machine lastPlacedConveyor;
    private bool strokeChanged;

    /// <summary>
    /// Entering undoes the run: items vanish, dispensers refill and the clock starts over.
    /// </summary>
    public override void Enter()
    {
        LevelInfo.ResetMap();
        TimeManager.ResetTime();
        lastPlacedConveyor = null;
        strokeChanged = false;
    }

    public override void Update()
    {
        Vector3Int hovered = InputInfo.GetHoveredTile();
        Vector3Int previous = InputInfo.GetHoveredTileLastFrame();

        if (InputInfo.MouseLeftClick() && !InputInfo.MouseOverUI())
        {
            Machine machine = LevelInfo.GetMachineAt(hovered);
            if (machine != null && machine.GetDraggable())
            {
                GameplayStateMachine.ChangeState<DraggingMachineState>();
                return;
            }
        }

        if (InputInfo.MouseLeft() && hovered != previous && LevelInfo.CanPlace(MachineManager.MachineType.CONVEYOR, hovered.x, hovered.y))
        {
            LevelInfo.PlaceConveyor(hovered.x, hovered.y);

            // A conveyor drawn on the previous tile in this stroke turns to face the move, so a
            // stroke that turns a corner leaves a connected line.
            if (lastPlacedConveyor != null && LevelInfo.GetMachineAt(previous) == lastPlacedConveyor)
            {
                lastPlacedConveyor.SetDirection(Utility.Direction.GetDirectionTo(previous, hovered));
            }
            lastPlacedConveyor = LevelInfo.GetMachineAt(hovered);
            strokeChanged = true;
        }
        else if (InputInfo.MouseLeft() && hovered != previous && lastPlacedConveyor != null
            && LevelInfo.GetMachineAt(previous) == lastPlacedConveyor && LevelInfo.GetMachineAt(hovered) != null
            && Vector3.Distance(previous, hovered) == 1)
        {
            // Moving from the stroke's last conveyor onto a neighbouring machine ends the line there,
            // so that conveyor turns to feed it; the stroke records the turn when it ends.
            lastPlacedConveyor.SetDirection(Utility.Direction.GetDirectionTo(previous, hovered));
        }

        if (InputInfo.MouseRightClick() && LevelInfo.GetMachineAt(hovered) is MachineManager.Conveyor conveyor)
        {
            LevelInfo.RemoveMachine(conveyor);
            EventStack.Record();
        }

        if (!InputInfo.MouseLeft())
        {
            lastPlacedConveyor = null;
            if (strokeChanged)
            {
                strokeChanged = false;
                EventStack.Record();
            }
        }
    }
}
