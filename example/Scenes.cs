// The host's part of the scenes: each builds only the objects the scripts find, look up or hold in
// serialized fields, and the buttons whose handlers the scripts offer.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Scene builders for the host; each scene holds only the objects the scripts need, and every
/// button gets an Image and a Button so it can be clicked by name.
/// </summary>
public static class Scenes
{
    /// <summary>Cells "B (1)"... on the level select, two past the last level.</summary>
    public const int LevelCells = 39;

    public static void Register()
    {
        // Each builder is registered under the scene name the scripts load; the settings and info
        // scenes share one builder and differ only by the flag.
        EngineHost.RegisterScene("LevelSelect", BuildLevelSelect);
        EngineHost.RegisterScene("Gameplay", BuildGameplay);
        EngineHost.RegisterScene("LevelEditor", BuildLevelEditor);
        EngineHost.RegisterScene("SettingsScene", () => BuildSideScreen(true));
        EngineHost.RegisterScene("InfoScene", () => BuildSideScreen(false));
    }

    private static void BuildLevelSelect()
    {
        BuildCommon();
        GameObject selector = new GameObject("Selector");
        // The selector starts inactive, so GameObject.Find cannot reach it; the cells reach it
        // only through their field.
        selector.SetActive(false);

        GameObject timeTraveler = EngineHost.CreatePrefab("TimeTraveler");
        GameObject hourGlass = EngineHost.CreatePrefab("HourGlassButton");
        hourGlass.transform.SetParent(timeTraveler.transform, false);
        // The hour glass has its own LevelSelect with timeTraveler set and no level ID, selector
        // or time traveler instance.
        AddButton(hourGlass).AddComponent<LevelSelect>().timeTraveler = true;

        // The editor cell has level ID 0; its instance also supplies the handlers of the info,
        // settings and quit buttons below.
        LevelSelect editorCell = AddCell("EditorButton", 0, selector, timeTraveler);
        for (int id = 1; id <= LevelCells; id++)
        {
            // Cells are laid out eight a row, with x = id % 8 and y = -(id / 8): id 7 lands at (7,
            // 0), id 8 at (0, -1) and id 39 at (7, -4).
            AddCell("B (" + id + ")", id, selector, timeTraveler).transform.position = new Vector3(id % 8, -(id / 8), 0);
        }
        Button("InfoButton", editorCell.GotoInfoScreen);
        Button("SettingsButton", editorCell.GotoSettingsScreen);
        Button("QuitButton", editorCell.QuitGame);
    }

    private static LevelSelect AddCell(string name, int levelID, GameObject selector, GameObject timeTraveler)
    {
        // Every cell shares the same selector and time traveler.
        GameObject cell = AddButton(new GameObject(name));
        cell.AddComponent<ButtonHoverScript>();
        LevelSelect levelSelect = cell.AddComponent<LevelSelect>();
        levelSelect.levelID = levelID;
        levelSelect.selectorGameObject = selector;
        levelSelect.timeTravelerInstance = timeTraveler;
        return levelSelect;
    }

    private static void BuildGameplay()
    {
        BuildCommon();
        GameObject camera = MainCamera();
        // The colour table is loaded from Resources by name.
        camera.AddComponent<OutlineColorTableBinder>().table = Resources.Load<ColorObjectTable>("ColorObjectTable");
        camera.AddComponent<PostProcessLayer>().effects.Add(ScriptableObject.CreateInstance<PostProcessOutline>());

        Main main = new GameObject("Main").AddComponent<Main>();
        OverlayManager overlays = new GameObject("OverlayManager").AddComponent<OverlayManager>();
        overlays.main = main;
        overlays.WinMenu = Menu("WinMenu",
            ("NextLevelButton", overlays.OnNextLevelPressed),
            ("ReplayButton", overlays.OnReplayLevelPressed),
            ("ReturnToMenuButton", overlays.OnReturnToMenuPressed));
        // Replay and return-to-menu use the same handlers in both menus, under different names, so
        // each name passed to GameObject.Find finds a single button.
        overlays.PauseMenu = Menu("PauseMenu",
            ("ReturnToGameButton", overlays.OnReturnToGamePressed),
            ("PauseReplayButton", overlays.OnReplayLevelPressed),
            ("PauseReturnToMenuButton", overlays.OnReturnToMenuPressed));
        overlays.SettingsMenu = Menu("SettingsMenu", ("BackFromSettingsButton", overlays.OnBackFromSettingsPressed));
        Button("PauseMenuButton", overlays.OnPause);

        // LevelInfo.Load finds these by name and hooks up their handlers itself.
        foreach (string name in new[] { "PlayButton", "UndoButton", "RedoButton", "RestartButton", "QuitButton", "SettingsButton" })
        {
            // These buttons get no listeners here.
            AddButton(new GameObject(name));
        }
    }

    private static GameObject Menu(string name, params (string name, UnityAction action)[] buttons)
    {
        GameObject menu = new GameObject(name);
        foreach (var (buttonName, action) in buttons)
        {
            // Each button is parented under its menu, keeping its local position, so turning the
            // menu off also hides its buttons.
            Button(buttonName, action).transform.SetParent(menu.transform, false);
        }
        return menu;
    }

    private static void BuildLevelEditor()
    {
        BuildCommon();
        MainCamera();

        // The LevelButton object is used as the template for the menu's level buttons.
        GameObject levelButton = AddButton(EngineHost.CreatePrefab("LevelButton"));
        levelButton.AddComponent<CustomLevelUISection>();
        GameObject label = EngineHost.CreatePrefab("Label");
        label.AddComponent<TMPro.TextMeshProUGUI>();
        // The label has a TextMeshProUGUI, which CustomLevelUISection.config finds as the first
        // TMP_Text in the children to show the name; the button's own Image is first in
        // GetComponentsInChildren<Image>, so the thumbnail goes there.
        label.transform.SetParent(levelButton.transform, false);

        GameObject menu = new GameObject("CustomLevelMenu");
        CustomLevelMenuUIHandler handler = menu.AddComponent<CustomLevelMenuUIHandler>();
        handler.levelButtonPrefab = levelButton;
        handler.localLevelButtonHolder = Child(menu, "LocalLevels");
        handler.downloadedLevelButtonHolder = Child(menu, "DownloadedLevels");
        handler.NewLevelNameField = Child(menu, "NewLevelNameField");
        handler.NewLevelNameField.AddComponent<InputField>();
        handler.Popup = Child(menu, "UploadPopup").AddComponent<UploadCustomLevelPopUp>();
        Button("CreateLevelButton", handler.onCreateNewLevelPressed).transform.SetParent(menu.transform, false);
        Button("MenuBackButton", handler.onBackButtonPressed).transform.SetParent(menu.transform, false);

        GameObject panel = new GameObject("EditorPanel");
        LevelEditor editor = new GameObject("LevelEditor").AddComponent<LevelEditor>();
        editor.customLevelMenu = menu;
        // LevelEditor shows the menu when no level is open and the panel when one is.
        editor.editorPanel = panel;
        foreach (var (name, action) in new (string, UnityAction)[] {
            ("NextMachineTypeButton", editor.NextMachineType), ("RotateButton", editor.Rotate),
            ("ToggleDraggableButton", editor.ToggleDraggable), ("NextItemButton", editor.NextItem),
            ("SaveButton", editor.Save), ("PlayButton", editor.Play), ("BackButton", editor.Back) })
        {
            Button(name, action).transform.SetParent(panel.transform, false);
        }
    }

    private static void BuildSideScreen(bool settings)
    {
        BuildCommon();
        SideScreenUtils utils = new GameObject("SideScreenUtils").AddComponent<SideScreenUtils>();
        // ESCToQuit is a non-public instance field, so it is set to true through reflection.
        typeof(SideScreenUtils).GetField("ESCToQuit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(utils, true);
        Button("BackButton", utils.QuitAction);
        if (settings)
        {
            Button("UnlockAllLevelsButton", utils.UnlockAllLevelsAction);
            Button("DeleteAllProgressDataButton", utils.DeleteAllProgressDataAction);
        }
        else
        {
            GameObject link = new GameObject("SocialLinkButton");
            OpenSocialLink socialLink = link.AddComponent<OpenSocialLink>();
            socialLink.url = "https://example.org/community";
            // The social link button calls Open on the component that holds the url.
            AddButton(link).GetComponent<Button>().onClick.AddListener(socialLink.Open);
        }
    }

    /// <summary>The cursor manager of every scene, and the Steam manager that the first scene starts.</summary>
    private static void BuildCommon()
    {
        new GameObject("CursorManager").AddComponent<CursorManager>();
        // A SteamManager is made only if no active object of that name exists, so one from an
        // earlier scene that is still there is reused.
        if (GameObject.Find("SteamManager") == null)
        {
            new GameObject("SteamManager").AddComponent<SteamManager>();
        }
    }

    private static GameObject MainCamera()
    {
        // The MainCamera tag makes this object Camera.main; at z -10 it stays in front of the
        // tiles at z 0.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        return camera;
    }

    private static GameObject Button(string name, UnityAction action)
    {
        GameObject button = AddButton(new GameObject(name));
        button.GetComponent<Button>().onClick.AddListener(action);
        return button;
    }

    private static GameObject AddButton(GameObject gameObject)
    {
        // The Image gives the button something to show, in light grey.
        gameObject.AddComponent<Image>().color = new Color(0.8f, 0.8f, 0.8f);
        gameObject.AddComponent<Button>();
        return gameObject;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local position instead of its world position.
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
