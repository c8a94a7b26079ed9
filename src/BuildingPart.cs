/*
 * Links a placed building piece to its neighbours and shows only the colliders on its open sides.
 * Each entry in colliders marks one side. BuildUpdate searches every BuildingPart in the scene for
 * a piece near that side and stores it in the matching slot of parts. It then calls showColliders,
 * which disables the colliders whose side is taken. Start must run first because it sizes parts to
 * match colliders; in a custom battle it also destroys the children on the BuildingCollider layer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BuildingPart : MonoBehaviour
{
    public enum Direction
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Down = 3,
        Front = 4,
        Back = 5
    }

    [Header("Collider")]
    public Collider[] colliders;
    [HideInInspector]
    public GameObject[] parts;
    public bool widePart;

    void Start()
    {
        parts = new GameObject[colliders.Length];

        if (SceneTimeFix.IsCustomBattleRuntime)
        {
            destroyBuildingColliders();
        }
    }

    public void BuildUpdate()
    {
        BuildingPart[] allParts = FindObjectsOfType<BuildingPart>();

        // Neighbours are cleared first so that a piece found by an earlier call is not kept after
        // pieces have moved.
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i] = null;
        }

        for (int i = 0; i < parts.Length; i++)
        {
            //1
            if (parts[i] == null)
            {
                Vector3 colliderPosition = colliders[i].transform.TransformPoint(Vector3.zero);
                // Probes are taken at this piece's height, and Vector3.Distance also counts the
                // candidate's height, so pieces more than 1 unit up or down never match.
                colliderPosition.y = gameObject.transform.position.y;
                for (int j = 0; j < allParts.Length; j++)
                {
                    if (allParts[j].gameObject != gameObject && Vector3.Distance(colliderPosition, allParts[j].transform.position) < 1.0f)
                    {
                        parts[i] = allParts[j].gameObject;
                        break;
                    }
                }
            }

            //2
            if (parts[i] == null)
            {
                // Fallback probes reach past the collider along the centre-to-collider line. With
                // the centre at (0,0,0) and a collider at (1,0,0), this probe is (1.5,0,0) and the
                // next is (1.25,0,0), which catches neighbours whose pivot lies further out.
                Vector3 otherPosition = colliders[i].transform.TransformPoint(Vector3.zero) + (colliders[i].transform.TransformPoint(Vector3.zero) - gameObject.transform.position) * 0.5f;
                otherPosition.y = gameObject.transform.position.y;

                for (int j = 0; j < allParts.Length; j++)
                {
                    if (allParts[j].gameObject != gameObject && Vector3.Distance(otherPosition, allParts[j].transform.position) < 1.0f)
                    {
                        parts[i] = allParts[j].gameObject;
                        break;
                    }
                }

            }

            //3
            if (parts[i] == null)
            {
                Vector3 otherPosition = colliders[i].transform.TransformPoint(Vector3.zero) + (colliders[i].transform.TransformPoint(Vector3.zero) - gameObject.transform.position) * 0.25f;
                otherPosition.y = gameObject.transform.position.y;

                for (int j = 0; j < allParts.Length; j++)
                {
                    if (allParts[j].gameObject != gameObject && Vector3.Distance(otherPosition, allParts[j].transform.position) < 1.0f)
                    {
                        parts[i] = allParts[j].gameObject;
                        break;
                    }
                }

            }

        }
        showColliders();
    }

    public void showColliders()
    {
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] != null)
            {
                colliders[i].gameObject.SetActive(false);
            }
            else
            {
                colliders[i].gameObject.SetActive(true);
            }
        }
    }

    public void hideColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].gameObject.SetActive(false);
        }

    }

    private void destroyBuildingColliders()
    {
        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            if (col.gameObject.layer == LayerMask.NameToLayer("BuildingCollider"))
            {
                Destroy(col.gameObject);
            }
        }
    }

}
