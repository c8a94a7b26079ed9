using System.Collections.Generic;

/// <summary>
/// Holds the triangle indices of one sub mesh.
/// </summary>
public class SubMeshData
{
    /// <summary>
    /// Holds indices in groups of three, one group per triangle.
    /// </summary>
    public List<int> triangles = new List<int>();
}
