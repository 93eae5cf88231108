/*
 * Drives the game without a player. Main reads the arguments and Start sets up the project and
 * loads the first scene. Each input line then goes to Run, which turns it into simulated touches,
 * key presses, pause broadcasts or printouts, advancing EngineLoop one frame per input event. The
 * loop ends at end of input, on a quit command or once Application.quitRequested is set, and
 * player prefs are saved before returning.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does the engine's part and no more. It sets up the project settings and kept objects,
/// loads the first scene, then runs typed commands, one a line, from a script file or standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "intro";
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            // Options are --scene name and --seed n; any other argument becomes the script path,
            // and a later one replaces an earlier one. A flag with no value after it falls through
            // to become the script path, and a non-numeric seed throws from int.Parse.
            if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else if (args[i] == "--seed" && i + 1 < args.Length) UnityEngine.Random.InitState(int.Parse(args[++i]));
            else script = args[i];
        }
        Start(scene);
        // Without a script path the commands come from standard input, so the host can be driven
        // by hand or through a pipe.
        TextReader input = script == null ? Console.In : new StreamReader(script);
        string line;
        while ((line = input.ReadLine()) != null && !Application.quitRequested)
        {
            if (!Run(line)) break;
        }
        PlayerPrefs.Save();
        return 0;
    }

    /// <summary>Starts the game as the engine would: settings, kept objects, then the first scene.</summary>
    public static void Start(string scene)
    {
        Scenes.Start();
        EngineLoop.LoadScene(scene);
    }

    public static void Wait(int frames)
    {
        // Stops early if the game asks to quit mid-wait; wait 0 runs no frame.
        for (int i = 0; i < frames && !Application.quitRequested; i++) EngineLoop.Frame();
    }

    /// <summary>Runs one typed command; false once the run should stop.</summary>
    public static bool Run(string line)
    {
        // The line splits into at most two parts, the command and the rest. For example, "touch
        // 100 200" gives touch and "100 200", which nums then splits into 100 and 200.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped and do not stop the run.
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
        string[] nums = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            // A malformed number throws from int.Parse or float.Parse, and a missing one indexes
            // past nums; either exception leaves Run.
            case "wait": Wait(int.Parse(arg)); break;
            case "tap": Tap(arg); break;
            case "touch":
                Input.SetTouch(TouchPhase.Began, new Vector2(float.Parse(nums[0]), float.Parse(nums[1])));
                EngineLoop.Frame();
                break;
            case "drag": Drag(float.Parse(nums[0]), int.Parse(nums[1])); break;
            case "release":
                // Release lifts the touch at the current Input.mousePosition, wherever the last
                // touch or drag left it.
                Input.SetTouch(TouchPhase.Ended, Input.mousePosition);
                EngineLoop.Frame();
                break;
            case "key":
                if (arg != "escape") { EngineLoop.output("unknown key " + arg); break; }
                Input.PressKey(KeyCode.Escape);
                EngineLoop.Frame();
                break;
            // pause and resume run no frame; they only broadcast OnApplicationPause with true or
            // false.
            case "pause": EngineLoop.Broadcast("OnApplicationPause", true); break;
            case "resume": EngineLoop.Broadcast("OnApplicationPause", false); break;
            case "text": Text(arg); break;
            case "prefs":
                PlayerPrefs.Save();
                // Saving first makes the printed file hold the current values.
                EngineLoop.output("prefs: " + File.ReadAllText(PlayerPrefs.path));
                break;
            case "quit": return false;
            default: EngineLoop.output("unknown command: " + line.Trim()); break;
        }
        return true;
    }

    /// <summary>Touches down and up on the named active object's place on screen.</summary>
    static void Tap(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null || Camera.main == null) { EngineLoop.output("no active object named " + name); return; }
        Collider2D col = go.GetComponent<Collider2D>();
        // Aims at the collider's bounds centre when there is one, because box offsets such as
        // those set by SideBySide move it away from the transform position.
        Vector3 p = Camera.main.WorldToScreenPoint(col != null ? col.bounds.center : go.transform.position);
        // Began and Ended happen on separate frames, one frame each, so scripts see the press and
        // the release apart.
        Input.SetTouch(TouchPhase.Began, p);
        EngineLoop.Frame();
        Input.SetTouch(TouchPhase.Ended, p);
        EngineLoop.Frame();
    }

    /// <summary>Moves the held touch dx pixels over the given frames.</summary>
    static void Drag(float dx, int frames)
    {
        Vector2 p = Input.mousePosition;
        for (int i = 1; i <= frames; i++)
        {
            // Moves in equal steps: with dx 100 over 4 frames the touch goes to x + 25, + 50, + 75
            // and + 100, keeping y. With 0 frames the touch does not move.
            Input.SetTouch(TouchPhase.Moved, new Vector2(p.x + dx * i / frames, p.y));
            EngineLoop.Frame();
        }
    }

    static void Text(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) { EngineLoop.output("no active object named " + name); return; }
        // Reports the first match: a digit TextComponent, then TextMesh text, then the renderer's
        // texture name.
        if (go.GetComponent<TextComponent>() != null) EngineLoop.output("text " + name + ": " + go.GetComponent<TextComponent>().getStringValue());
        else if (go.GetComponent<TextMesh>() != null) EngineLoop.output("text " + name + ": " + go.GetComponent<TextMesh>().text);
        else if (go.GetComponent<Renderer>() != null && go.GetComponent<Renderer>().material.mainTexture != null) EngineLoop.output(name + " shows " + go.GetComponent<Renderer>().material.mainTexture.name);
        else EngineLoop.output(name + " has no text");
    }
}
