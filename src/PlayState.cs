/// <summary>
/// The level runs: time advances each frame and the machines tick through <see cref="TimeManager"/>.
/// </summary>
public class PlayState : GameplayState
{
    public override bool CanOrbit => true;

    public override void Update()
    {
        TimeManager.IncrementTime();
    }
}
