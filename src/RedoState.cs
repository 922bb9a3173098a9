/// <summary>
/// Takes the layout one step forward on the <see cref="EventStack"/>, then returns to building.
/// </summary>
public class RedoState : GameplayState
{
    public override void Enter()
    {
        EventStack.Redo();
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}
