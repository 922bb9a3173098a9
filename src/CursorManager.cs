using UnityEngine;

/// <summary>
/// Applies the cursor asked for this frame, or the default one when none was asked. A request holds
/// for the frame it is made in, so a hover has to ask every frame.
/// </summary>
public class CursorManager : MonoBehaviour {
  private static string requestedCursor;
  // The engine's cursor outlives a scene load, so what was applied last does too.
  private static string appliedCursor;

  public static void RequestCursor(string cursorName) {
    requestedCursor = cursorName;
  }

  private void LateUpdate() {
    if (requestedCursor != appliedCursor) {
      Texture2D texture = requestedCursor == null ? null : Resources.Load<Texture2D>("Cursors/" + requestedCursor);
      Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
      appliedCursor = requestedCursor;
    }
    requestedCursor = null;
  }
}
