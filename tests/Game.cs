using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program afresh for a test, as the README does, with its own data folder, and feeds
/// it the host's commands.
/// </summary>
public static class Game
{
    public static string DataPath { get; private set; }

    /// <summary>Starts with a new data folder, or the given one as a restart does.</summary>
    public static void Start(string workshopPath = null, string dataPath = null)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("STEAM_WORKSHOP_PATH", workshopPath);
        EngineHost.Reset();
        EngineHost.ThrowExceptions = true;
        Main.lastLoadedLevel = -999;
        Main.lastLoadedLevelTimeTraveler = false;
        LevelInfo.editorLevelLoad = false;
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = null;
        Program.Start();
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Commands.Run(command);
        }
    }

    /// <summary>Opens level N from the level select, with every level unlocked.</summary>
    public static void OpenLevel(int levelID)
    {
        ProgressMeownager.UnlockAllLevels();
        Run("click SettingsButton", "click BackButton", "click B (" + levelID + ")", "frames 1");
    }

    /// <summary>Starts the program and loads the level in Gameplay, ready to build.</summary>
    public static void Load(LevelInfo.LevelBlueprint level)
    {
        Start();
        Run("click B (1)", "frames 1");
        level.Load();
        GameObject.Find("Main").GetComponent<Main>().OnEnterNewLevel();
    }

    public static bool Active(string name) => GameObject.Find(name) != null;
}
