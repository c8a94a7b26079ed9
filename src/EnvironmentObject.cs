using UnityEngine;

/// <summary>
/// A prefab the environment generator scatters over the terrain (grass, small stones, trees), with
/// the range its random scale is drawn from.
/// </summary>
[System.Serializable]
public class EnvironmentObject
{
    public enum EnvironmentObjectType
    {
        Grass,
        SmallStone,
        Tree
    }

    public GameObject prefab;

    public EnvironmentObjectType type;

    /// <summary>
    /// Per axis, the smallest and largest scale drawn (trees multiply the draw by 100).
    /// </summary>
    public Vector3 scaleMin = new Vector3(1, 1, 1);
    public Vector3 scaleMax = new Vector3(1, 1, 1);

    /// <summary>
    /// A stone that sits lower in the ground on Forest and Savanna terrain.
    /// </summary>
    public bool differentStone;
}
