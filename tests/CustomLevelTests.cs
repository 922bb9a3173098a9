/*
 * Builds level folders on disk, opens the custom level menu and editor through Game commands, and
 * checks what the menu lists, what the editor writes and which scenes follow. OpenMenu and
 * WriteLevel share the data folder set up by Game.Start, reached through
 * Utility.GetCreatedLevelsFolderPath. The workshop test passes its own temporary folder, which
 * Game.Start sets as STEAM_WORKSHOP_PATH. The last test works on LevelInfo.LevelBlueprint
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Direction = Utility.Direction;
using Item = ItemManager.ItemType;
using MachineType = MachineManager.MachineType;

/// <summary>
/// Custom levels: the menu of created and workshop levels, creating a level, the level editor,
/// and the level blueprint calls the editor and the level files rest on.
/// </summary>
public class CustomLevelTests
{
    /// <summary>
    /// Writes an empty editor blueprint to root/folder/level.json under the given name and returns
    /// the folder; a null name is written as it is, and the menu lists that level as "no name".
    /// </summary>
    static string WriteLevel(string root, string folder, string name)
    {
        string path = Path.Combine(root, folder);
        Directory.CreateDirectory(path);
        LevelInfo.LevelBlueprint blueprint = LevelEditor.GenerateEmptyLevelBlueprint();
        blueprint.name = name;
        File.WriteAllText(path + "/level.json", blueprint.Serialize());
        return path;
    }

    /// <summary>
    /// The tests read each listed level's myName and myPath from these components, one per button
    /// under the holder.
    /// </summary>
    static CustomLevelUISection[] Buttons(string holder) =>
        GameObject.Find(holder).GetComponentsInChildren<CustomLevelUISection>();

    static void OpenMenu(string workshop = null)
    {
        Game.Start(workshop);
        string created = Utility.GetCreatedLevelsFolderPath();
        // Five folders: 1 and 2 are valid, 3 has no level.json, 4 has an empty file and 5 has JSON
        // cut short, so only two buttons should appear.
        WriteLevel(created, "1", "First");
        WriteLevel(created, "2", null);
        Directory.CreateDirectory(created + "/3");
        // Empty and malformed level files give no button and stop no listing.
        Directory.CreateDirectory(created + "/4");
        File.WriteAllText(created + "/4/level.json", "");
        Directory.CreateDirectory(created + "/5");
        File.WriteAllText(created + "/5/level.json", "{\"name\" \"Broken\"");
        // The asserts run three frames after the menu opens, by which time each button has a saved
        // image file and a sprite.
        Game.Run("click EditorButton", "frames 3");
    }

    [Fact]
    public void TheMenuListsLevelFoldersAndCapturesTheirThumbnailsOneAtATime()
    {
        OpenMenu();
        CustomLevelUISection[] buttons = Buttons("LocalLevels");
        // Names are sorted before comparing, because the order in which folders are listed is not
        // fixed.
        Assert.Equal(new[] { "First", "no name" }, buttons.Select(b => b.myName).OrderBy(n => n));
        Assert.All(buttons, b => Assert.True(File.Exists(Utility.GetLevelImagePath(b.myPath))));
        Assert.All(buttons, b => Assert.NotNull(b.GetComponent<Image>().sprite));
        // Started with no workshop path, IsPocketInstance is false and DownloadedLevels has no
        // buttons.
        Assert.False(Main.IsPocketInstance);
        Assert.Empty(Buttons("DownloadedLevels"));
    }

    [Fact]
    public void WorkshopItemsAreListedWhenInstalledOrOnceDownloaded()
    {
        string workshop = Directory.CreateTempSubdirectory("workshop").FullName;
        // Item 11 is both subscribed and installed, 12 and 13 are only subscribed and must be
        // copied over, 14 has no level file, and 15 is blocked by a plain file at installed/15.
        WriteLevel(workshop, "subscribed/11", "Installed");
        WriteLevel(workshop, "installed/11", "Installed");
        WriteLevel(workshop, "subscribed/12", "Downloaded");
        WriteLevel(workshop, "subscribed/13", "Downloaded too");
        Directory.CreateDirectory(workshop + "/subscribed/14");
        // A file in the way of the installed copy makes that download fail.
        WriteLevel(workshop, "subscribed/15", "Failed");
        File.WriteAllText(workshop + "/installed/15", "");
        OpenMenu(workshop);

        // Three buttons: item 11 once, though it is in both folders, and the copied 12 and 13; 14
        // and the failed 15 are left out.
        Assert.Equal(new[] { "Downloaded", "Downloaded too", "Installed" }, Buttons("DownloadedLevels").Select(b => b.myName).OrderBy(n => n));
        Assert.True(File.Exists(workshop + "/installed/12/level.json"));
    }

    [Fact]
    public void CreatingALevelWritesItAndOpensTheEditor()
    {
        Game.Start();
        // With the name field still empty, clicking create writes no folder named after the frame
        // count.
        Game.Run("click EditorButton", "frames 1", "click CreateLevelButton");
        Assert.False(Directory.Exists(Utility.GetCreatedLevelsFolderPath() + "/" + Time.frameCount));

        Game.Run("type NewLevelNameField Soup");
        // Two creations within one frame give two folders, the second with 0 appended: at frame 5
        // they would be 5 and then 50.
        GameObject.Find("CreateLevelButton").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("CreateLevelButton").GetComponent<Button>().onClick.Invoke();
        string folder = Utility.GetCreatedLevelsFolderPath() + "/" + Time.frameCount;
        Assert.Equal("Soup", LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(folder + "/level.json")).name);
        Assert.True(File.Exists(folder + "0/level.json"));

        // Two frames later the editor panel has replaced the menu, the empty level is 8 wide and
        // the editor points at the second folder's file.
        Game.Run("frames 2");
        Assert.True(Game.Active("EditorPanel"));
        Assert.False(Game.Active("CustomLevelMenu"));
        Assert.Equal(8, LevelInfo.GetWidth());
        Assert.Equal(folder + "0/level.json", LevelEditor.LevelEditorInfo.currentPath);
    }

    [Fact]
    public void TheEditorPlacesEditsSavesPlaysAndGoesBack()
    {
        OpenMenu();
        // Invoking the button's onClick opens the level named First.
        Buttons("LocalLevels").Single(b => b.myName == "First").GetComponent<Button>().onClick.Invoke();
        // The asserts check what is on (1, 1) after the press and release there and two type
        // changes.
        Game.Run("frames 2", "tile 1 1", "down", "up", "click NextMachineTypeButton", "click NextMachineTypeButton");
        Assert.IsType<MachineManager.Conveyor>(LevelInfo.GetMachineAt(1, 1));

        // After placing on (2, 1) and clicking the item, rotate and draggable buttons, the
        // dispenser there carries Watermelon, faces right and is draggable.
        Game.Run("tile 2 1", "down", "up", "click NextItemButton", "click RotateButton", "click ToggleDraggableButton");
        MachineManager.Machine dispenser = LevelInfo.GetMachineAt(2, 1);
        Assert.Equal("Watermelon", dispenser.GenerateBlueprint()["itemType"]);
        Assert.Same(Direction.RIGHT, dispenser.GetDirection());
        Assert.True(dispenser.GetDraggable());

        // A customer keeps the level from being won at once when it is played.
        Game.Run("click NextMachineTypeButton", "tile 3 1", "down", "up", "tile 1 1", "rdown", "rup", "click SaveButton");
        // The save goes to currentPath and keeps the name First; the conveyor was taken off (1, 1)
        // by the right press, so only the dispenser and customer are listed.
        LevelInfo.LevelBlueprint saved = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(LevelEditor.LevelEditorInfo.currentPath));
        Assert.Equal("First", saved.name);
        Assert.Equal(new[] { "Dispenser", "Customer" }, saved.GetMachineBlueprints().Select(m => m["type"]));

        // Play switches to Gameplay with the edited level, and Escape returns to LevelEditor with
        // the same machines.
        Game.Run("click PlayButton", "frames 2");
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.IsType<MachineManager.Dispenser>(LevelInfo.GetMachineAt(2, 1));
        Game.Run("key Escape", "frames 2");
        Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
        Assert.True(Game.Active("EditorPanel"));
        Assert.IsType<MachineManager.Dispenser>(LevelInfo.GetMachineAt(2, 1));

        // BackButton leads to the custom level menu and MenuBackButton from there to LevelSelect.
        Game.Run("click BackButton", "frames 2");
        Assert.True(Game.Active("CustomLevelMenu"));
        Game.Run("click MenuBackButton", "frames 1");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ReturningToTheMenuFromAPlayTestEndsIt()
    {
        OpenMenu();
        Buttons("LocalLevels").Single(b => b.myName == "First").GetComponent<Button>().onClick.Invoke();
        // A play test started from the editor is left through the pause menu's return-to-menu
        // button.
        Game.Run("frames 2", "click PlayButton", "frames 2", "click PauseMenuButton", "click PauseReturnToMenuButton", "frames 1");
        // Level 1 then loads as the real level, with its customer on (5, 1), and is not marked
        // complete.
        Game.Run("click B (1)", "frames 2");

        Assert.IsType<MachineManager.Customer>(LevelInfo.GetMachineAt(5, 1));
        Assert.False(ProgressMeownager.GetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone));
    }

    [Fact]
    public void LevelBlueprintsAddSerializeAndCompareMachines()
    {
        // The two rectangles span x 0 to 5 and y 0 to 6, corners included, giving width 6 and
        // height 7.
        LevelInfo.LevelBlueprint level = new LevelInfo.LevelBlueprint(new Utility.Rectangle(0, 0, 4, 2), new Utility.Rectangle(5, 0, 5, 6));
        Assert.Equal(6, level.GetWidth());
        Assert.Equal(7, level.GetHeight());
        level.AddMachine(MachineType.OVEN, 1, 1);
        level.AddDispenser(0, 0, Item.RICE);
        level.AddCustomer(2, 0, Item.NIGIRI, Direction.LEFT);
        level.AddCrates(3, 0, 4, 1);
        // Each X in a row string places a crate, and the first string is the top row: "X.." gives
        // (0, 6), ".XX" gives (1, 5) and (2, 5).
        Dictionary<string, object>[] rows = level.AddCrates("X..", ".XX");
        // The numbers are read as x, y pairs, so three numbers throw.
        Assert.Throws<Exception>(() => level.AddCrates(1, 2, 3));
        Assert.Equal(new[] { (0, 6), (1, 5), (2, 5) }, rows.Select(r => ((int)r["x"], (int)r["y"])));
        // The oven added with no direction is written as Right, the dispenser as Down.
        Assert.Equal("Right", level.GetMachineBlueprints()[0]["direction"]);
        Assert.Equal("Down", level.GetMachineBlueprints()[1]["direction"]);

        // Writing, reading and writing again gives the same text.
        LevelInfo.LevelBlueprint copy = LevelInfo.LevelBlueprint.UnserializeLevelJson(level.Serialize());
        Assert.Equal(level.Serialize(), copy.Serialize());
        Dictionary<string, object> customer = copy.GetMachineBlueprints()[2];
        // The clone is a separate dictionary that AreBlueprintsEqual matches until its direction
        // changes; cloning null gives null.
        Dictionary<string, object> clone = LevelInfo.LevelBlueprint.CloneMachineBlueprint(customer);
        Assert.NotSame(customer, clone);
        Assert.True(MachineManager.AreBlueprintsEqual(customer, clone));
        clone["direction"] = "Up";
        Assert.False(MachineManager.AreBlueprintsEqual(customer, clone));
        Assert.Null(LevelInfo.LevelBlueprint.CloneMachineBlueprint(null));
    }
}
