using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reads the player's input once a frame: the grid tile under the mouse and the buttons and keys
/// that <see cref="Main"/> and the gameplay states act on.
/// </summary>
public static class InputInfo
{
    private static Vector3Int hoveredTile;
    private static Vector3Int hoveredTileLastFrame;

    /// <summary>
    /// Finds the tile under the mouse through the main camera; the tile of the previous call is
    /// kept as the last frame's.
    /// </summary>
    public static void Update()
    {
        hoveredTileLastFrame = hoveredTile;
        Camera camera = Camera.main;
        if (camera != null)
        {
            hoveredTile = Utility.WorldToGrid(camera.ScreenToWorldPoint(Input.mousePosition));
        }
    }

    public static Vector3Int GetHoveredTile() { return hoveredTile; }

    public static Vector3Int GetHoveredTileLastFrame() { return hoveredTileLastFrame; }

    public static bool MouseLeftClick() { return Input.GetMouseButtonDown(0); }

    public static bool MouseLeft() { return Input.GetMouseButton(0); }

    public static bool MouseRightClick() { return Input.GetMouseButtonDown(1); }

    public static bool MouseOverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    public static bool QuitButtonClick() { return Input.GetKeyDown(KeyCode.Escape); }

    public static bool RestartButtonClick() { return Input.GetKeyDown(KeyCode.R); }

    public static bool PauseButtonClick() { return Input.GetKeyDown(KeyCode.Space); }

    public static bool UndoButtonClick() { return Input.GetKeyDown(KeyCode.Z); }

    public static bool RedoButtonClick() { return Input.GetKeyDown(KeyCode.Y); }
}
