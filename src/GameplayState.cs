/// <summary>
/// A state of <see cref="GameplayStateMachine"/>: entered and exited on a change, updated once a
/// frame while current.
/// </summary>
public abstract class GameplayState
{
    /// <summary>
    /// Whether the camera may orbit while in this state.
    /// </summary>
    public virtual bool CanOrbit => false;

    public virtual void Enter() { }

    public virtual void Update() { }

    public virtual void Exit() { }
}
