// The host's part of the engine: it builds the scenes, loads "LevelSelect" first and runs frames,
// reading one command a line from standard input (see Commands).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>Registers the scenes and runs the first frame, which loads the level select.</summary>
    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("LevelSelect");
        EngineHost.RunFrame();
    }

    public static void Main()
    {
        Start();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // As in the engine, an exception in a handler is logged and the program goes on.
            try
            {
                Commands.Run(line);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        // The end of the input is the window closing: the application quits.
        Application.Quit();
    }
}
