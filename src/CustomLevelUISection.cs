using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A button of the custom level menu, for one level folder. It shows the level's name and
/// thumbnail, and opens the level in the editor when clicked.
/// </summary>
public class CustomLevelUISection : MonoBehaviour
{
    /// <summary>
    /// The level's name, as shown on the button.
    /// </summary>
    public string myName;
    /// <summary>
    /// The level's folder, which holds level.json and the thumbnail.
    /// </summary>
    public string myPath;

    private string levelDataPath;

    public void config(string name, string levelDataPath, string folderPath, UploadCustomLevelPopUp popup)
    {
        myName = name;
        myPath = folderPath;
        this.levelDataPath = levelDataPath;

        TMP_Text[] labels = GetComponentsInChildren<TMP_Text>(true);
        if (labels.Length > 0)
        {
            labels[0].text = name;
        }

        Button button = GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => OpenInEditor());

        // The menu only captures missing thumbnails, so one already on disk is shown here.
        RefreshThumbnail();
    }

    /// <summary>
    /// Shows the thumbnail PNG of the level's folder on the button's image. Nothing changes when
    /// there is no thumbnail yet.
    /// </summary>
    public void RefreshThumbnail()
    {
        string imagePath = Utility.GetLevelImagePath(myPath);
        if (!File.Exists(imagePath))
            return;

        Image[] images = GetComponentsInChildren<Image>(true);
        if (images.Length == 0)
            return;

        // LoadImage resizes the texture to the PNG's size.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(imagePath)))
        {
            Debug.LogError("Could not read the thumbnail at " + imagePath);
            return;
        }

        images[0].sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The level is read from its file when clicked, so edits saved since the menu was built are
    /// picked up.
    /// </summary>
    private void OpenInEditor()
    {
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(levelDataPath));
        LevelEditor.LevelEditorInfo.currentName = myName;
        LevelEditor.LevelEditorInfo.currentPath = levelDataPath;
        LevelEditor.LevelEditorInfo.justCreated = false;

        SceneManager.LoadScene("LevelEditor");
    }
}
