/*
 * Tracks a character's health, starting at maxHealth, with optional regeneration and stacking
 * poison that ticks once a second. addDamage is the way in from other scripts and reports whether
 * the character survived. Reaching zero removes the movement controller, resets any weapon in the
 * children, and builds a ragdoll when body parts exist.
 */
using UnityEngine;

public class HealthComponent : MonoBehaviour {

    private float health;
    public float Health { get { return health; } }
    public float maxHealth;
    public bool refillHealth;
    private AI ai;

    bool aiStartsNull;

    // Poison
    private float poison;
    

    void Start()
    {
        health = maxHealth;
        ai = gameObject.GetComponent<AI>();
        if (ai == null)
        {
            aiStartsNull = true;
        }
    }

    void Update()
    {
        if(refillHealth && health < maxHealth)
        {
            // Regenerates 3 health per second, so half a second adds 1.5.
            health += 3 * Time.deltaTime;
        }


        // aiStartsNull separates objects that never had an AI from those whose AI was destroyed
        // later. Only the latter report a kill, and only once, since the component then removes
        // itself.
        if(ai == null && !aiStartsNull)
        {
            KillNotifier.enemyKilled();
            Destroy(this);
        }
    }

    /// <summary>
    /// <para>Damage this character, return if still alive</para>
    /// </summary>
    /// <param name="amount">Amount of damage</param>
    public bool addDamage(float amount)
    {
        health -= amount;

        if(health <= 0)
        {
            killCharacter();
            return false;
        }
        return true;
    }

    private void addPoisonDamage()
    {
        addDamage(poison);
    }

    public void addPoison(float amount)
    {
        poison += amount;
        // One repeating tick deals the summed poison each second; poisoning again only adds to it.
        if (!IsInvoking("addPoisonDamage"))
            InvokeRepeating("addPoisonDamage", 1, 1);
    }

    private void killCharacter()
    {
        // The dead take no more poison.
        CancelInvoke("addPoisonDamage");
        if (gameObject.GetComponent<CharacterMovementController>() != null)
        {
            Destroy(gameObject.GetComponent<CharacterMovementController>());
        }
        if(gameObject.GetComponent<CharacterBodyParts>() != null)
        {
            if (gameObject.GetComponentInChildren<Weapon>() != null)
            {
                gameObject.GetComponentInChildren<Weapon>().resetWeapon();
            }

            gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
        }
    }
}
