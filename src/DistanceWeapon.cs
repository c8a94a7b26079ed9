/*
 * Models a ranged weapon that holds a bullet prefab and a spawn point. Start defers to the base
 * Weapon, and resetWeapon turns the weapon into a loose object driven by physics.
 */
using UnityEngine;

public class DistanceWeapon : Weapon
{
    [Header("Settings")]
    public GameObject bulletSpawnPosition;
    public GameObject bulletPrefab;

    public override void addDamageCooldown(float time)
    {
        ;
    }

    public override void OnCollisionEnter(Collision col)
    {
        ;
    }

    public override void throwWeapon()
    {
        ;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        ;
    }

    public override void resetWeapon()
    {
        // Convex is needed because Unity lets a non-kinematic Rigidbody use only convex
        // MeshColliders. The mesh is taken from the object's MeshFilter.
        if (gameObject.GetComponent<Collider>() == null)
        {
            gameObject.AddComponent<MeshCollider>().sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            gameObject.GetComponent<MeshCollider>().convex = true;
        }
        if (gameObject.GetComponent<Rigidbody>() == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }
        // Clearing the constraints and leaving kinematic mode lets gravity and collisions move and
        // rotate the weapon freely.
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        // Detaching stops the weapon from following its former parent's transform.
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.SetParent(null);
        }
        deactivated = true;
    }
}
