// The start program: does the engine's part of starting the game. It registers the scene
// builders, loads the first scene, runs frames and turns typed commands into keyboard, mouse and
// UI input; `show` prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Object = UnityEngine.Object;

/// <summary>
/// Program keeps no state of its own: every command works through the Engine, InputHost and UIHost
/// statics, so each line acts on whatever scene and input the earlier lines left behind.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.RegisterAll();
        // Scenes must be registered before this load, because LoadNow looks the builder up by
        // name; the first command-line argument picks the scene, else MainMenu, and one frame runs
        // before any command is read.
        Engine.LoadNow(args.Length > 0 ? args[0] : "MainMenu");
        Engine.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            foreach (string output in Run(line)) Console.WriteLine(output);
        }
        return 0;
    }

    /// <summary>Carries out one command line and returns what it prints.</summary>
    public static IEnumerable<string> Run(string line)
    {
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // rest is the line from the second word on, with its inner spaces kept: for "click  Play
        // Button" the search for "Play" starts after "click" and finds it at 7, so rest is "Play
        // Button".
        string rest = w.Length > 1 ? line.Substring(line.IndexOf(w[1], w[0].Length, StringComparison.Ordinal)) : "";
        // Pending starts run before every command, show included, so input and printing meet
        // objects made by the last frame already started.
        Engine.RunPendingStarts();
        switch (w[0])
        {
            case "frames":
                if (w.Length < 2 || !int.TryParse(w[1], out int n)) return Say("usage: frames N");
                Engine.RunFrames(n);
                return None;
            case "key":
                if (w.Length < 3 || !TryKey(w[1], out KeyCode k) || (w[2] != "down" && w[2] != "up")) return Say("usage: key K down|up");
                if (w[2] == "down") InputHost.KeyDown(k); else InputHost.KeyUp(k);
                Engine.Frame();
                return None;
            case "tap":
                if (w.Length < 2 || !TryKey(w[1], out KeyCode t)) return Say("unknown key: " + rest);
                InputHost.Tap(t);
                Engine.Frame();
                Engine.Frame();
                return None;
            case "axis":
                // The last word is the value and every word between it and the command is the axis
                // name, so "axis Mouse ScrollWheel 0.5" sets "Mouse ScrollWheel" to 0.5; no frame
                // runs here.
                if (w.Length < 3 || !float.TryParse(w[w.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) return Say("usage: axis NAME V");
                InputHost.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), v);
                return None;
            case "mouse":
                if (w.Length < 3 || !float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) || !float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) return Say("usage: mouse X Y");
                InputHost.SetMouse(x, y);
                UIHost.PointerOver = null;
                Engine.Frame();
                return None;
            case "click":
                if (!UIHost.Click(rest)) return Say("no active UI object named " + rest);
                Engine.Frame();
                UIHost.PointerOver = null;
                return None;
            case "set":
                int sp = rest.LastIndexOf(' ');
                if (sp < 0) return Say("usage: set NAME VALUE");
                // The first try takes the last word as the value ("set Player Name Bob" gives
                // "Player Name" and "Bob"); if no control accepts that, the first word becomes the
                // name and the rest the value ("set FileNameInput my battle" gives "FileNameInput"
                // and "my battle").
                if (!UIHost.Set(rest.Substring(0, sp), rest.Substring(sp + 1)) && !UIHost.Set(w[1], rest.Substring(w[1].Length + 1)))
                    return Say("no active control named " + rest.Substring(0, sp) + " that takes " + rest.Substring(sp + 1));
                Engine.Frame();
                return None;
            case "show":
                return Show();
            default:
                return Say("unknown command: " + w[0]);
        }
    }

    static readonly string[] None = new string[0];

    static IEnumerable<string> Say(string s) { return new[] { s }; }

    static bool TryKey(string s, out KeyCode k)
    {
        // Enum.TryParse ignores case but also accepts any number, so IsDefined rejects numbers
        // that match no KeyCode member, such as "99999".
        return Enum.TryParse(s, true, out k) && Enum.IsDefined(typeof(KeyCode), k);
    }

    /// <summary>The screen as text: scene, UI controls and texts, units, playing sounds.</summary>
    public static IEnumerable<string> Show()
    {
        List<string> lines = new List<string> { "scene " + Engine.ActiveSceneName };
        lines.AddRange(UIHost.Describe());
        foreach (Unit u in Object.FindObjectsOfType<Unit>())
        {
            HealthComponent h = u.GetComponent<HealthComponent>();
            Vector3 p = u.transform.position;
            // Coordinates print with one decimal and health with none, in invariant culture; a
            // player unit shows "player" in place of its lower-cased unit type, and a unit without
            // a HealthComponent shows "-".
            lines.Add(string.Format(CultureInfo.InvariantCulture, "unit {0} {1} ({2:F1}, {3:F1}, {4:F1}) health {5}", u.name, u.isPlayer ? "player" : u.unitType.ToString().ToLowerInvariant(), p.x, p.y, p.z, h != null ? h.Health.ToString("F0", CultureInfo.InvariantCulture) : "-"));
        }
        foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>())
            if (s.isPlaying && s.clip != null) lines.Add("sound " + s.clip.name);
        return lines;
    }
}
