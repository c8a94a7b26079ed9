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

    /// <summary>
    /// Starts a versus battle of the given units and objects in CustomBattleRuntime, spectated, as
    /// the editor's Play hands it over (flat grass terrain), and clicks Start once it shows.
    /// </summary>
    public static void Battle(params CustomBattleData.CustomBattleObject[] objects)
    {
        CustomBattleData data = new CustomBattleData("test", "", DateTime.Now, true, false, 0, objects,
            new CustomBattleData.CustomTerrainData(true, false, false, false, 7, CustomBattleData.CustomTerrainData.TerrainType.Grassland, false, false, CustomBattleData.CustomTerrainData.CloudAmount.None))
        { cameraPosition = new Vector3(150, 30, 120), cameraRotation = Quaternion.Euler(45, 0, 0) };
        CustomBattleEditorRuntimeData.prepareBattleData(data, CustomBattleEditor.getTroopDictionary(), Resources.Load<GameObject>("Prefabs/Character"),
            Resources.Load<GameObject>("Prefabs/TargetMarker"), null, Resources.Load<GameObject>("Units/Enemy_King"), Resources.Load<GameObject>("Units/Ally_King"));
        Scene("CustomBattleRuntime");
        for (int i = 0; i < 50 && Do("click StartButton").Length > 0; i++) Do("frames 10");
    }

    /// <summary>
    /// Loads CustomBattleRuntime with a battle the player plays (not spectated), as the editor's Play
    /// hands it over (flat grass terrain); `setup` may set the game mode and the player's equipment.
    /// Objects are (id, x, z, yaw): -2 the player, -1 the target, else unit ids. The battle then
    /// prepares behind its panel, time stopped.
    /// </summary>
    public static void LoadPlayerBattle(Action<CustomBattleData> setup, params (int id, float x, float z, float yaw)[] objects)
    {
        CustomBattleData data = new CustomBattleData("test", "", DateTime.Now, false, false, 0,
            objects.Select(o => new CustomBattleData.CustomBattleObject(o.id, new SerializableVector3(o.x, 0, o.z), new SerializableVector3(0, o.yaw, 0), false, false, false, false)).ToArray(),
            new CustomBattleData.CustomTerrainData(true, false, false, false, 7, CustomBattleData.CustomTerrainData.TerrainType.Grassland, false, false, CustomBattleData.CustomTerrainData.CloudAmount.None));
        if (setup != null) setup(data);
        CustomBattleEditorRuntimeData.prepareBattleData(data, CustomBattleEditor.getTroopDictionary(), Resources.Load<GameObject>("Prefabs/Character"),
            Resources.Load<GameObject>("Prefabs/TargetMarker"), null, Resources.Load<GameObject>("Units/Enemy_King"), Resources.Load<GameObject>("Units/Ally_King"));
        Scene("CustomBattleRuntime");
    }

    /// <summary>LoadPlayerBattle, then clicks Start once it shows.</summary>
    public static void PlayerBattle(Action<CustomBattleData> setup, params (int id, float x, float z, float yaw)[] objects)
    {
        LoadPlayerBattle(setup, objects);
        for (int i = 0; i < 50 && Do("click StartButton").Length > 0; i++) Do("frames 10");
    }
}
