using UnityEngine;

/// <summary>
/// A held or thrown weapon. It deals its damage through collisions only: a held weapon hurts what
/// it touches while its holder is swinging, a thrown one hurts the first thing it hits. Hits on a
/// shield or on another weapon do no damage, and armour on the hit character cuts the damage.
/// </summary>
public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Damage of one hit before armour.
    /// </summary>
    public float damage;

    public WeaponType type;

    /// <summary>
    /// True for cutting weapons (armour lets Armor.cutWeaponMultiplier of the damage through),
    /// false for blunt ones (Armor.hitWeaponMultiplier).
    /// </summary>
    public bool cutEnemy = true;

    /// <summary>
    /// Touching another weapon does not block this one's swing. Set on the fists, which stay in the
    /// hand next to any weapon picked up.
    /// </summary>
    public bool ignoreOtherWeaponHit;

    /// <summary>
    /// Local pose in the hand bone.
    /// </summary>
    public Vector3 defaultHoldPosition;
    public Vector3 defaultHoldRotation;

    /// <summary>
    /// Optional blood effect spawned at the contact point of a damaging hit.
    /// </summary>
    public GameObject bloodParticlePrefab;

    /// <summary>
    /// Set while the weapon lies on the ground (it can be picked up) or is switched off in the
    /// hand; a deactivated weapon deals no melee damage.
    /// </summary>
    [HideInInspector]
    public bool deactivated;

    /// <summary>
    /// Keeps Start from moving the weapon to its hold pose (spears parked on an elephant).
    /// </summary>
    [HideInInspector]
    public bool blockStart;

    /// <summary>
    /// Set while the weapon flies after a throw; it ends with the first hit.
    /// </summary>
    [HideInInspector]
    public bool isThrowing;

    /// <summary>
    /// The character holding the weapon, the one that held or threw it last, and one more that the
    /// throw must not hurt (the thrower's mount).
    /// </summary>
    [HideInInspector]
    public GameObject currentOwner;
    [HideInInspector]
    public GameObject lastOwner;
    [HideInInspector]
    public GameObject secondLastOwner;

    /// <summary>
    /// Seconds left before the weapon can hurt again.
    /// </summary>
    private float damageCooldown;

    /// <summary>
    /// Length of one swing: an AI's damage window lasts one second, so a hit blocks further hits
    /// for that long and a swing hurts only once.
    /// </summary>
    private const float swingCooldown = 1f;

    /// <summary>
    /// Puts a weapon held in a hand at its hold pose and freezes its body there; a weapon without
    /// a parent lies on the ground and can be picked up.
    /// </summary>
    public virtual void Start()
    {
        if (blockStart)
        {
            return;
        }

        if (gameObject.transform.parent != null)
        {
            gameObject.transform.localPosition = defaultHoldPosition;
            gameObject.transform.localRotation = Quaternion.Euler(defaultHoldRotation);
            // Only the constraints are set: throws release them and rely on the body's own
            // gravity for the arc.
            if (gameObject.GetComponent<Rigidbody>() != null)
            {
                gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            }
            currentOwner = gameObject.transform.root.gameObject;
            if (lastOwner == null)
            {
                lastOwner = currentOwner;
            }
        }
        else
        {
            deactivated = true;
        }
    }

    public virtual void Update()
    {
        if (damageCooldown > 0)
        {
            damageCooldown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Blocks damage from this weapon for the given seconds (a longer block already running is
    /// kept).
    /// </summary>
    public virtual void addDamageCooldown(float time)
    {
        if (time > damageCooldown)
        {
            damageCooldown = time;
        }
    }

    /// <summary>
    /// Called by the holder after it has taken the weapon into its hand and set currentOwner.
    /// </summary>
    public void pickedUpWeapon()
    {
        // The weapon now belongs to the new holder alone; earlier holders may be hit with it.
        lastOwner = currentOwner;
        secondLastOwner = null;
        isThrowing = false;
        damageCooldown = 0;
        if (gameObject.GetComponent<Collider>() != null)
        {
            gameObject.GetComponent<Collider>().enabled = true;
        }
    }

    /// <summary>
    /// Called once the weapon has left the hand with its throw force. It flies as a throw until
    /// its first hit; the thrower and its mount are not hurt by it.
    /// </summary>
    public virtual void throwWeapon()
    {
        if (currentOwner != null)
        {
            lastOwner = currentOwner;
        }
        if (lastOwner != null && lastOwner.GetComponent<CharacterMovementController>() != null)
        {
            secondLastOwner = lastOwner.GetComponent<CharacterMovementController>().Animal;
        }
        currentOwner = null;
        isThrowing = true;
        deactivated = false;
    }

    /// <summary>
    /// Drops the weapon: it is unparented and falls freely, then lies on the ground to be picked
    /// up.
    /// </summary>
    public virtual void resetWeapon()
    {
        // A convex MeshCollider from the object's own mesh, as a non-kinematic Rigidbody can't use a
        // concave one.
        if (gameObject.GetComponent<Collider>() == null && gameObject.GetComponent<MeshFilter>() != null)
        {
            gameObject.AddComponent<MeshCollider>().sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            gameObject.GetComponent<MeshCollider>().convex = true;
        }
        if (gameObject.GetComponent<Collider>() != null)
        {
            gameObject.GetComponent<Collider>().enabled = true;
        }
        if (gameObject.GetComponent<Rigidbody>() == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.SetParent(null);
        }
        if (currentOwner != null)
        {
            lastOwner = currentOwner;
        }
        currentOwner = null;
        isThrowing = false;
        deactivated = true;
    }

    /// <summary>
    /// Applies the damage rules to one contact. FreezeOnImpact calls it as well for a thrown spear
    /// that sticks, so a second call for the same contact must not hurt twice.
    /// </summary>
    public virtual void OnCollisionEnter(Collision col)
    {
        if (col == null || col.transform == null)
        {
            return;
        }

        Transform hit = col.transform;
        GameObject hitRoot = hit.root.gameObject;
        bool held = !isThrowing && gameObject.transform.parent != null;

        if (!isThrowing && !held)
        {
            // Lying on the ground or falling after a drop.
            return;
        }

        // Never the own holder, nor (for a throw) the thrower or its mount. A thrown spear that
        // FreezeOnImpact has already stuck into the hit object has that object as its root, so
        // the root is only compared for held weapons.
        if (held && hitRoot == gameObject.transform.root.gameObject)
        {
            return;
        }
        if (hitRoot == currentOwner || (isThrowing && (hitRoot == lastOwner || hitRoot == secondLastOwner)))
        {
            return;
        }

        // Shields and weapons take the blow: no damage, and the swing or the throw ends there.
        bool shieldHit = hit.GetComponentInParent<Shield>() != null || hit.gameObject.tag == "Shield";
        Weapon otherWeapon = hit.GetComponentInParent<Weapon>();
        bool weaponHit = otherWeapon != null;
        if (shieldHit || weaponHit)
        {
            if (isThrowing)
            {
                endThrow();
            }
            // Only a blade that swings too parries; one merely held in the way is passed by.
            else if ((shieldHit || (!ignoreOtherWeaponHit && otherWeapon.swingInProgress(otherWeapon.transform.root.gameObject))) && swingInProgress(gameObject.transform.root.gameObject))
            {
                addDamageCooldown(swingCooldown);
            }
            return;
        }

        HealthComponent health = hitRoot.GetComponent<HealthComponent>();
        if (health == null)
        {
            health = hit.GetComponentInParent<HealthComponent>();
        }

        if (isThrowing)
        {
            // A throw ends at its first hit, whatever it is.
            endThrow();
            if (health != null)
            {
                hurt(health, col);
            }
            return;
        }

        if (health == null || deactivated || damageCooldown > 0)
        {
            return;
        }
        if (!swingInProgress(gameObject.transform.root.gameObject))
        {
            return;
        }
        hurt(health, col);
        addDamageCooldown(swingCooldown);
    }

    /// <summary>
    /// Whether the holder is swinging: an AI's damage window (AI.AttackAllowed, open for one second
    /// after enableDamage); for a holder without AI (the player, riders) its attack animation, the
    /// Animator value IsAttacking that attack() and Horse_AI set and AttackFinished clears. A
    /// ragdolled holder has its Animator switched off and swings no more.
    /// </summary>
    private bool swingInProgress(GameObject holder)
    {
        if (holder == null)
        {
            return false;
        }
        AI ai = holder.GetComponent<AI>();
        if (ai != null)
        {
            return ai.AttackAllowed;
        }
        Animator an = holder.GetComponent<Animator>();
        return an != null && an.enabled && an.GetInteger("IsAttacking") != 0;
    }

    private void endThrow()
    {
        isThrowing = false;
        deactivated = true;
    }

    /// <summary>
    /// Damage reduced by armour worn by the hit character, then blood at the contact point.
    /// </summary>
    private void hurt(HealthComponent health, Collision col)
    {
        float amount = damage;
        if (health.gameObject.GetComponentInChildren<Armor>() != null)
        {
            amount *= cutEnemy ? Armor.cutWeaponMultiplier : Armor.hitWeaponMultiplier;
        }
        health.addDamage(amount);

        if (bloodParticlePrefab != null && col.contacts != null && col.contacts.Length > 0)
        {
            GameObject blood = Instantiate(bloodParticlePrefab, col.contacts[0].point, Quaternion.identity);
            blood.transform.SetParent(col.transform);
            BloodManager.registerBloodParticleSystem(blood);
            Destroy(blood, 10f);
        }
    }
}
