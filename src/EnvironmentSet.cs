using UnityEngine;

/// <summary>
/// The look of one terrain type beyond the built-in ones (or overriding them): materials, weather,
/// clouds and its own grass, stones and trees with their amounts.
/// </summary>
[System.Serializable]
public class EnvironmentSet
{
    /// <summary>
    /// The terrain type this set is used for.
    /// </summary>
    public CustomBattleData.CustomTerrainData.TerrainType type;

    public Material terrainMaterial;
    public Material grassMaterial;

    /// <summary>
    /// Material given to the default trees when useDefaultTrees is on.
    /// </summary>
    public Material treeMaterial;

    /// <summary>
    /// Spawned above the terrain when weather is on; none means no weather.
    /// </summary>
    public GameObject weatherPrefab;

    public bool darkCloudsWithWeather;
    public bool darkCloudsWithoutWeather;

    /// <summary>
    /// The set's own small stones and trees (and other objects), picked by their type.
    /// </summary>
    public EnvironmentObject[] objects;

    /// <summary>
    /// When on, stoneAmount replaces the generator's default stone count.
    /// </summary>
    public bool customStoneAmount;
    public int stoneAmount;

    /// <summary>
    /// When on, the generator's own trees are kept (with treeMaterial); when off, the set's Tree
    /// objects are used.
    /// </summary>
    public bool useDefaultTrees;

    /// <summary>
    /// When on, treeAmount replaces the generator's default tree count; -1 keeps the default.
    /// </summary>
    public bool customTreeAmount;
    public int treeAmount = -1;
}
