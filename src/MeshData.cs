using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Vertices, normals and triangles of a mesh being built; ToMesh turns them into a Mesh.
/// </summary>
public class MeshData
{
    public List<Vector3> vertices = new List<Vector3>();

    /// <summary>
    /// One normal per vertex, in the same order.
    /// </summary>
    public List<Vector3> normals = new List<Vector3>();

    /// <summary>
    /// Holds vertex indices in groups of three, one group per triangle.
    /// </summary>
    public List<int> triangles = new List<int>();

    public Mesh ToMesh()
    {
        Mesh mesh = new Mesh();
        // Vertices go first: a mesh checks the triangle indices against its vertex count.
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }
}
