/*
 * Each test starts a fresh game with Game.Start and plays scripted input through Game.Run: clicks,
 * hovers, keys, tile drags and frame steps. It then checks the active scene, which UI objects are
 * active, the cursor and the progress held by ProgressMeownager. Progress is often written
 * straight through SetLevelCompleted, and a trip to the settings scene and back then rebuilds the
 * level select from it. Tests on saving keep Game.DataPath from one start and pass it to a later
 * Game.Start, so the later run must read the file the earlier one wrote.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = ProgressMeownager.CompletedState;

/// <summary>
/// The level select, progress, the overlays of a level, and the settings and info screens.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Level select cells are found by object name, the level number in parentheses after B, so
    /// Cell(3) looks up "B (3)" and returns its Image.
    /// </summary>
    static Image Cell(int levelID) => GameObject.Find("B (" + levelID + ")").GetComponent<Image>();

    static string Scene() => SceneManager.GetActiveScene().name;

    [Fact]
    public void LevelSelectShowsLockedCompletedAndInvalidCells()
    {
        Game.Start();
        ProgressMeownager.SetLevelCompleted(1, State.NormalDone);
        // Going to settings and back, then one frame, loads the level select again, so its cells
        // are built from the progress set above.
        Game.Run("click SettingsButton", "click BackButton", "frames 1");
        Sprite locked = Resources.Load<Sprite>("UI/LevelSelect/locked");

        // With only level 1 done, level 1 is plain white and level 2 is open, not showing the
        // locked sprite. Level 3 is locked and dimmed, and the cell numbered by the level count
        // carries the red tint the test name calls invalid.
        Assert.Equal(Color.white, Cell(1).color);
        Assert.NotSame(locked, Cell(2).sprite);
        Assert.Same(locked, Cell(3).sprite);
        Assert.Equal(new Color(0, 0, 0, 0.2f), Cell(3).color);
        Assert.Equal(new Color(1, 0, 0, 0.2f), Cell(LevelInfo.GetLevelCount()).color);

        // Clicking a locked cell loads nothing, so the scene stays LevelSelect.
        Game.Run("click B (3)", "frames 1");
        Assert.Equal("LevelSelect", Scene());
        Game.Run("click EditorButton", "frames 1");
        Assert.Equal("LevelEditor", Scene());
    }

    [Fact]
    public void HoveringACellMovesTheSelectorAndAsksForTheHandCursor()
    {
        Game.Start();
        Game.Run("enter B (1)");
        GameObject selector = GameObject.Find("Selector");
        Assert.Equal(GameObject.Find("B (1)").transform.position, selector.transform.position);
        Assert.Same(Resources.Load<Texture2D>("Cursors/hand_point"), Cursor.currentTexture);

        Game.Run("exit B (1)");
        Assert.False(Game.Active("Selector"));
        Assert.Null(Cursor.currentTexture);

        // Cell 2 is still locked in a fresh game, so hovering it brings up neither the selector
        // nor the hand cursor.
        Game.Run("enter B (2)");
        Assert.False(Game.Active("Selector"));
        Assert.Null(Cursor.currentTexture);
    }

    [Fact]
    public void TheHandCursorIsPutBackAfterASceneChange()
    {
        Game.Start();
        // The pointer never leaves cell 1 before its click loads the level, yet after the scene
        // change the cursor is back to the null default.
        Game.Run("enter B (1)", "click B (1)", "frames 1");
        Assert.Null(Cursor.currentTexture);
    }

    [Fact]
    public void InfoSettingsAndQuitButtonsOfTheLevelSelect()
    {
        Game.Start();
        Game.Run("click InfoButton", "frames 1");
        Assert.Equal("InfoScene", Scene());

        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Game.Run("click SocialLinkButton");
        // Standard output is put back with AutoFlush so later writes neither go into the
        // StringWriter nor wait in a buffer.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("OpenURL: https://", output.ToString());

        Game.Run("key Escape", "frames 1");
        Assert.Equal("LevelSelect", Scene());
        Game.Run("click SettingsButton", "frames 1");
        Assert.Equal("SettingsScene", Scene());
        Game.Run("click BackButton", "click QuitButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void SettingsUnlockAllLevelsAndDeleteAllProgress()
    {
        Game.Start();
        ProgressMeownager.SetLevelCompleted(1, State.NormalDone);
        Game.Run("click SettingsButton", "click UnlockAllLevelsButton", "click BackButton", "frames 1");
        // A cell with no hourglass prefab shows none, where level 3 would offer one.
        LevelSelect cell = GameObject.Find("B (3)").GetComponent<LevelSelect>();
        // Refresh runs with the prefab field cleared, and nothing is asserted about the cell
        // afterwards, so this step passes as long as Refresh completes.
        cell.timeTravelerInstance = null;
        cell.Refresh();
        Game.Run("click B (9)", "frames 1");
        Assert.Equal(9, Main.lastLoadedLevel);

        Game.Run("key Escape", "frames 1", "click SettingsButton", "click DeleteAllProgressDataButton", "click BackButton", "frames 1");
        Assert.False(ProgressMeownager.GetLevelCompleted(1, State.NormalDone));
        Assert.False(ProgressMeownager.GetUnlocked(3));
    }

    [Fact]
    public void UnlockAllLevelsIsWrittenWhenTheGameQuitsOrItsInputEnds()
    {
        Game.Start();
        string quitPath = Game.DataPath;
        Game.Run("click SettingsButton", "click UnlockAllLevelsButton", "click BackButton", "click QuitButton");
        Game.Start();
        string inputEndPath = Game.DataPath;
        // The second session reads its commands from Console.In, and Program.Main returns once the
        // two lines run out, with no quit clicked.
        Console.SetIn(new StringReader("click SettingsButton\nclick UnlockAllLevelsButton\n"));
        Program.Main();

        Game.Start(dataPath: quitPath);
        Assert.True(ProgressMeownager.GetUnlocked(5));
        Game.Start(dataPath: inputEndPath);
        Assert.True(ProgressMeownager.GetUnlocked(5));
    }

    [Theory]
    [InlineData(2, 3)]
    [InlineData(5, 7)]
    public void CompletingLevelsUnlocksTheLookAheadOnes(int completed, int lastUnlocked)
    {
        Game.Start();
        for (int levelID = 1; levelID <= completed; levelID++)
        {
            // Odd levels are finished normally and even ones as TimeTravelerNeeded, so both states
            // count as done. For example, completed = 2 gives level 1 NormalDone and level 2
            // TimeTravelerNeeded, which opens level 3 but not 4.
            ProgressMeownager.SetLevelCompleted(levelID, levelID % 2 == 0 ? State.TimeTravelerNeeded : State.NormalDone);
        }
        Assert.True(ProgressMeownager.GetUnlocked(lastUnlocked));
        Assert.False(ProgressMeownager.GetUnlocked(lastUnlocked + 1));
    }

    [Fact]
    public void ProgressIsSavedAndATimeTravelerDoneIsNeverDowngraded()
    {
        Game.Start();
        string dataPath = Game.DataPath;
        ProgressMeownager.SetLevelCompleted(4, State.TimeTravelerDone);
        ProgressMeownager.SetLevelCompleted(4, State.TimeTravelerNeeded);
        Assert.True(ProgressMeownager.GetLevelCompleted(4, State.TimeTravelerDone));

        // A run on another data folder in between, so the restart reads the saved file.
        Game.Start();
        Game.Start(dataPath: dataPath);
        Assert.True(ProgressMeownager.GetLevelCompleted(4, State.TimeTravelerDone));
    }

    [Fact]
    public void ALevelWonWithoutTheTimeTravelerOffersItsHourglass()
    {
        Game.Start();
        ProgressMeownager.SetLevelCompleted(1, State.NormalDone);
        ProgressMeownager.SetLevelCompleted(2, State.NormalDone);
        Game.Run("click SettingsButton", "click BackButton", "frames 1");
        Assert.False(Game.Active("HourGlassButton"));

        // Back Way: the line comes round to the customer's right; the time traveler's crate blocks
        // the top way, and it brings rice to serve too.
        Game.Run("click B (3)", "frames 1", "tile 0 1", "down", "tile 1 1", "tile 1 2", "tile 2 2", "tile 3 2", "tile 4 2",
            "tile 5 2", "tile 5 1", "tile 4 1", "up", "key Space", "frames 120");
        // Each down…up run presses on the first tile, drags over the listed tiles and releases.
        // Space starts play, and 120 frames let the line deliver; winning this way records
        // TimeTravelerNeeded.
        Assert.True(ProgressMeownager.GetLevelCompleted(3, State.TimeTravelerNeeded));

        Game.Run("click ReturnToMenuButton", "frames 1", "click HourGlassButton", "frames 1");
        Assert.True(Main.lastLoadedLevelTimeTraveler);
        Assert.IsType<MachineManager.TimeTravelerChilling>(LevelInfo.GetMachineAt(3, 2));
        // This second layout runs along row 0 and adds a line along row 3 from (0, 3); winning
        // with it raises level 3 to TimeTravelerDone.
        Game.Run("tile 0 1", "down", "tile 1 1", "tile 1 0", "tile 2 0", "tile 3 0", "tile 4 0", "tile 5 0", "tile 5 1",
            "tile 4 1", "up", "tile 0 3", "down", "tile 1 3", "tile 2 3", "tile 3 3", "tile 4 3", "up", "key Space", "frames 120");
        Assert.True(ProgressMeownager.GetLevelCompleted(3, State.TimeTravelerDone));
    }

    [Fact]
    public void OverlaysPauseTheLevelAndOfferReplayNextAndMenu()
    {
        Game.Start();
        Game.Run("click B (1)", "click PauseMenuButton", "key Space");
        Assert.True(Game.Active("PauseMenu"));
        Assert.False(GameplayStateMachine.IsInState<PlayState>());

        Game.Run("click ReturnToGameButton", "click SettingsButton");
        Assert.False(Game.Active("PauseMenu"));
        Assert.True(Game.Active("SettingsMenu"));
        Game.Run("click BackFromSettingsButton", "key Space");
        Assert.False(Game.Active("SettingsMenu"));
        Assert.True(GameplayStateMachine.IsInState<PlayState>());

        // The pause overlay is opened by calling OnAPause(true) on the OverlayManager directly,
        // with no click.
        GameObject.Find("OverlayManager").GetComponent<OverlayManager>().OnAPause(true);
        Game.Run("click PauseReplayButton");
        Assert.Equal(1, Main.lastLoadedLevel);
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
        Assert.False(Game.Active("PauseMenu"));

        Game.Run("click PauseMenuButton", "click PauseReturnToMenuButton", "frames 1");
        Assert.Equal("LevelSelect", Scene());
    }

    [Fact]
    public void TheWinIsNotCheckedAgainWhileTheWinMenuIsOpen()
    {
        Game.Start();
        Game.Run("click B (1)", "tile 0 1", "down", "tile 1 1", "tile 2 1", "tile 3 1", "tile 4 1", "up", "key Space", "frames 80");
        Assert.True(Game.Active("WinMenu"));

        // Clearing the completion while the win menu is open, then stepping frames, shows the win
        // is not recorded again.
        ProgressMeownager.SetLevelCompleted(1, State.Not);
        Game.Run("frames 5");
        Assert.True(ProgressMeownager.GetLevelCompleted(1, State.Not));

        Game.Run("click ReplayButton");
        Assert.False(Game.Active("WinMenu"));
        Assert.True(GameplayStateMachine.IsInState<DoNothingState>());
    }

    [Fact]
    public void NextAfterTheLastLevelKeepsItAndItCanBeWonAgain()
    {
        Game.Start();
        Game.OpenLevel(37);
        Game.Run("tile 5 1", "down", "tile 3 1", "up", "tile 0 0", "down", "tile 1 0", "tile 2 0", "tile 2 1", "tile 3 1", "up",
            "tile 4 0", "down", "tile 4 1", "tile 5 1", "tile 5 0", "tile 6 0", "tile 7 0", "up", "key Space", "frames 150");
        // Next after this win loads level 37 again. Without drawing anything new, starting play on
        // it is enough for a second win.
        Game.Run("click NextLevelButton", "frames 1");
        Assert.Equal(37, Main.lastLoadedLevel);

        Game.Run("key Space", "frames 150");
        Assert.True(Game.Active("WinMenu"));
    }

    [Fact]
    public void AspectRatioFitsItsRectInsideItsParentAndAssetClipLooksUpSprites()
    {
        Game.Start();
        // A 1000 × 400 parent and a 200 × 100 child give a scale of min(1000 / 200, 400 / 100) =
        // min(5, 4) = 4. The child is also recentred, with its 30, 30 offset reset to zero.
        GameObject parent = new GameObject("Canvas");
        parent.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 400);
        GameObject child = new GameObject("Panel");
        RectTransform rect = child.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(200, 100);
        rect.anchoredPosition = new Vector2(30, 30);
        rect.SetParent(parent.transform, false);
        child.AddComponent<AspectRatioScript>();

        GameObject clip = new GameObject("Clip");
        // The clip stays inactive until its blackboard list holds the entry, because Unity runs a
        // component's Awake only when its object becomes active. After a frame, blackboardDict
        // holds the sprite under its key.
        clip.SetActive(false);
        AssetClip assetClip = clip.AddComponent<AssetClip>();
        Sprite locked = Resources.Load<Sprite>("UI/LevelSelect/locked");
        assetClip.Blackboard.Add(new StringObjectPair { key = "locked", value = locked });
        clip.SetActive(true);
        Game.Run("frames 1");

        Assert.Equal(new Vector3(4, 4, 1), rect.localScale);
        Assert.Equal(Vector2.zero, rect.anchoredPosition);
        Assert.Same(locked, assetClip.blackboardDict["locked"]);
    }
}
