/// <summary>
/// Takes the layout one step back on the <see cref="EventStack"/>, then returns to building.
/// </summary>
public class UndoState : GameplayState
{
    public override void Enter()
    {
        EventStack.Undo();
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}
