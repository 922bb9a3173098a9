/// <summary>
/// Brings back the level's starting layout as a step that undo can take back, then returns to
/// building.
/// </summary>
public class ResetState : GameplayState
{
    public override void Enter()
    {
        EventStack.RestoreStart();
        GameplayStateMachine.ChangeState<DoNothingState>();
    }
}
