using UnityEngine;

/// <summary>
/// Controls the behaviour of projectiles.
/// </summary>
public class Projectile : MonoBehaviour {
    public enum ProjectileType
    {
        Crossbow, Bow, Stone
    }
    /// <summary>
    /// The damage done of one hit. 
    /// </summary>
    public float damage;

    /// <summary>
    /// The type of this projectile like bow, crossbow or stone.
    /// </summary>
    public ProjectileType type;

    /// <summary>
    /// Disables freezing of the projectile
    /// <remarks>this will disable the removal of rigidbody and collider</remarks>
    /// </summary>
    public bool dontFreeze;
    public bool directDestroyOnImpact = false;

    /// <summary>
    /// when set to true the projectile will rotate to the direction of its velocity
    /// </summary>
    public bool rotateToVelocity = true;
    /// <summary>
    /// This will be set once the projectile hit something.
    /// </summary>
    [HideInInspector]
    public bool deactivated;
    /// <summary>
    /// If set to true the particle system will be stoped after impacting with anything.
    /// </summary>
    [HideInInspector]
    public bool stopParticleSystem;
    /// <summary>
    /// Shortens the delay before the projectile gets destroyed after impact.
    /// </summary>
    [HideInInspector]
    public bool fastDestroy;
    /// <summary>
    /// Enables creating fire on hit
    /// </summary>
    public bool createFire = false;
    /// <summary>
    /// The chance of creating fire on hit
    /// </summary>
    [Range(0,1)]
    public float fireChance = 0.3f;
    /// <summary>
    /// The poison damage done of one hit
    /// </summary>
    public float poisonDamage;

   
    /// <summary>
    /// Centre of mass is set to the collider's bounds centre, turned into the local space Unity
    /// reads it in.
    /// </summary>
    void Start()
    {
        //set mass center
        gameObject.GetComponent<Rigidbody>().centerOfMass = gameObject.transform.InverseTransformPoint(gameObject.GetComponent<Collider>().bounds.center);
    }
    /// <summary>
    /// Rotates the projectile to face the direction of its velocity.
    /// </summary>
    void Update()
    {
        if (rotateToVelocity && !deactivated )
        {
            Vector3 velocity = gameObject.GetComponent<Rigidbody>().velocity;
            // A zero velocity gives LookRotation a zero vector, which Unity reports and treats as
            // identity.
            gameObject.transform.rotation = Quaternion.LookRotation(velocity);
            // The model's long axis is its local up, so it is tipped by -90 degrees to point along
            // the velocity.
            gameObject.transform.Rotate(new Vector3(-90, 0, 0));
        }
	}

    void stopRotating()
    {
        rotateToVelocity = false;
    }

    /// <summary>
    /// Called on collision of attached collider.
    /// </summary>
    /// <param name="col"></param>
    public void OnCollisionEnter(Collision col)
    {
        // Only the first collision counts; later contacts before the component is removed are
        // ignored.
        if (deactivated)
        {
            return;
        }
        deactivated = true;

        if (stopParticleSystem && gameObject.GetComponentInChildren<ParticleSystem>() != null)
        {
            gameObject.GetComponentInChildren<ParticleSystem>().Stop();
        }

        if (!dontFreeze)
        {
            //stop movement
            gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            gameObject.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;//to stop simulating collision detection
            //attach to collision object
            gameObject.transform.SetParent(col.transform);
            //remove collider
            gameObject.GetComponent<Collider>().enabled = false;
            Destroy(gameObject.GetComponent<Rigidbody>());
        }
        // True means the hit object is not a weapon; hits on a weapon or its direct child count
        // like shield blocks.
        bool notWeapon = true;
        if (col.transform.GetComponent<Weapon>() != null)
        {
            notWeapon = false;
        }
        
        if (col.transform.parent != null && col.transform.parent.GetComponent<Weapon>() != null)
        {
            notWeapon = false;
        }

        if (col.transform.GetComponent<Shield>() == null && notWeapon)
        {
            //play sound
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.ArrowImpact, col.contacts[0].point, 1f);
            if (col.transform.root != null)
            {
                if (col.transform.root.GetComponent<HealthComponent>() != null)
                {
                    col.transform.root.GetComponent<HealthComponent>().addDamage(damage);
                    // Poison is applied only together with direct damage on a health holder.
                    if (poisonDamage != 0)
                    {
                        col.transform.root.GetComponent<HealthComponent>().addPoison(poisonDamage);
                    }
                }
                if (col.transform.root.GetComponent<Tower>() != null)
                {
                    col.transform.root.GetComponent<Tower>().addDamage(damage);
                }
                if (col.transform.root.GetComponent<CastleChunk>() != null)
                {
                    col.transform.root.GetComponent<CastleChunk>().addDamage(damage);
                }
                if (col.transform.root.GetComponent<Castle>() != null)
                {
                    col.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, damage);
                }
            }
        }
        else
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Shield_Arrow, col.contacts[0].point, 1f);
        }
        if (gameObject.GetComponentInChildren<TrailRenderer>() != null)
        {
            gameObject.GetComponentInChildren<TrailRenderer>().enabled = false;
        }
        //destroy projectile
        if (!fastDestroy)
        {
            // Stuck projectiles stay visible for 10 to 15 seconds, or 1 to 1.5 with fastDestroy.
            Destroy(this.gameObject, Random.Range(10f, 15f));
        }
        else
        {
            Destroy(this.gameObject, Random.Range(1f, 1.5f));
        }
        // Immediate destruction overrides the delayed one queued above.
        if(directDestroyOnImpact)
        {
            Destroy(this.gameObject);
        }
        // The script is removed so the stuck projectile stops updating and reacting.
        Destroy(this);
    }

}
