// Plain stand-in for the Unity engine (not the engine itself): Mesh, CombineInstance, MeshFilter, the renderers, Material, Sprite, Light, RenderSettings and primitive objects; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh geometry: vertex channels and triangle lists per submesh. Unset channels read as empty
    /// arrays. The array getters return the mesh's own arrays without copying (change geometry
    /// through the setters, which copy what they are given).
    /// </summary>
    public sealed class Mesh : Object
    {
        static readonly Vector3[] NoVectors = new Vector3[0];

        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Vector2[] m_UV3 = new Vector2[0];
        Vector2[] m_UV4 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        /// <summary>Bumped on every change of vertices or triangles (collision data is rebuilt from it).</summary>
        [NonSerialized] internal int version;
        [NonSerialized] internal MeshTree collisionTree;
        [NonSerialized] internal int collisionTreeVersion = -1;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices
        {
            get { return m_Vertices; }
            set
            {
                m_Vertices = Copy(value);
                version++;
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] normals { get { return m_Normals; } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return m_Tangents; } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return m_UV; } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return m_UV2; } set { m_UV2 = Copy(value); } }
        public Vector2[] uv3 { get { return m_UV3; } set { m_UV3 = Copy(value); } }
        public Vector2[] uv4 { get { return m_UV4; } set { m_UV4 = Copy(value); } }
        public Color[] colors { get { return m_Colors; } set { m_Colors = Copy(value); } }

        public Color32[] colors32
        {
            get
            {
                Color32[] r = new Color32[m_Colors.Length];
                for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i];
                return r;
            }
            set
            {
                Color[] c = new Color[value == null ? 0 : value.Length];
                for (int i = 0; i < c.Length; i++) c[i] = value[i];
                m_Colors = c;
            }
        }

        /// <summary>All submeshes' triangles in one list (a new array); setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get
            {
                if (m_SubMeshes.Count == 1) return (int[])m_SubMeshes[0].Clone();
                int n = 0;
                foreach (int[] s in m_SubMeshes) n += s.Length;
                int[] all = new int[n];
                int k = 0;
                foreach (int[] s in m_SubMeshes) { Array.Copy(s, 0, all, k, s.Length); k += s.Length; }
                return all;
            }
            set
            {
                m_SubMeshes = new List<int[]> { Copy(value) };
                version++;
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) value = 0;
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                version++;
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("Submesh index is out of bounds.");
            // A submesh index past the end grows the submesh count here, unlike Unity, which
            // reports the index as out of bounds and leaves the mesh as it was.
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            // Triangles are stored without checks in this stub: a count that is not a multiple of
            // 3 or an index past the vertex count is accepted, whereas Unity refuses such triangle
            // lists with an error.
            m_SubMeshes[submesh] = Copy(triangles);
            version++;
            if (calculateBounds) RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles == null ? null : triangles.ToArray(), submesh, true); }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices == null ? null : inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals == null ? null : inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors == null ? null : inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs == null ? null : uvs.ToArray();
            switch (channel)
            {
                case 0: uv = a; break;
                case 1: uv2 = a; break;
                case 2: uv3 = a; break;
                case 3: uv4 = a; break;
            }
        }

        /// <summary>Removes all vertex data and triangles (one empty submesh remains).</summary>
        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_UV3 = new Vector2[0];
            m_UV4 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds();
            version++;
        }

        /// <summary>The vertices' box in the mesh's own space.</summary>
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                Vector3 v = m_Vertices[i];
                if (v.x < min.x) min.x = v.x; else if (v.x > max.x) max.x = v.x;
                if (v.y < min.y) min.y = v.y; else if (v.y > max.y) max.y = v.y;
                if (v.z < min.z) min.z = v.z; else if (v.z > max.z) max.z = v.z;
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        /// <summary>Vertex normals as the area-weighted sum of the faces around each vertex.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// An empty body: tangents stay as last set, unlike Unity, which computes them from the
        /// mesh's normals and first uv channel.
        /// </summary>
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        /// <summary>
        /// markNoLongerReadable is ignored here: the arrays stay readable, unlike Unity, where
        /// passing true frees the mesh's data so scripts can no longer read it.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// An empty body: vertex and index order stay as they were, unlike Unity, which may reorder
        /// them for rendering.
        /// </summary>
        public void Optimize() { }

        /// <summary>Internal read access to one submesh's index list (no copy).</summary>
        internal int[] RawTriangles(int submesh) { return m_SubMeshes[submesh]; }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true, false); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true, false); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { CombineMeshes(combine, mergeSubMeshes, useMatrices, false); }

        /// <summary>
        /// Replaces this mesh by the given meshes put together: every vertex of each instance's
        /// mesh (moved by its matrix when useMatrices), with the triangles of its subMeshIndex.
        /// mergeSubMeshes puts all triangles into one submesh, otherwise each instance makes one.
        /// A channel that some meshes have and others lack is filled with zeros (colours with white).
        /// Null meshes and bad submesh indices are skipped with an error, as in the engine.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            // hasLightmapData and each instance's lightmap offsets are ignored in this stub,
            // unlike Unity, which uses them to move the second uv channel when hasLightmapData is
            // true.
            List<CombineInstance> parts = new List<CombineInstance>();
            if (combine != null)
            {
                for (int i = 0; i < combine.Length; i++)
                {
                    Mesh m = combine[i].mesh;
                    if (m == null)
                    {
                        Debug.LogError("Combine mesh instance " + i + " is null.");
                        continue;
                    }
                    if (combine[i].subMeshIndex < 0 || combine[i].subMeshIndex >= m.subMeshCount)
                    {
                        Debug.LogError("Submesh index " + combine[i].subMeshIndex + " is invalid for " + m.name + ".");
                        continue;
                    }
                    parts.Add(combine[i]);
                }
            }

            bool hasNormals = false, hasUV = false, hasUV2 = false, hasUV3 = false, hasUV4 = false, hasColors = false;
            int total = 0;
            foreach (CombineInstance ci in parts)
            {
                Mesh m = ci.mesh;
                int n = m.m_Vertices.Length;
                total += n;
                if (n == 0) continue;
                hasNormals |= m.m_Normals.Length == n;
                hasUV |= m.m_UV.Length == n;
                hasUV2 |= m.m_UV2.Length == n;
                hasUV3 |= m.m_UV3.Length == n;
                hasUV4 |= m.m_UV4.Length == n;
                hasColors |= m.m_Colors.Length == n;
            }

            Vector3[] verts = new Vector3[total];
            Vector3[] norms = hasNormals ? new Vector3[total] : new Vector3[0];
            Vector2[] uv1 = hasUV ? new Vector2[total] : new Vector2[0];
            Vector2[] uv2b = hasUV2 ? new Vector2[total] : new Vector2[0];
            Vector2[] uv3b = hasUV3 ? new Vector2[total] : new Vector2[0];
            Vector2[] uv4b = hasUV4 ? new Vector2[total] : new Vector2[0];
            Color[] cols = hasColors ? new Color[total] : new Color[0];
            List<List<int>> subs = new List<List<int>>();
            if (mergeSubMeshes) subs.Add(new List<int>());

            int offset = 0;
            foreach (CombineInstance ci in parts)
            {
                Mesh m = ci.mesh;
                int n = m.m_Vertices.Length;
                Matrix4x4 mat = ci.transform;
                float[] nm = useMatrices ? NormalMatrix(mat) : null;
                for (int i = 0; i < n; i++)
                {
                    Vector3 v = m.m_Vertices[i];
                    verts[offset + i] = useMatrices ? mat.MultiplyPoint3x4(v) : v;
                }
                if (hasNormals && m.m_Normals.Length == n)
                {
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 v = m.m_Normals[i];
                        if (nm != null)
                        {
                            v = new Vector3(nm[0] * v.x + nm[1] * v.y + nm[2] * v.z,
                                            nm[3] * v.x + nm[4] * v.y + nm[5] * v.z,
                                            nm[6] * v.x + nm[7] * v.y + nm[8] * v.z).normalized;
                        }
                        norms[offset + i] = v;
                    }
                }
                if (hasUV && m.m_UV.Length == n) Array.Copy(m.m_UV, 0, uv1, offset, n);
                if (hasUV2 && m.m_UV2.Length == n) Array.Copy(m.m_UV2, 0, uv2b, offset, n);
                if (hasUV3 && m.m_UV3.Length == n) Array.Copy(m.m_UV3, 0, uv3b, offset, n);
                if (hasUV4 && m.m_UV4.Length == n) Array.Copy(m.m_UV4, 0, uv4b, offset, n);
                if (hasColors)
                {
                    if (m.m_Colors.Length == n) Array.Copy(m.m_Colors, 0, cols, offset, n);
                    else for (int i = 0; i < n; i++) cols[offset + i] = Color.white;
                }

                List<int> target;
                if (mergeSubMeshes) target = subs[0];
                else { target = new List<int>(); subs.Add(target); }
                int[] tris = m.m_SubMeshes[ci.subMeshIndex];
                for (int i = 0; i < tris.Length; i++) target.Add(tris[i] + offset);
                offset += n;
            }

            m_Vertices = verts;
            m_Normals = norms;
            // Tangents of the input meshes are dropped here, unlike Unity, which carries them into
            // the combined mesh.
            m_Tangents = new Vector4[0];
            m_UV = uv1;
            m_UV2 = uv2b;
            m_UV3 = uv3b;
            m_UV4 = uv4b;
            m_Colors = cols;
            m_SubMeshes = new List<int[]>();
            foreach (List<int> s in subs) m_SubMeshes.Add(s.ToArray());
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new int[0]);
            version++;
            RecalculateBounds();
        }

        /// <summary>The inverse transpose of the matrix's 3×3 part, row by row (for normals).</summary>
        static float[] NormalMatrix(Matrix4x4 m)
        {
            float a = m.m00, b = m.m01, c = m.m02, d = m.m10, e = m.m11, f = m.m12, g = m.m20, h = m.m21, k = m.m22;
            float A = e * k - f * h, B = -(d * k - f * g), C = d * h - e * g;
            float det = a * A + b * B + c * C;
            if (Math.Abs(det) < 1e-20f) return new float[] { a, b, c, d, e, f, g, h, k };
            float inv = 1f / det;
            // (M^-1)^T = cofactor matrix / det
            float D = -(b * k - c * h), E = a * k - c * g, F = -(a * h - b * g);
            float G = b * f - c * e, H = -(a * f - c * d), K = a * e - b * d;
            return new float[] { A * inv, B * inv, C * inv, D * inv, E * inv, F * inv, G * inv, H * inv, K * inv };
        }

        /// <summary>A unit cube centred on the origin: 24 vertices (4 per face) with normals and uvs.</summary>
        internal static Mesh CreateCube()
        {
            Vector3[] faceNormals =
            {
                new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(0, 1, 0),
                new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, 0),
            };
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            foreach (Vector3 fn in faceNormals)
            {
                // Two axes spanning the face, chosen so the corners run around it.
                Vector3 u = Math.Abs(fn.y) > 0.5f ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0);
                Vector3 w = Vector3.Cross(fn, u);
                int start = v.Count;
                Vector3 c = fn * 0.5f;
                v.Add(c - u * 0.5f - w * 0.5f);
                v.Add(c + u * 0.5f - w * 0.5f);
                v.Add(c + u * 0.5f + w * 0.5f);
                v.Add(c - u * 0.5f + w * 0.5f);
                for (int i = 0; i < 4; i++) n.Add(fn);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
                t.Add(start); t.Add(start + 2); t.Add(start + 1);
                t.Add(start); t.Add(start + 3); t.Add(start + 2);
            }
            Mesh m = new Mesh();
            m.name = "Cube";
            m.vertices = v.ToArray();
            m.normals = n.ToArray();
            m.uv = uv.ToArray();
            m.triangles = t.ToArray();
            return m;
        }

        /// <summary>A flat grid in the XZ plane facing up, size × size units, cells × cells quads.</summary>
        internal static Mesh CreatePlane(float size, int cells, string meshName)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            for (int z = 0; z <= cells; z++)
            {
                for (int x = 0; x <= cells; x++)
                {
                    v.Add(new Vector3(size * ((float)x / cells - 0.5f), 0, size * ((float)z / cells - 0.5f)));
                    n.Add(new Vector3(0, 1, 0));
                    uv.Add(new Vector2((float)x / cells, (float)z / cells));
                }
            }
            for (int z = 0; z < cells; z++)
            {
                for (int x = 0; x < cells; x++)
                {
                    int i = z * (cells + 1) + x;
                    t.Add(i); t.Add(i + cells + 1); t.Add(i + 1);
                    t.Add(i + 1); t.Add(i + cells + 1); t.Add(i + cells + 2);
                }
            }
            Mesh m = new Mesh();
            m.name = meshName;
            m.vertices = v.ToArray();
            m.normals = n.ToArray();
            m.uv = uv.ToArray();
            m.triangles = t.ToArray();
            return m;
        }
    }

    /// <summary>One mesh (and submesh) to put into Mesh.CombineMeshes, with the matrix that places it.</summary>
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
        public Vector4 lightmapScaleOffset;
        public Vector4 realtimeLightmapScaleOffset;
    }

    /// <summary>Holds the mesh of an object. mesh and sharedMesh are the same mesh here (no private copy is made).</summary>
    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    /// <summary>A material: a blank placeholder with a name, a colour and named values.</summary>
    public class Material : Object
    {
        public Color color = Color.white;
        [NonSerialized] Dictionary<string, Color> m_Colors;
        [NonSerialized] Dictionary<string, float> m_Floats;

        internal Material() { }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            color = source.color;
            if (source.m_Colors != null) m_Colors = new Dictionary<string, Color>(source.m_Colors);
            if (source.m_Floats != null) m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public bool HasProperty(string propertyName)
        {
            // Here any name given to SetColor or SetFloat counts as a property, and "_Color"
            // always does, unlike Unity, where the answer depends on the properties of the
            // material's shader.
            return propertyName == "_Color" || (m_Colors != null && m_Colors.ContainsKey(propertyName)) || (m_Floats != null && m_Floats.ContainsKey(propertyName));
        }

        public void SetColor(string propertyName, Color value)
        {
            if (propertyName == "_Color") { color = value; return; }
            if (m_Colors == null) m_Colors = new Dictionary<string, Color>();
            m_Colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            if (propertyName == "_Color") return color;
            Color c;
            return m_Colors != null && m_Colors.TryGetValue(propertyName, out c) ? c : new Color(0, 0, 0, 0);
        }

        public void SetFloat(string propertyName, float value)
        {
            if (m_Floats == null) m_Floats = new Dictionary<string, float>();
            m_Floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float f;
            return m_Floats != null && m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
        }
    }

    /// <summary>A sprite: a blank placeholder with a name.</summary>
    public class Sprite : Object
    {
        internal Sprite() { }
    }

    /// <summary>
    /// The base of the renderers: nothing is drawn. bounds is the world box of the object's mesh
    /// (a unit box at the object's position when it has no mesh or an empty one).
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public bool receiveShadows = true;
        public int sortingOrder;

        [NonSerialized] bool m_OwnsMaterials;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// Visibility here comes only from the enabled flag and the object being active, unlike
        /// Unity, where it is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
                m_OwnsMaterials = false;
            }
        }

        /// <summary>The materials (a new array); setting it copies the array.</summary>
        public Material[] sharedMaterials
        {
            get { return m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnsMaterials = false; }
        }

        /// <summary>This renderer's own copy of its first material (made on first use, as in the engine).</summary>
        public Material material
        {
            get
            {
                OwnMaterials();
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_OwnsMaterials = true; }
        }

        public Material[] materials
        {
            get { OwnMaterials(); return sharedMaterials; }
            set { sharedMaterials = value; m_OwnsMaterials = true; }
        }

        void OwnMaterials()
        {
            if (m_OwnsMaterials || m_Materials == null) return;
            Material[] copy = new Material[m_Materials.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                if (m_Materials[i] == null) continue;
                copy[i] = new Material(m_Materials[i]);
                copy[i].name = m_Materials[i].name + " (Instance)";
            }
            m_Materials = copy;
            m_OwnsMaterials = true;
        }

        /// <summary>The mesh this renderer shows, if any.</summary>
        internal virtual Mesh RenderMesh()
        {
            MeshFilter f = m_GameObject != null ? m_GameObject.GetComponent<MeshFilter>() : null;
            return f != null ? f.sharedMesh : null;
        }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null) return new Bounds();
                Mesh m = RenderMesh();
                if (m == null || m.vertexCount == 0) return new Bounds(t.position, new Vector3(1, 1, 1));
                return TransformBounds(m.bounds, t.localToWorldMatrix);
            }
        }

        /// <summary>The world box around a local box carried by a matrix.</summary>
        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;

        internal override Mesh RenderMesh() { return sharedMesh; }
    }

    /// <summary>A line through points; nothing is drawn. A new line has two points.</summary>
    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;
        public bool loop;
        [SerializeField] Vector3[] m_Positions = { new Vector3(0, 0, 0), new Vector3(0, 0, 1) };

        public float widthMultiplier
        {
            get { return Math.Max(startWidth, endWidth); }
            set { startWidth = value; endWidth = value; }
        }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                if (value < 0) value = 0;
                Vector3[] p = new Vector3[value];
                Array.Copy(m_Positions, p, Math.Min(value, m_Positions.Length));
                m_Positions = p;
            }
        }

        public int numPositions { get { return positionCount; } set { positionCount = value; } }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Length ? m_Positions[index] : new Vector3(0, 0, 0);
        }

        /// <summary>Sets the first positionCount points from the array.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        internal override Mesh RenderMesh() { return null; }
    }

    /// <summary>A trail behind a moving object; nothing is drawn.</summary>
    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public float minVertexDistance = 0.1f;
        public bool autodestruct;
        public bool emitting = true;

        public void Clear() { }

        internal override Mesh RenderMesh() { return null; }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
    }

    /// <summary>A light's settings; nothing is lit.</summary>
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightType type = LightType.Directional;
    }

    /// <summary>The scene's global render settings, held as values.</summary>
    public static class RenderSettings
    {
        public static float ambientIntensity = 1f;
        public static Rendering.AmbientMode ambientMode = Rendering.AmbientMode.Skybox;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }

    /// <summary>
    /// Builds the objects of GameObject.CreatePrimitive: a MeshFilter with a shared built-in mesh,
    /// a MeshRenderer with the default material and the type's collider (Box for a cube, Sphere,
    /// Capsule for capsule and cylinder, Mesh for plane and quad). Spheres, capsules and cylinders
    /// show the cube mesh stretched to their size (blank art).
    /// </summary>
    internal static class Primitives
    {
        static Mesh s_Cube, s_Capsule, s_Plane, s_Quad;
        static Material s_Default;

        static Mesh Cube { get { return s_Cube ?? (s_Cube = Mesh.CreateCube()); } }

        static Mesh CapsuleMesh
        {
            get
            {
                if (s_Capsule != null) return s_Capsule;
                Mesh m = Mesh.CreateCube();
                Vector3[] v = m.vertices;
                Vector3[] tall = new Vector3[v.Length];
                for (int i = 0; i < v.Length; i++) tall[i] = new Vector3(v[i].x, v[i].y * 2f, v[i].z);
                m.vertices = tall;
                m.name = "Capsule";
                return s_Capsule = m;
            }
        }

        static Mesh PlaneMesh { get { return s_Plane ?? (s_Plane = Mesh.CreatePlane(10f, 10, "Plane")); } }

        static Mesh QuadMesh
        {
            get
            {
                if (s_Quad != null) return s_Quad;
                // A 1×1 square in the XY plane, seen from -Z.
                Mesh m = new Mesh();
                m.name = "Quad";
                m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
                m.normals = new[] { new Vector3(0, 0, -1), new Vector3(0, 0, -1), new Vector3(0, 0, -1), new Vector3(0, 0, -1) };
                m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
                return s_Quad = m;
            }
        }

        static Material DefaultMaterial
        {
            get
            {
                if (s_Default == null)
                {
                    s_Default = new Material();
                    s_Default.name = "Default-Material";
                }
                return s_Default;
            }
        }

        internal static GameObject Create(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    filter.sharedMesh = Cube;
                    go.AddComponent<SphereCollider>().radius = 0.5f;
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                {
                    filter.sharedMesh = CapsuleMesh;
                    CapsuleCollider c = go.AddComponent<CapsuleCollider>();
                    c.radius = 0.5f;
                    c.height = 2f;
                    c.direction = 1;
                    break;
                }
                case PrimitiveType.Plane:
                    filter.sharedMesh = PlaneMesh;
                    go.AddComponent<MeshCollider>().sharedMesh = PlaneMesh;
                    break;
                case PrimitiveType.Quad:
                    filter.sharedMesh = QuadMesh;
                    go.AddComponent<MeshCollider>().sharedMesh = QuadMesh;
                    break;
                default:
                {
                    filter.sharedMesh = Cube;
                    BoxCollider b = go.AddComponent<BoxCollider>();
                    b.center = new Vector3(0, 0, 0);
                    b.size = new Vector3(1, 1, 1);
                    break;
                }
            }
            return go;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4,
    }
}
