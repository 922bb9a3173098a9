using UnityEngine;

/// <summary>
/// Shows one highlight over the hovered tile while building and the tile is in bounds.
/// </summary>
public static class FloorHighlightRenderer
{
    private static GameObject highlight;

    public static void Update()
    {
        // The highlight belongs to the scene, so it is made anew after a scene load destroys it.
        if (highlight == null)
        {
            highlight = new GameObject("FloorHighlight");
        }

        Vector3Int tile = InputInfo.GetHoveredTile();
        bool show = !GameplayStateMachine.IsInState<PlayState>() && LevelInfo.IsInBounds(tile);
        highlight.SetActive(show);
        if (show)
        {
            highlight.transform.position = Utility.GridToWorld(tile) + new Vector3(0, 0, -0.01f);
        }
    }
}
