/*
 * Throws grenades or projectiles held in the right hand. OnAttackPossible schedules attack after
 * attackDelay, restarts the cooldown and plays the throw animation. attack releases the held
 * object on a ballistic velocity, and reload later puts a new one in the hand.
 */
using UnityEngine;

public class GrenadeThrower_AI : AI {
    public GameObject grenadePrefab;
    public Vector3 grenadeHoldPosition;
    public GameObject rightHandEnd;
    public float randomIntervalVariation;

    [Header("Attack")]
    public float attackInterval = 0.3f;
    public float attackDelay = 0.1f;

    float attackTimer = 0;

    Animator an;

    GameObject grenade;

    // Use this for initialization
    void Start () {
        an = gameObject.GetComponent<Animator>();
        base.Start();
        reload();
    }

    // Update is called once per frame
    void Update () {
        if (attackTimer > 0) attackTimer -= Time.deltaTime;
        base.Update();
    }

    public override void OnAttackPossible() {
        if (attackTimer > 0) return;
        if (grenade == null) return;
        Invoke("attack", attackDelay);
        // With attackInterval 0.3 and a variation of 0.1, the next throw waits between 0.2 and 0.4
        // seconds.
        attackTimer = attackInterval + UnityEngine.Random.Range(-randomIntervalVariation, randomIntervalVariation);
        an.SetInteger("IsAttacking", 1);
        Invoke("resetAttackAnimation", attackDelay + 0.2f);
    }

    void attack() {
        grenade.transform.SetParent(null);
        grenade.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        Vector3 targetPos = target.transform.position;
        // The aim point lies between 1.4 and 2.8 units above the target's position.
        targetPos.y += 1.5f + UnityEngine.Random.Range(-0.1f, 1.3f);
        if (grenade.GetComponent<Grenade>() != null) {
            grenade.GetComponent<Grenade>().deactivated = false;
            // Grenade components launch with 0.75 as the last argument, while other Projectile
            // components launch with 0.5.
            grenade.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(grenade.transform.position, targetPos, 0.75f);
        } else if (grenade.GetComponent<Projectile>() != null) {
            grenade.GetComponent<Projectile>().deactivated = false;
            grenade.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(grenade.transform.position, targetPos, 0.5f);
        }
        // By this point attackTimer has already run down by about attackDelay. For example, 0.3 -
        // 0.1 leaves 0.2, so the new grenade appears after 0.1 seconds.
        Invoke("reload", attackTimer * 0.5f);
    }

    void reload() {
        grenade = Instantiate<GameObject>(grenadePrefab);
        grenade.transform.SetParent(rightHandEnd.transform);
        grenade.transform.localPosition = grenadeHoldPosition;
        // The frozen constraints hold the object in the hand until attack clears them.
        grenade.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
        // This keeps the held object from colliding with the thrower's own colliders.
        foreach (Collider c in gameObject.GetComponentsInChildren<Collider>()) Physics.IgnoreCollision(grenade.GetComponent<Collider>(), c);
    }

    void resetAttackAnimation() {
        an.SetInteger("IsAttacking", 0);
    }
}
