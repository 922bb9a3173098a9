using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Captures the thumbnail of a custom level: the level is loaded, shown by the main camera for one
/// frame, and the picture is saved as a PNG in the level's folder.
/// </summary>
public static class LevelThumbnailBatchGenerator
{
    private const int ThumbnailWidth = 256;
    private const int ThumbnailHeight = 256;

    /// <summary>
    /// A coroutine capturing one level's thumbnail to Utility.GetLevelImagePath(folderPath).
    /// </summary>
    public static IEnumerator CaptureOne(string name, string folderPath)
    {
        LevelInfo.LevelBlueprint blueprint = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(folderPath + "/level.json"));

        // The flag is held only while the level loads (it keeps the load off the camera). A
        // coroutine cut short by a scene change never resumes, so a flag still set across the wait
        // would stay set and stop the next Gameplay scene's Main.
        Main.IsPocketInstance = true;
        blueprint.Load();
        Main.IsPocketInstance = false;

        // The machines placed by the load are drawn by the end of this frame.
        yield return new WaitForEndOfFrame();

        Camera camera = Camera.main;
        RenderTexture previousTarget = camera.targetTexture;
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture renderTexture = new RenderTexture(ThumbnailWidth, ThumbnailHeight, 24);
        Texture2D texture = new Texture2D(ThumbnailWidth, ThumbnailHeight);
        camera.targetTexture = renderTexture;
        camera.Render();
        RenderTexture.active = renderTexture;
        texture.ReadPixels(new Rect(0, 0, ThumbnailWidth, ThumbnailHeight), 0, 0);
        texture.Apply();
        camera.targetTexture = previousTarget;
        RenderTexture.active = previousActive;
        LevelInfo.ClearMap();

        File.WriteAllBytes(Utility.GetLevelImagePath(folderPath), texture.EncodeToPNG());
        Debug.Log("Saved the thumbnail of \"" + name + "\".");
    }
}
