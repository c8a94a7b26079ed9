/*
 * Dresses an arena scene at startup and then keeps feeding it enemy units. Start loads the
 * arena-allowed red units into unitPrefabs. It then scatters fan figures over the vertices of one
 * mesh and hands off to placeDecoration and placeConfetti, which both draw points from a second
 * mesh. Each frame, Update runs a countdown that spawns a random unit at a random spawn point
 * while fewer than 15 red units exist, and the interval shortens with each spawn. A point is
 * removed from its list once used, so within one pass no vertex gets a second object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Arena : MonoBehaviour
{
    [Header("Fans")]
    public GameObject arenaObject;
    public int characterFanAmount;
    public Material[] characterFanMaterials;
    public GameObject[] characterFanPrefabs;
    public MeshFilter possibleUnitPointsMeshFilter;

    [Header("Decoration")]
    public int flagAmount;
    public Material[] flagMaterials;
    public GameObject[] flagPrefabs;
    public MeshFilter possibleFlagPointsMeshFilter;

    [Header("Other")]
    public GameObject confetti_red;
    public GameObject confetti_blue;

    [Header("Unit Spawn")]
    public GameObject[] spawnPoints;
    public GameObject[] unitPrefabs;
    private int lastSpawnPoint;
    private float spawnTimer;
    public int confettiAmount = 50;

    private float currentSpawnRate = 3.0f;

    private const bool highPerformanceMode = false;
    private const bool noLODGroup = false;

    private UnitManager unitManager;

    void Start()
    {
        FindObjectOfType<UnitManager>().StartWork();

        // Whatever unitPrefabs held from the Inspector is replaced by the prefabs of red units
        // whose allowInArena flag is set; if none qualify, the array is empty.
        var allEnemies = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").getRedUnits();
        var enemies = allEnemies.Where(n => n.allowInArena == true).ToArray();
        unitPrefabs = new GameObject[enemies.Length];
        for (int i = 0; i < unitPrefabs.Length; i++)
        {
            unitPrefabs[i] = enemies[i].prefab;
        }

        Mesh unitMesh = possibleUnitPointsMeshFilter.mesh;
        List<Vector3> possibleUnitPoints = new List<Vector3>();

        for (int i = 0; i < unitMesh.vertices.Length; i++)
        {
            possibleUnitPoints.Add(possibleUnitPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(unitMesh.vertices[i]));
        }

        //color
        for (int i = 0; i < characterFanAmount; i++)
        {
            // Once every vertex has been used, the remaining iterations do nothing, so at most one
            // fan lands on each vertex whatever characterFanAmount says.
            if (possibleUnitPoints.Count > 0)
            {
                int randomMeshIndex = Random.Range(0, possibleUnitPoints.Count);
                Vector3 spawnPosition = possibleUnitPoints[randomMeshIndex];
                spawnPosition.x += Random.Range(-0.2f, 0.2f);
                spawnPosition.z += Random.Range(-0.2f, 0.2f);

                GameObject part = Instantiate(characterFanPrefabs[Random.Range(0, characterFanPrefabs.Length)], spawnPosition, Quaternion.identity);
                possibleUnitPoints.RemoveAt(randomMeshIndex);

                part.transform.LookAt(gameObject.transform.position);
                // LookAt turns the fan towards this arena object; the rotation is then rebuilt
                // with a fixed -90 pitch and a 90 degree yaw offset, keeping only the heading.
                part.transform.rotation = Quaternion.Euler(-90, part.transform.rotation.eulerAngles.y + 90, part.transform.rotation.eulerAngles.z);
                part.GetComponent<MeshRenderer>().sharedMaterial = characterFanMaterials[Random.Range(0, characterFanMaterials.Length)];

                if (part.GetComponent<Animation>() != null)
                {
                    // Animated fans are wrapped in an empty parent at the same spot, so clips that
                    // drive local position play relative to the spawn point rather than the world
                    // origin.
                    GameObject animParent = new GameObject(part.name);
                    animParent.transform.position = part.transform.position;

                    part.transform.SetParent(animParent.transform);
                    part.GetComponent<Animation>().enabled = true;

                }
                else
                {
                    part.AddComponent<CharacterFanAnimation>();
                }

                // Every renderer in the fan, the root included, gets the material picked above, so
                // a multi-part fan shows one color.
                foreach (var item in part.GetComponentsInChildren<MeshRenderer>())
                {
                    item.sharedMaterial = part.GetComponent<Renderer>().sharedMaterial;
                }


            }

        }
        unitManager = FindObjectOfType<UnitManager>();

        placeDecoration();
        placeConfetti();
    }

    private void placeDecoration()
    {


        Mesh flagMesh = possibleFlagPointsMeshFilter.mesh;
        List<Vector3> possibleFlagPoints = new List<Vector3>();


        for (int i = 0; i < flagMesh.vertices.Length; i++)
        {
            possibleFlagPoints.Add(possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagMesh.vertices[i]));
        }

        for (int i = 0; i < flagAmount; i++)
        {
            if (possibleFlagPoints.Count > 0)
            {
                int randomVertex = Random.Range(0, possibleFlagPoints.Count);
                GameObject part = Instantiate(flagPrefabs[Random.Range(0, flagPrefabs.Length)], possibleFlagPoints[randomVertex], Quaternion.identity);

                possibleFlagPoints.RemoveAt(randomVertex);

                Vector3 pos = part.transform.position;
                // Flags sit 4 units above their vertex at a random heading, rolled 90 degrees
                // about z; the material goes on the first child, so each flag prefab needs a child
                // with a Renderer.
                pos.y += 4.0f;
                part.transform.position = pos;
                part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x, Random.Range(0f, 360f), part.transform.rotation.eulerAngles.z + 90);
                part.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = flagMaterials[Random.Range(0, flagMaterials.Length)];



            }

        }



    }

    private void placeConfetti()
    {

        Mesh flagMesh = possibleFlagPointsMeshFilter.mesh;
        List<Vector3> possibleFlagPoints = new List<Vector3>();


        for (int i = 0; i < flagMesh.vertices.Length; i++)
        {
            // Only vertices whose world height is below 40 are eligible for confetti.
            if (possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagMesh.vertices[i]).y < 40.0f)
            {
                possibleFlagPoints.Add(possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagMesh.vertices[i]));
            }
        }

        for (int i = 0; i < confettiAmount; i++)
        {
            // Each pass takes its point off the list, so it stops once no point is left.
            if (possibleFlagPoints.Count == 0)
            {
                break;
            }

            int randomVertex = Random.Range(0, possibleFlagPoints.Count);
            // Red and blue are picked with roughly even odds, and the -90 x rotation turns the
            // emitter's local forward axis straight up.
            GameObject part = Instantiate(Random.value >= 0.5f ? confetti_blue : confetti_red,
                possibleFlagPoints[randomVertex], Quaternion.Euler(-90, 0, 0));

            possibleFlagPoints.RemoveAt(randomVertex);
            part.GetComponent<ParticleSystem>().playOnAwake = false;
            part.GetComponent<ParticleSystem>().loop = false;
            RandomParticleInvoker invoker = part.AddComponent<RandomParticleInvoker>();
            invoker.Init(5, 30);
        }
    }

    private void Update()
    {
        spawnUpdate();
    }

    private void spawnUpdate()
    {
        // Spawning pauses while 15 or more red units are counted, and the timer does not run down
        // during the pause.
        if (unitManager.redUnitsAmount < 15)
        {
            spawnTimer -= Time.deltaTime;
            if (spawnTimer <= 0)
            {
                // The timer restarts at the current rate, and the rate then shrinks by this
                // frame's deltaTime while above 0.75. At 60 fps, about 0.0167 s a frame, it falls
                // from 3.0 to about 0.75 after roughly 135 spawns. spawnTimer starts at 0, so the
                // first unit appears on the first eligible frame.
                spawnTimer = currentSpawnRate;
                if (currentSpawnRate > 0.75f)
                {
                    currentSpawnRate -= Time.deltaTime;
                }
                spawn();
            }
        }
    }

    private void spawn()
    {
        int randomSpawnPoint = Random.Range(0, spawnPoints.Length);

        // With more than one spawn point, the draw repeats until it differs from the previous one;
        // lastSpawnPoint starts at 0, so with several points the first unit never uses index 0.
        while (spawnPoints.Length > 1 && randomSpawnPoint == lastSpawnPoint)
        {
            randomSpawnPoint = Random.Range(0, spawnPoints.Length);
        }

        lastSpawnPoint = randomSpawnPoint;

        GameObject unit = Instantiate(unitPrefabs[Random.Range(0, unitPrefabs.Length)], spawnPoints[randomSpawnPoint].transform.TransformPoint(Vector3.zero), Quaternion.identity);


        unit.GetComponent<AI>().followDistance = 200;
    }
}
