using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// Battle data class. Instances of this class will be saved on the hard disk.
/// </summary>
[System.Serializable]
public class CustomBattleData
{

    /// <summary>
    /// A names of this battle.
    /// </summary>
    public string name;

    /// <summary>
    /// Path of the battle (data) on the hard disk.
    /// </summary>
    public string path;

    /// <summary>
    /// Creation date of this battle.
    /// </summary>
    public DateTime creationDate;

    /// <summary>
    /// Defines if this battle is a spectate battle or not.
    /// </summary>
    public bool spectateOnly;

    /// <summary>
    /// Defines if team kill is used in the given game mode of this battle.
    /// </summary>
    public bool teamkillEnabled;

    /// <summary>
    /// Index of the selected game mode (used for selector initialisation).
    /// </summary>
    public int gamemodeIndex;

    /// <summary>
    /// All instanciated objects (units, stones, trees and so on) with place, rotation value etc.
    /// </summary>
    public CustomBattleObject[] objects;

    /// <summary>
    /// Settings values of the terrain/battlefield of this battle.
    /// </summary>
    public CustomTerrainData terrainData;

    /// <summary>
    /// Position of the camera.
    /// </summary>
    public Vector3 cameraPosition;

    /// <summary>
    /// Rotation of the camera.
    /// </summary>
    public Quaternion cameraRotation;

    /// <summary>
    /// Equipment flags are not set by any constructor. They stay false until assigned, and a
    /// freshly created battle starts with no armour, horse or elephant.
    /// </summary>
    public bool useHelmet;

    public bool useChestPlate;

    public bool useHeavyChestPlate;

    public bool useArmPlate;

    public bool useLegPlate;

    public bool useHorse;

    public bool armoredHorse;

    public bool useElephant;

    /// <summary>
    /// Defaults to -1 when no weapon prefab is chosen. Only the field initializer sets it, so code
    /// that reads it must treat -1 as "none" and not as an index.
    /// </summary>
    public int weaponPrefabIndex = -1;

    /// <summary>
    /// Defaults to -1 when no shield prefab is chosen. The constructors leave it alone, so a battle
    /// built with either constructor keeps -1 until the field is set.
    /// </summary>
    public int shieldPrefabIndex = -1;

    /// <summary>
    /// Leaves cameraPosition, cameraRotation, the equipment flags and the prefab indices at their
    /// defaults. The caller must set these after construction if they matter.
    /// </summary>
    public CustomBattleData(string name, string path, DateTime creationDate, bool spectateOnly, bool teamkillEnabled, int gamemodeIndex, CustomBattleObject[] objects, CustomTerrainData terrainData)
    {
        this.name = name;
        this.path = path;
        this.creationDate = creationDate;
        this.spectateOnly = spectateOnly;
        this.teamkillEnabled = teamkillEnabled;
        this.gamemodeIndex = gamemodeIndex;
        this.objects = objects;
        this.terrainData = terrainData;
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to load a saved battle. Removing it
    /// breaks loading.
    /// </summary>
    public CustomBattleData()
    {

    }

    /// <summary>
    /// Class to save an object/unit/... (called prefabs in Unity).
    /// </summary>
    [System.Serializable]
    public class CustomBattleObject {

        /// <summary>
        /// ID of the prefab (index in battle editor or simulator).
        /// </summary>
        public int id;

        /// <summary>
        /// Position of the object.
        /// </summary>
        public SerializableVector3 pos;

        /// <summary>
        /// Rotation of the object.
        /// </summary>
        public SerializableVector3 rot;

        /// <summary>
        /// Scale of the object.
        /// </summary>
        public SerializableVector3 scale;


        // those data is only relevant for units

        public bool guardMode;

        /// <summary>
        /// The three distance flags are stored separately, and nothing here stops more than one
        /// from being true at a time.
        /// </summary>
        public bool doubleDistance;

        public bool halfDistance;

        public bool quarterDistance;

        /// <summary>
        /// This unit constructor never sets scale, so it stays null. Code that reads scale for
        /// units must handle null, unlike the three-argument form, which uses 1,1,1.
        /// </summary>
        public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot, bool guardMode, bool doubleDistance, bool halfDistance, bool quarterDistance)
        {
            this.id = id;
            this.pos = pos;
            this.rot = rot;
            this.guardMode = guardMode;
            this.doubleDistance = doubleDistance;
            this.halfDistance = halfDistance;
            this.quarterDistance = quarterDistance;
        }

        public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot, SerializableVector3 scale)
        {
            this.id = id;
            this.pos = pos;
            this.rot = rot;
            this.scale = scale;
        }

        /// <summary>
        /// Falls back to a unit scale of 1,1,1 so that restored objects keep their prefab size.
        /// </summary>
        public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot)
        {
            this.id = id;
            this.pos = pos;
            this.rot = rot;
            this.scale = new SerializableVector3(1, 1, 1);
        }

        /// <summary>
        /// Needed by XmlSerializer to recreate objects when a battle is loaded.
        /// </summary>
        public CustomBattleObject()
        {

        }
    }

    /// <summary>
    /// Class that embeds terrain relevant values. Needed to respawn the terrain later.
    /// </summary>
    [System.Serializable]
    public class CustomTerrainData
    {

        /// <summary>
        /// If true, no terrain is placed. Only a flat battlefield below the playing area.
        /// </summary>
        public bool flat;

        /// <summary>
        /// If true, grass is placed.
        /// </summary>
        public bool placeGrass;

        /// <summary>
        /// If true, rocks are placed.
        /// </summary>
        public bool placeRocks;

        /// <summary>
        /// If true, trees are placed.
        /// </summary>
        public bool placeTrees;

        /// <summary>
        /// Seed for the random number generator.
        /// </summary>
        public int seed;

        /// <summary>
        /// Type of the terrain. Possible types are Grassland, Desert, Snow, RedKingdom, Christmasland, Forest and Savanna.
        /// </summary>
        public TerrainType terrainType;

        /// <summary>
        /// If true, weather is also placed (like rain).
        /// </summary>
        public bool weather;

        /// <summary>
        /// If true, night is used.
        /// </summary>
        public bool night;

        /// <summary>
        /// Amount of clouds (since worlds last update).
        /// </summary>
        public CloudAmount cloudAmount;

        /// <summary>
        /// The numeric values, such as Middle = 50, are what get compared and stored when the enum
        /// is converted to int. Changing a value changes what existing saves mean.
        /// </summary>
        public enum CloudAmount {
            None = 0,
            Less = 30,
            Middle = 50,
            Many = 100,
            Extreme = 160
        }

        /// <summary>
        /// The values are implicit, from 0 to 6. New types must go at the end, as Savanna was, or
        /// older saves will load as the wrong terrain.
        /// </summary>
        public enum TerrainType
        {
            Grassland,
            Desert,
            Snow,
            RedKingdom,
            Christmasland,
            Forest,
            Savanna  // new since world update
        }

        public CustomTerrainData(bool flat, bool placeGrass, bool placeRocks, bool placeTrees, int seed, TerrainType terrainType, bool weather, bool night, CloudAmount cloudAmount)
        {
            this.flat = flat;
            this.placeGrass = placeGrass;
            this.placeRocks = placeRocks;
            this.placeTrees = placeTrees;
            this.seed = seed;
            this.terrainType = terrainType;
            this.weather = weather;
            this.night = night;
            this.cloudAmount = cloudAmount;
        }

        /// <summary>
        /// Needed by XmlSerializer for loading.
        /// </summary>
        public CustomTerrainData()
        {

        }
    }
    
}

/// <summary>
/// Static class to save all runtime data, such as lists, prefabs etc. so methods in CustomBattleEditor class
/// have access to theses values while running.
/// No need for a instance since a static method is used to initialize these values.
/// </summary>
public static class CustomBattleEditorRuntimeData
{
    /// <summary>
    /// Content of the chache ;).
    /// </summary>
    public static CustomBattleData currentBattleData;

    /// <summary>
    /// Dictionary for all units, stored by indeces. It is the same dictionary that is used in the battle editors' runtime kit ;).
    /// </summary>
    public static Dictionary<int, GameObject> unitDictionary;

    /// <summary>
    /// Prefab of the warrior.
    /// </summary>
    public static GameObject characterPrefab;

    /// <summary>
    /// Prefab of the target (used until halftime in ranked matches).
    /// </summary>
    public static GameObject targetPrefab;

    /// <summary>
    /// Prefab of the red kings castle (used until halftime in ranked matches).
    /// </summary>
    public static GameObject castlePrefab;

    /// <summary>
    /// Prefab of the red kings statue (used since halftime in ranked matches).
    /// </summary>
    public static GameObject kingPrefab;

    /// <summary>
    /// Prefab of the blue kings statue (used since halftime in ranked matches).
    /// </summary>
    public static GameObject blueKingPrefab;

    /// <summary>
    /// Always reset to false by prepareBattleData. Any read-only session must set it again after
    /// that call.
    /// </summary>
    public static bool readOnlyMode = false;

    /// <summary>
    /// Method to pass runtime data from the Kit runtime scripts to these static class.
    /// </summary>
    /// <param name="battleData">Data of the battle to show.</param>
    /// <param name="characterPrefab">References all needed assets.</param>
    public static void prepareBattleData(CustomBattleData battleData, Dictionary<int, GameObject> units, GameObject character, GameObject target, GameObject castle, GameObject king, GameObject blueKing)
    {
        // Stores the references, not copies. Changes made through these fields also change the
        // caller's battle data and dictionary.
        CustomBattleEditorRuntimeData.currentBattleData = battleData;
        CustomBattleEditorRuntimeData.unitDictionary = units;
        CustomBattleEditorRuntimeData.characterPrefab = character;
        CustomBattleEditorRuntimeData.targetPrefab = target;
        CustomBattleEditorRuntimeData.castlePrefab = castle;
        CustomBattleEditorRuntimeData.kingPrefab = king;
        CustomBattleEditorRuntimeData.blueKingPrefab = blueKing;
        // Every call clears read-only mode, so a fresh editor session always starts editable.
        CustomBattleEditorRuntimeData.readOnlyMode = false;
    }

    // is used in the battle editor only to reproduce terrain with the same seed
    public static int lastRandomBattleSeed = -1;
}
