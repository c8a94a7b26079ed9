/*
 * Builds a seeded terrain scene from a grid mesh of 100 by 100 vertices, flat or raised with
 * Perlin noise, stretched by planeScale to 300 by 300 world units. createEnvironment gives the
 * mesh a material and a MeshCollider and puts it on the TerrainPlane layer. It then calls
 * createGrass, createSmallStones and createTrees, which drop prefabs onto the terrain with
 * downward raycasts on that layer. After that it adds a weather prefab and clouds, and finally
 * sets scene lighting. Each generator reseeds UnityEngine.Random, so the same seed repeats its
 * random choices. A matching EnvironmentSet in otherEnvironments can override materials, object
 * pools and counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Holds the prefab pools, materials and prefabs assigned in the inspector. Terrain is built only
/// when createEnvironment or the other public methods are called, because Start is empty.
/// </summary>
public class RandomEnvironmentGenerator : MonoBehaviour
{
	#region Members
	/// <summary>
	/// Default pool for grass, trees and small stones, filtered by each entry's type. For Desert
	/// and RedKingdom, trees and stones come from the replacement arrays below instead.
	/// </summary>
	public EnvironmentObject[] environmentObjects;
	public Material grasslandTerrainMaterial, desertTerrainMaterial, snowTerrainMaterial, redKingdomTerrainMaterial;
	public Material grasslandGrassMaterial, desertGrassMaterial, snowGrassMaterial, redKingdomGrassMaterial;
	public Material snowTreeMaterial;

	public Material cloudMaterial, darkCloudMaterial;

	public Material daySkybox, nightSkybox;

	/// <summary>
	/// Grid size times this scale gives the world extent: 100 × 3 = 300 units on x and z, with y
	/// left unscaled. The cloud, grass, tree and stone placement code uses it to turn grid counts
	/// into world ranges.
	/// </summary>
	public readonly Vector3 planeScale = new Vector3(3, 1, 3);

	public EnvironmentObject[] desertObjectReplacement;
	public EnvironmentObject[] redKingdomObjectReplacement;

	/// <summary>
	/// Default counts. grassAmount alone sets the number of grass blades. treeAmount and
	/// smallStoneAmount can be replaced by the custom amounts of a matching EnvironmentSet.
	/// </summary>
	[HideInInspector] public int grassAmount = 2500, treeAmount = 100, smallStoneAmount = 200;

	public GameObject rainPrefab, sandStormPrefab, snowPrefab, dustPrefab;

	/// <summary>
	/// Number of vertices per side of the grid: 100 gives 10000 vertices and 99 by 99 quads.
	/// </summary>
	public const int size = 100;
	public const float scale = 242.1f + 0;

	/// <summary>
	/// Multiplies Mathf.PerlinNoise, which returns roughly 0 to 1, so raised vertices sit roughly
	/// between 0 and 3 units high.
	/// </summary>
	public const float amplitude = 3;

	/// <summary>
	/// Searched with FirstOrDefault on type, so the first entry with a given type wins. When no
	/// entry matches, the lookups return null and only the built-in behaviour applies.
	/// </summary>
	public EnvironmentSet[] otherEnvironments;

	private CustomBattleData.CustomTerrainData.TerrainType lastType;
    #endregion

    void Start()
	{
	}

    #region Public Methods
    /// <summary>
    /// Create environment for the given seed.
    /// </summary>
    /// <returns>The environment.</returns>
    public GameObject createEnvironment(bool flat, bool placeGrass, bool placeRocks, bool placeTrees, CustomBattleData.CustomTerrainData.TerrainType type, int seed, bool weather, bool night, CustomBattleData.CustomTerrainData.CloudAmount cloudAmount)
    {
        // Each create method called below sets its own seed again, so its draws do not depend on
        // how many draws an earlier step made.
        UnityEngine.Random.seed = seed;

        lastType = type;

        MeshData data = new MeshData();
        //generate vertices x, z 
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                // Adding seed to both coordinates moves the sampling window, so different seeds
                // read different areas of the noise.
                if (flat)
                    data.vertices.Add(new Vector3(x, 0, z));
                else
                    data.vertices.Add(new Vector3(x, Mathf.PerlinNoise((x + seed) * scale, (z + seed) * scale) * amplitude, z));

                // Every vertex gets a straight-up normal, including raised ones.
                data.normals.Add(Vector3.up);
            }
        }

        // Vertices are stored column by column, so vertex (x, z) sits at index x * size + z, and i
        // + size is the same z one column further on. The bound keeps i + 1 + size inside the
        // list: with size 100 there are 10000 vertices, the last i is 9898, and its highest index
        // is 9999. The last vertex of a column has no i + 1 in the same column, so it starts no
        // quad.
        for (int i = 0; i < data.vertices.Count - size - 1; i++)
        {
            if (i % size == size - 1)
                continue;

            // Example for i = 0: triangles (0, 1, 100) and (101, 100, 1) share the edge between
            // vertices 1 and 100. Together they cover the square between grid points (0,0), (0,1),
            // (1,0) and (1,1).
            data.triangles.Add(i);
            data.triangles.Add(i + 1);
            data.triangles.Add(i + size);

            data.triangles.Add(i + 1 + size);
            data.triangles.Add(i + size);
            data.triangles.Add(i + 1);
        }

        GameObject plane = new GameObject("Terrain");

        // Scaling the object instead of the vertices keeps the grid in whole units. The placement
        // code elsewhere converts to world units by multiplying by planeScale.
        plane.transform.localScale = planeScale;
        plane.transform.position = new Vector3(0, 0, 0);

        // The same Mesh instance serves both the MeshFilter and the MeshCollider added further
        // down.
        Mesh mesh = data.ToMesh();
        plane.AddComponent<MeshFilter>().mesh = mesh;

        // Each of the four built-in types adds a renderer with its own material. Any other type
        // value gets no renderer here.
        switch (type)
        {
            case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                plane.AddComponent<MeshRenderer>().sharedMaterial = grasslandTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                plane.AddComponent<MeshRenderer>().sharedMaterial = desertTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                plane.AddComponent<MeshRenderer>().sharedMaterial = snowTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                plane.AddComponent<MeshRenderer>().sharedMaterial = redKingdomTerrainMaterial;
                break;
        }
        
        // A matching set overrides the terrain material, even for a built-in type.
        if (otherEnvironments.FirstOrDefault(n => n.type == type) != null)
        {
            EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);
            // A built-in type already gave the plane its renderer, and a second cannot be added.
            if (plane.GetComponent<MeshRenderer>() == null)
                plane.AddComponent<MeshRenderer>();
            plane.GetComponent<MeshRenderer>().sharedMaterial = set.terrainMaterial;
        }

        // The collider must exist, and the layer below must be set, before grass, stones and trees
        // are created. Their raycasts find ground height only on colliders in the TerrainPlane
        // layer.
        plane.AddComponent<MeshCollider>().sharedMesh = mesh;

        plane.layer = LayerMask.NameToLayer("TerrainPlane");

        // Grass, stones and trees get seed, seed + 1 and seed + 2, so each spreads differently
        // while staying repeatable. Their split limits are 1000, 200 and 20.
        if (placeGrass)
        {
            createGrass(plane, seed, flat, type, size, size, 1000);
        }
        if (placeRocks)
        {
            createSmallStones(plane, seed + 1, flat, type, size, size, 200);
        }
        if (placeTrees)
        {
            createTrees(plane, seed + 2, flat, type, 20);
        }
        // Weather prefabs sit at local (50, 100, 50), which the plane's (3, 1, 3) scale turns into
        // world (150, 100, 150). That is the centre of the 300 by 300 terrain, 100 units up. The
        // built-in Desert and RedKingdom cases add no prefab.
        if (weather)
        {
            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    {
                        GameObject go = Instantiate(rainPrefab);
                        go.transform.SetParent(plane.transform);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.localPosition = new Vector3(50, 100, 50);
                        break;
                    }
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    {
                        GameObject go = Instantiate(snowPrefab);
                        go.transform.SetParent(plane.transform);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.localPosition = new Vector3(50, 100, 50);
                        break;
                    }
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    break;
            }
            // A matching set can add its own weatherPrefab; a null prefab adds nothing.
            if (otherEnvironments.FirstOrDefault(n => n.type == type) != null)
            {
                EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);

                if (set.weatherPrefab != null)
                {
                    GameObject go = Instantiate(set.weatherPrefab);
                    go.transform.SetParent(plane.transform);
                    go.transform.localScale = new Vector3(1, 1, 1);
                    go.transform.localPosition = new Vector3(50, 100, 50);
                }
            }
        }

        // Grassland and RedKingdom use dark clouds only when weather is on; Desert and Snow always
        // use light ones. Types outside these four get clouds only from the set block below.
        switch (type)
        {
            case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                if (weather)
                    createClouds(plane, seed, size, size, true, cloudAmount);
                else
                    createClouds(plane, seed, size, size, false, cloudAmount);
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                createClouds(plane, seed, size, size, false, cloudAmount);
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                createClouds(plane, seed, size, size, false, cloudAmount);
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                if (weather)
                    createClouds(plane, seed, size, size, true, cloudAmount);
                else
                    createClouds(plane, seed, size, size,false, cloudAmount);
                break;
        }

        // The set's two flags choose the dark material with weather and without it.
        if (otherEnvironments.FirstOrDefault(n => n.type == type) != null)
        {
            EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);

            if (weather)
            {
                if (set.darkCloudsWithWeather)
                    createClouds(plane, seed, size, size, true, cloudAmount);
                else
                    createClouds(plane, seed, size, size, false, cloudAmount);
            }
            else {
                if (set.darkCloudsWithoutWeather)
                    createClouds(plane, seed, size, size, true, cloudAmount);
                else
                    createClouds(plane, seed, size, size, false, cloudAmount);
            }
        }

        // Runs last and changes scene-wide RenderSettings, not just the returned plane.
        setupLighting(night);

        // The returned object is the parent of everything the generators instantiate and place
        // under it, so destroying it also destroys those children.
        return plane;
    }
    #endregion

    /// <summary>
    /// Looks up the light named "Directional Light" on every call, so the scene needs exactly such
    /// an object with a Light component. The day branch never resets ambientMode, so after a night
    /// call the ambient mode stays Skybox.
    /// </summary>
    public void setupLighting(bool night)
    {
        if (night)
        {
            GameObject.Find("Directional Light").GetComponent<Light>().intensity = 0.2f;
            RenderSettings.ambientIntensity = 0;
            RenderSettings.skybox = nightSkybox;
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
        }
        else
        {
            GameObject.Find("Directional Light").GetComponent<Light>().intensity = 1f;
            RenderSettings.ambientIntensity = 1;
            RenderSettings.skybox = daySkybox;
        }
    }

    /// <summary>
    /// Makes one cluster per unit of amount's integer value, each with 5 to 14 cubes (the integer
    /// Range excludes its maximum), and sends every cube to a single combineObjects call. If
    /// midPointTerrain's first element is true, centres fall within ±half the extent around the
    /// origin. Otherwise they fall from −0.5 to 1.5 times the extent, for example −150 to 450 on a
    /// 300-unit terrain, so clouds also hang beyond the edges.
    /// </summary>
    public void createClouds(GameObject plane, int seed, int sizeX, int sizeZ, bool useDarkMaterial, CustomBattleData.CustomTerrainData.CloudAmount amount, params bool[] midPointTerrain)
    {
        UnityEngine.Random.seed = seed;
        // The enum's underlying value is the cluster count; a value of 0 makes no clouds.
        int cloudCount = (int)amount;

        List<GameObject> gobjs = new List<GameObject>();

        for (int c = 0; c < cloudCount; c++)
        {
            int count = UnityEngine.Random.Range(5, 15);
            float x = 0;
            float z = 0;

            if (midPointTerrain == null || midPointTerrain.Length == 0)
            {
                x = UnityEngine.Random.Range(-sizeX * planeScale.x * 0.5f, sizeX * planeScale.x * 1.5f);
                z = UnityEngine.Random.Range(-sizeX * planeScale.x * 0.5f, sizeZ * planeScale.z * 1.5f);
            }
            else
            {
                if (!midPointTerrain[0])
                {
                    x = UnityEngine.Random.Range(-sizeX * planeScale.x * 0.5f, sizeX * planeScale.x * 1.5f);
                    z = UnityEngine.Random.Range(-sizeX * planeScale.x * 0.5f, sizeZ * planeScale.z * 1.5f);
                }
                else
                {
                    x = UnityEngine.Random.Range(-(sizeX * planeScale.x) * 0.5f, sizeX * planeScale.x * 0.5f);
                    z = UnityEngine.Random.Range(-(sizeZ * planeScale.z) * 0.5f, sizeZ * planeScale.z * 0.5f);
                }
            }

            // The centre is a world position 150 to 155 units up, because the cubes are placed
            // with transform.position rather than localPosition.
            Vector3 parentPosition = new Vector3(x, UnityEngine.Random.Range(150f, 155f), z);

            for (int cube = 0; cube < count; cube++)
            {
                GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);

                go.transform.SetParent(plane.transform);

                // Scaling happens after SetParent, so it multiplies whatever local scale parenting
                // left. Width grows 5 to 10 times, then height is cut to 0.4 to 0.6 of that, which
                // flattens the cube.
                go.transform.localScale *= UnityEngine.Random.Range(5f, 10f);
                go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.y * UnityEngine.Random.Range(0.4f, 0.6f), go.transform.localScale.z);

                if (!useDarkMaterial)
                    go.GetComponent<MeshRenderer>().sharedMaterial = cloudMaterial;
                else
                    go.GetComponent<MeshRenderer>().sharedMaterial = darkCloudMaterial;

                // The first cube marks the centre. The others are offset by up to factor = 0.75 ×
                // count: 10 cubes give ±7.5 on x and z and ±3 on y, so larger clusters spread
                // wider.
                if (cube == 0)
                {
                    go.transform.position = parentPosition;
                }
                else {
                    float factor = 0.75f * count;
                    go.transform.position = parentPosition + new Vector3(UnityEngine.Random.Range(-factor, factor), UnityEngine.Random.Range(-factor * 0.4f, factor * 0.4f), UnityEngine.Random.Range(-factor, factor));
                }

                gobjs.Add(go);
            }
        }

        DynamicMeshCombiner.combineObjects(gobjs.ToArray(), plane, true, false, false, false, false);
    }

    /// <summary>
    /// Places grassAmount random Grass prefabs from environmentObjects. Each blade's mesh and world
    /// matrix are recorded before the instance is destroyed. The records are split into groups of
    /// at most combinedMeshSplitLimit and merged with Mesh.CombineMeshes into CombinedGrassMesh_N
    /// objects under plane. With no Grass entries, Random.Range(0, 0) returns 0 and indexing the
    /// empty list throws.
    /// </summary>
    public void createGrass(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int sizeX, int sizeZ, int combinedMeshSplitLimit = 1000, params bool[] midPointTerrain)
    {
        UnityEngine.Random.seed = seed;

        List<EnvironmentObject> grassObjects = new List<EnvironmentObject>();

        for (int i = 0; i < environmentObjects.Length; i++)
        {
            if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.Grass)
            {
                grassObjects.Add(environmentObjects[i]);
            }
        }

        // Looked up once before the loop; it is null when no set matches the type.
        EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);

        List<CombineInstance> grasses = new List<CombineInstance>();

        for (int i = 0; i < grassAmount; i++)
        {
            GameObject go = Instantiate(grassObjects[UnityEngine.Random.Range(0, grassObjects.Count)].prefab);

            float x = 0;
            float z = 0;

            // By default positions fall in 0 to sizeX × 3, which is 0 to 300 for the terrain. With
            // the midpoint flag they fall in −150 to 150 instead.
            if (midPointTerrain == null || midPointTerrain.Length == 0)
            {
                x = UnityEngine.Random.Range(0, sizeX * planeScale.x);
                z = UnityEngine.Random.Range(0, sizeZ * planeScale.z);
            }
            else
            {
                if (!midPointTerrain[0])
                {
                    x = UnityEngine.Random.Range(0, sizeX * planeScale.x);
                    z = UnityEngine.Random.Range(0, sizeZ * planeScale.z);
                }
                else
                {
                    x = UnityEngine.Random.Range(-(sizeX * planeScale.x) * 0.5f, sizeX * planeScale.x * 0.5f);
                    z = UnityEngine.Random.Range(-(sizeZ * planeScale.z) * 0.5f, sizeZ * planeScale.z * 0.5f);
                }
            }

            if (flat)
            {
                go.transform.position = new Vector3(x, 0, z);
            }
            else
            {
                RaycastHit info;
                // The ray starts at y 1000, has unlimited length and hits only the TerrainPlane
                // layer. A miss leaves the blade at y 0.
                bool hit = Physics.Raycast(new Vector3(x,1000,z), Vector3.down, out info, Mathf.Infinity, LayerMask.GetMask("TerrainPlane"));

                float y = 0;
                if (hit)
                {
                    y = info.point.y;
                }

                go.transform.position = new Vector3(x, y, z);
            }

            // Keeps the prefab's x and z tilt and randomizes only the yaw.
            go.transform.rotation = Quaternion.Euler(go.transform.rotation.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), go.transform.rotation.eulerAngles.z);

            CombineInstance inst = new CombineInstance();
            inst.mesh = go.GetComponent<MeshFilter>().sharedMesh;
            // The matrix is read before Destroy, so the record keeps the blade's placement after
            // the instance is gone.
            inst.transform = go.transform.localToWorldMatrix;
            grasses.Add(inst);

            Destroy(go);
        }

        List<List<CombineInstance>> combineInstances = new List<List<CombineInstance>>();

        // Takes groups from the end of the list. Example: 2500 records with a limit of 1000 give
        // two groups of 1000, and the remaining 500 become the last group, making three meshes.
        // Each peeled group holds its records in reverse order.
        while (grasses.Count > combinedMeshSplitLimit)
        {
            int chunkSize = 0;
            List<CombineInstance> chunk = new List<CombineInstance>();

            for (int k = grasses.Count - 1; k >= 0; k--)
            {
                chunk.Add(grasses[k]);
                grasses.RemoveAt(k);

                chunkSize++;

                if (chunkSize == combinedMeshSplitLimit)
                    break;
            }
            combineInstances.Add(chunk);
        }

        // The remainder is always added, so grassAmount 0 still produces one object with an empty
        // mesh.
        combineInstances.Add(grasses);

        for (int i = 0; i < combineInstances.Count; i++)
        {
            GameObject go = new GameObject("CombinedGrassMesh_" + i);
            go.AddComponent<MeshFilter>().mesh = new Mesh();

            // The records carry world matrices, so the new object, left at the world origin, shows
            // the grass where it was placed. SetParent below keeps that world position.
            go.GetComponent<MeshFilter>().mesh.CombineMeshes(combineInstances[i].ToArray());

            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    go.AddComponent<MeshRenderer>().sharedMaterial = grasslandGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    go.AddComponent<MeshRenderer>().sharedMaterial = desertGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    go.AddComponent<MeshRenderer>().sharedMaterial = snowGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    go.AddComponent<MeshRenderer>().sharedMaterial = redKingdomGrassMaterial;
                    break;
            }

            // The set's grass material wins, and a renderer is added for types the switch skipped.
            if (set != null)
            {
                if (go.GetComponent<MeshRenderer>() == null)
                    go.AddComponent<MeshRenderer>();
                go.GetComponent<MeshRenderer>().sharedMaterial = set.grassMaterial;
            }

            go.transform.SetParent(plane.transform);
        }
    }

    /// <summary>
    /// Instantiates tree prefabs and places them on the terrain. It then drops trees near castles
    /// or building parts and routes the rest to DynamicMeshCombiner, using a different path for the
    /// editor, the runtime and other cases. Trees always spread over the full size × planeScale
    /// area, not over caller-given sizes.
    /// </summary>
    public void createTrees(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int combinedMeshSplitLimit = 20)
    {
        UnityEngine.Random.seed = seed;

        int count = treeAmount;

        List<EnvironmentObject> treeObjects = new List<EnvironmentObject>();

        // Desert and RedKingdom draw trees from their replacement arrays; every other type uses
        // environmentObjects.
        if (type != CustomBattleData.CustomTerrainData.TerrainType.Desert && type != CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < environmentObjects.Length; i++)
            {
                if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    treeObjects.Add(environmentObjects[i]);
                }
            }
        }
        else if (type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < redKingdomObjectReplacement.Length; i++)
            {
                if (redKingdomObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    treeObjects.Add(redKingdomObjectReplacement[i]);
                }
            }
        }
        else {
            for (int i = 0; i < desertObjectReplacement.Length; i++)
            {
                if (desertObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    treeObjects.Add(desertObjectReplacement[i]);
                }
            }
        }

        EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);

        // A set with useDefaultTrees false replaces the pool with its own Tree entries. A set with
        // it true keeps the pool and only swaps the material further down.
        if (set != null && !set.useDefaultTrees)
        {
            treeObjects = new List<EnvironmentObject>();

            for (int i = 0; i < set.objects.Length; i++)
            {
                if (set.objects[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    treeObjects.Add(set.objects[i]);
                }
            }
        }

        // With customTreeAmount on, a treeAmount of −1 still keeps the default count.
        if (set != null && set.customTreeAmount && set.treeAmount != -1)
            count = set.treeAmount;

        List<MeshFilter> trees = new List<MeshFilter>();

        for (int i = 0; i < count; i++)
        {
            // An empty pool makes this index throw, just as in createGrass.
            EnvironmentObject obj = treeObjects[UnityEngine.Random.Range(0, treeObjects.Count)];

            GameObject go = Instantiate(obj.prefab);

            float x = UnityEngine.Random.Range(0, size * planeScale.x);
            float z = UnityEngine.Random.Range(0, size * planeScale.z);

            Vector3 scale = new Vector3(0, 0, 0);
            // Each axis is drawn separately and multiplied by 100. For example, a y range of 0.01
            // to 0.02 yields a local y scale between 1 and 2.
            scale.x = UnityEngine.Random.Range(obj.scaleMin.x, obj.scaleMax.x) * 100;
            scale.y = UnityEngine.Random.Range(obj.scaleMin.y, obj.scaleMax.y) * 100;
            scale.z = UnityEngine.Random.Range(obj.scaleMin.z, obj.scaleMax.z) * 100;

            go.transform.localScale = scale;

            if (flat)
            {
                // Lifts the tree by half its renderer's world-space height, measured after
                // scaling.
                go.transform.position = new Vector3(x, go.GetComponent<MeshRenderer>().bounds.extents.y, z);
            }
            else
            {
                RaycastHit info;
                // The ray runs from y 100 down 300 units, to y −200, which covers terrain heights
                // of roughly 0 to 3.
                bool hit = Physics.Raycast(new Vector3(x, 100, z), Vector3.down, out info, 300, LayerMask.GetMask("TerrainPlane"));

                float y = 0;

                if (hit)
                {
                    y = info.point.y;
                }

                go.transform.position = new Vector3(x, y + go.GetComponent<MeshRenderer>().bounds.extents.y, z);
            }

            // Sinks every non-desert tree 0.6 units. Forest sinks a further 1.2, for 1.8 in total.
            if (type != CustomBattleData.CustomTerrainData.TerrainType.Desert)
                go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y - 0.6f, go.transform.position.z);

            if (type == CustomBattleData.CustomTerrainData.TerrainType.Forest)
                go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y - 1.2f, go.transform.position.z);

            go.transform.rotation = Quaternion.Euler(go.transform.rotation.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), go.transform.rotation.eulerAngles.z);
            
            go.transform.SetParent(plane.transform);
            // Assigning a tag throws if "Tree" is not defined in the project's tags.
            go.tag = "Tree";
            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    go.GetComponent<MeshRenderer>().sharedMaterial = snowTreeMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    break;
            }

            // Set after the snow material, so a set's treeMaterial wins over it.
            if (set != null && set.useDefaultTrees)
                go.GetComponent<MeshRenderer>().sharedMaterial = set.treeMaterial;

            trees.Add(go.GetComponent<MeshFilter>());
        }

        bool isEditor = SceneTimeFix.IsCustomBattleEditor;
        bool isRuntime = SceneTimeFix.IsCustomBattleRuntime;

        List<GameObject> colliderFixedGameObjects = new List<GameObject>();
        for (int i = 0; i < trees.Count; i++)
        {
            colliderFixedGameObjects.Add(trees[i].gameObject);
        }

        List<GameObject> filteredGameObjects = new List<GameObject>();
        // Searches the scene at call time. Any tree within 75 units of a Castle or 20 units of a
        // BuildingPart, measured as 3D distance between transform positions, is dropped.
        Castle[] castles = GameObject.FindObjectsOfType<Castle>();
        BuildingPart[] buildingParts = GameObject.FindObjectsOfType<BuildingPart>();
        for (int i = 0; i < colliderFixedGameObjects.Count; i++)
        {
            bool keepTree = true;

            for (int k = 0; k < castles.Length; k++)
            {
                if(Vector3.Distance(colliderFixedGameObjects[i].transform.position, castles[k].transform.position) < 75f)
                {
                    keepTree = false;
                    break;
                }
            }

            if(keepTree)
            {
                for (int k = 0; k < buildingParts.Length; k++)
                {
                    if (Vector3.Distance(colliderFixedGameObjects[i].transform.position, buildingParts[k].transform.position) < 20f)
                    {
                        keepTree = false;
                        break;
                    }
                }
            }

            if(keepTree)
            {
                filteredGameObjects.Add(colliderFixedGameObjects[i]);

                // Outside the editor, each kept tree's direct children are listed too, as separate
                // entries for the combiner.
                if (!isEditor)
                {
                    for (int k = 0; k < colliderFixedGameObjects[i].transform.childCount; k++)
                    {
                        filteredGameObjects.Add(colliderFixedGameObjects[i].transform.GetChild(k).gameObject);
                    }
                }
            }
            else
            {
                // Outside the editor, dropped trees are destroyed. In the editor they remain under
                // plane but are left out of every later step.
                if (!isEditor)
                    Destroy(colliderFixedGameObjects[i]);
            }
        }

        colliderFixedGameObjects = filteredGameObjects;

        //handle physics!!!
        if (isRuntime)
        {
            // At runtime, the kept trees and their children pass through collider combining first
            // and then through object combining.
            DynamicMeshCombiner.combineMeshCollidersComplex(colliderFixedGameObjects.ToArray(), plane);

            DynamicMeshCombiner.combineObjectsComplex(colliderFixedGameObjects.ToArray(), plane, true, false, false, false, false);
        }
        else {
            // When neither flag is set, the list goes only to combineObjects and no collider
            // combining is done.
            if (!isEditor)
            {
                DynamicMeshCombiner.combineObjects(colliderFixedGameObjects.ToArray(), plane, true, false, false, false, false);
            }
            else {
                for (int i = 0; i < colliderFixedGameObjects.Count; i++)
                {
                    // In the editor, only trees that have children take part in this step: their
                    // children are combined, and the combined objects are parented under the tree.
                    if (colliderFixedGameObjects[i].transform.childCount == 0)
                        continue;
                    List<GameObject> gameObjects = new List<GameObject>();
                    for (int k = 0; k < colliderFixedGameObjects[i].transform.childCount; k++)
                    {
                        gameObjects.Add(colliderFixedGameObjects[i].transform.GetChild(k).gameObject);
                    }

                    var combinedObjects =  DynamicMeshCombiner.combineObjects(gameObjects.ToArray(), plane, true, false, false, false, false);

                    for (int k = 0; k < combinedObjects.Length; k++)
                    {
                        combinedObjects[k].transform.SetParent(colliderFixedGameObjects[i].transform);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like createTrees, but spreads stones over sizeX × sizeZ × planeScale, honours the
    /// midpoint flag and never filters near buildings. Every stone is parented under plane. All
    /// stones, and separately those with a Collider, are handed to DynamicMeshCombiner.
    /// </summary>
    public void createSmallStones(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int sizeX, int sizeZ, int combinedMeshSplitLimit = 200, params bool[] midPointTerrain)
    {
        UnityEngine.Random.seed = seed;

        int count = smallStoneAmount;

        List<EnvironmentObject> stoneObjects = new List<EnvironmentObject>();

        if (type != CustomBattleData.CustomTerrainData.TerrainType.Desert && type != CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < environmentObjects.Length; i++)
            {
                if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    stoneObjects.Add(environmentObjects[i]);
                }
            }
        }
        else if (type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            combinedMeshSplitLimit /= 2;

            for (int i = 0; i < redKingdomObjectReplacement.Length; i++)
            {
                if (redKingdomObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    stoneObjects.Add(redKingdomObjectReplacement[i]);
                }
            }
        }
        else {
            combinedMeshSplitLimit /= 2;

            for (int i = 0; i < desertObjectReplacement.Length; i++)
            {
                if (desertObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    stoneObjects.Add(desertObjectReplacement[i]);
                }
            }
        }

        EnvironmentSet set = otherEnvironments.FirstOrDefault(n => n.type == type);

        // Any matching set replaces the stone pool, whatever its tree flags say. customStoneAmount
        // then replaces the count, with no −1 check as trees have.
        if (set != null)
        {
            stoneObjects = new List<EnvironmentObject>();

            for (int i = 0; i < set.objects.Length; i++)
            {
                if (set.objects[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    stoneObjects.Add(set.objects[i]);
                }
            }

            if (set.customStoneAmount)
                count = set.stoneAmount;
        }

        List<CombineInstance> stones = new List<CombineInstance>();
        List<GameObject> onlyNecessary = new List<GameObject>();
        List<GameObject> onlyWithCollider = new List<GameObject>();
        for (int i = 0; i < count; i++)
        {
            EnvironmentObject obj = stoneObjects[UnityEngine.Random.Range(0, stoneObjects.Count)];
            GameObject go = Instantiate(obj.prefab);

            float x = 0;
            float z = 0;

            // Uses the same x and z ranges as grass: 0 to 300 by default, or −150 to 150 with the
            // midpoint flag.
            if (midPointTerrain == null || midPointTerrain.Length == 0)
            {
                x = UnityEngine.Random.Range(0, sizeX * planeScale.x);
                z = UnityEngine.Random.Range(0, sizeZ * planeScale.z);
            }
            else
            {
                if (!midPointTerrain[0])
                {
                    x = UnityEngine.Random.Range(0, sizeX * planeScale.x);
                    z = UnityEngine.Random.Range(0, sizeZ * planeScale.z);
                }
                else
                {
                    x = UnityEngine.Random.Range(-(sizeX * planeScale.x) * 0.5f, sizeX * planeScale.x * 0.5f);
                    z = UnityEngine.Random.Range(-(sizeZ * planeScale.z) * 0.5f, sizeZ * planeScale.z * 0.5f);
                }
            }

            float y = 0;
            // A flat terrain, or a ray that misses, leaves y at 0.
            if (!flat)
            {
                RaycastHit info;
                bool hit = Physics.Raycast(new Vector3(x, 100, z), Vector3.down, out info, 300, LayerMask.GetMask("TerrainPlane"));

                

                if (hit)
                {
                    y = info.point.y;
                }
            }

            // Grassland and RedKingdom raise stones by only half their half-height, so they partly
            // sink into the ground; other types raise them by the full half-height.
            if (type == CustomBattleData.CustomTerrainData.TerrainType.Grassland || type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
            {
                go.transform.position = new Vector3(x, y + go.GetComponent<MeshRenderer>().bounds.extents.y * 0.5f, z);
            }
            else
            {
                go.transform.position = new Vector3(x, y + go.GetComponent<MeshRenderer>().bounds.extents.y, z);
            }

            //adjust so the stones dont stay on top of the floor

            if (type == CustomBattleData.CustomTerrainData.TerrainType.Forest)
            {
                // For Forest and Savanna stones marked differentStone, y becomes 0.3 of the
                // half-height measured from 0, which drops the terrain height found by the
                // raycast.
                if (obj.differentStone)
                {
                    go.transform.position = new Vector3(x, go.GetComponent<MeshRenderer>().bounds.extents.y * 0.3f, z);
                }
            }
            else if (type == CustomBattleData.CustomTerrainData.TerrainType.Savanna)
            {
                if (obj.differentStone)
                {
                    go.transform.position = new Vector3(x, go.GetComponent<MeshRenderer>().bounds.extents.y * 0.3f, z);
                }
            }

            // Keeps the prefab's x and z tilt and randomizes only the yaw.
            go.transform.rotation = Quaternion.Euler(go.transform.rotation.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), go.transform.rotation.eulerAngles.z);
            
            CombineInstance inst = new CombineInstance();
            inst.mesh = go.GetComponent<MeshFilter>().sharedMesh;
            inst.transform = go.transform.localToWorldMatrix;
            stones.Add(inst);
            // onlyNecessary holds every stone; onlyWithCollider holds only stones whose prefab has
            // a Collider.
            onlyNecessary.Add(go);
            if (go.GetComponent<Collider>() != null)
                onlyWithCollider.Add(go);

            go.transform.SetParent(plane.transform);
        }

        // Colliders are combined before the render objects. This call passes true as its last
        // flag, unlike the other combineObjectsComplex and combineObjects calls in this class.
        DynamicMeshCombiner.combineMeshCollidersComplex(onlyWithCollider.ToArray(), plane);

        DynamicMeshCombiner.combineObjectsComplex(onlyNecessary.ToArray(), plane, true, false, false, false, true);
    }
  

}
