using UnityEngine;
using Machine = MachineManager.Machine;

/// <summary>
/// A machine taken from the hovered tile follows the mouse off the map until the left button is
/// released; it lands on the hovered tile where it can be placed, and goes back where it was
/// otherwise.
/// </summary>
public class DraggingMachineState : GameplayState
{
    private Machine machineBeingDragged;

    public Machine GetMachineBeingDragged()
    {
        return machineBeingDragged;
    }

    public override void Enter()
    {
        machineBeingDragged = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
        if (machineBeingDragged == null)
        {
            return;
        }

        MachineManager.MachineMover.machinesToMove.Remove(machineBeingDragged.GetTransform());
        LevelInfo.RemoveMachineUnsafe(machineBeingDragged);
        machineBeingDragged.UpdateNeighborsSurroundings();
    }

    public override void Update()
    {
        if (machineBeingDragged == null || !InputInfo.MouseLeft())
        {
            machineBeingDragged?.SetPositionAndLerpVisual(InputInfo.GetHoveredTile());
            GameplayStateMachine.ChangeState<DoNothingState>();
            return;
        }

        machineBeingDragged.GetTransform().position = Utility.GridToWorld(InputInfo.GetHoveredTile());
    }

    /// <summary>
    /// A machine that was not placed, by a refused drop or by leaving early, goes back on the map
    /// where it was; the move is then recorded.
    /// </summary>
    public override void Exit()
    {
        Machine machine = machineBeingDragged;
        machineBeingDragged = null;
        if (machine == null)
        {
            return;
        }

        if (LevelInfo.GetMachineAt(machine.GetPosition()) != machine)
        {
            LevelInfo.PutMachineUnsafe(machine, machine.GetPosition());
            machine.UpdateSurroundings();
            machine.UpdateNeighborsSurroundings();
            machine.LerpToWorldPosition();
        }
        EventStack.Record();
    }
}
