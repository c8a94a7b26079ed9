using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene as the start program does, on a fresh engine with its own PlayerPrefs file.</summary>
public static class Play
{
    public static void Scene(string name)
    {
        Engine.Reset();
        Engine.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        Scenes.RegisterAll();
        Engine.LoadNow(name);
        Engine.Frame();
    }

    /// <summary>Runs one command line of the start program.</summary>
    public static string[] Do(string line) { return Program.Run(line).ToArray(); }

    public static string[] Show() { return Program.Show().ToArray(); }
}
