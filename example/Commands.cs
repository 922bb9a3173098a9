// The host's commands, one a line: each input command is followed by one frame.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    public static void Run(string line)
    {
        // Split with a count of 3 keeps at most three words, the third holding the rest of the
        // line with its spaces, so "type NameField hello world" gives "type", "NameField" and
        // "hello world"; a blank line or one starting with "#" does nothing and runs no frame.
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        switch (words[0])
        {
            case "frames":
                // "frames N" runs N frames itself and returns, so it gets no extra frame below; it
                // stops early once a quit is requested.
                for (int i = int.Parse(words[1]); i > 0 && !EngineHost.QuitRequested; i--) EngineHost.RunFrame();
                return;
            case "key":
                EngineHost.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            case "tile":
                // The argument is a grid tile, taken to world space and then to screen space
                // through Camera.main, so the scene needs an object tagged as the main camera.
                EngineHost.MousePosition = Camera.main.WorldToScreenPoint(Utility.GridToWorld(float.Parse(words[1]), float.Parse(words[2])));
                break;
            case "down":
            case "up":
                // Button 0 is the left mouse button and button 1 the right; "down" and "rdown"
                // press, the others release.
                EngineHost.SetMouseButton(0, words[0] == "down");
                break;
            case "rdown":
            case "rup":
                EngineHost.SetMouseButton(1, words[0] == "rdown");
                break;
            case "click":
                // The button's listeners are called directly, with no pointer events, so the
                // pointer position plays no part.
                Find(words).GetComponent<Button>().onClick.Invoke();
                break;
            case "enter":
                // PointerOver is set before the enter handlers run, and cleared only after the
                // exit handlers below.
                EngineHost.PointerOver = Find(words);
                foreach (IPointerEnterHandler handler in EngineHost.PointerOver.GetComponents<IPointerEnterHandler>())
                    handler.OnPointerEnter(new PointerEventData(EventSystem.current));
                break;
            case "exit":
                foreach (IPointerExitHandler handler in Find(words).GetComponents<IPointerExitHandler>())
                    handler.OnPointerExit(new PointerEventData(EventSystem.current));
                EngineHost.PointerOver = null;
                break;
            case "type":
                // "type" with no text empties the field.
                Find(words).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "tree":
                PrintTree();
                // "tree" and an unknown command return before the frame, so they do not advance
                // the game.
                return;
            default:
                Console.WriteLine("Unknown command: " + line);
                return;
        }
        // Every other command is followed by exactly one frame, so its effect shows in the state
        // printed next.
        EngineHost.RunFrame();
    }

    /// <summary>The active object named by the rest of the line (names may hold spaces).</summary>
    private static GameObject Find(string[] words)
    {
        // The name is the rest of the line, so "click Next Level" finds "Next Level"; for "type"
        // only the second word is the name, because the third is the text.
        string name = string.Join(" ", words.Skip(1));
        if (words[0] == "type") name = words[1];
        // GameObject.Find sees only active objects; a miss throws, and Main logs the exception and
        // goes on to the next line.
        return GameObject.Find(name) ?? throw new ArgumentException("No active object named \"" + name + "\".");
    }

    private static void PrintTree()
    {
        Console.WriteLine("Scene " + SceneManager.GetActiveScene().name + ":");
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            Print(root.transform, 1);
    }

    private static void Print(Transform transform, int depth)
    {
        // activeSelf is checked, so an inactive object is left out together with all its children.
        if (!transform.gameObject.activeSelf) return;
        // Transform is left out because every object has one.
        string components = string.Join(", ", transform.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
        // Each level indents two spaces, and the roots start at depth 1.
        Console.WriteLine($"{new string(' ', depth * 2)}{transform.gameObject.name} [{components}] at {transform.position}");
        foreach (Transform child in transform) Print(child, depth + 1);
    }
}
