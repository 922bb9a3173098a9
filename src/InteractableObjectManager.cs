/// <summary>
/// Decides whether the camera may go on orbiting in a level: only once the level is configured and
/// while the pointer is not over the UI.
/// </summary>
public static class InteractableObjectManager
{
    private static bool configured;

    /// <summary>
    /// Called once a level has started.
    /// </summary>
    public static void Configure()
    {
        configured = true;
    }

    public static bool AllowOrbit()
    {
        return configured && !InputInfo.MouseOverUI();
    }
}
