/*
 * A ranged rider on an elephant. It takes its target from the elephant's AI, and once its attack
 * timer has run out and that target is closer than attackRange, it fires a projectile with doubled
 * damage. Crossbows fire straight from Update; other weapons set the IsShooting animator flag and
 * fire when OnShoot is called. Flight time comes from Distance_AI's shared curves, and the launch
 * velocity comes from Math3D.trajectoryVelocity.
 */
using UnityEngine;

public class Distance_ElephantRider_AI : ElephantRider_AI {

    [Header("Attack")]
    public float attackInterval;

    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    [Range(0.01f, 1.2f)]
    public float precision;
    public bool crossbow;
    public bool handCannon;
    public bool sling;
    public float attackRange = 30;

    DistanceWeapon weapon;
    float attackTimer;
    Animator animator;


    /// <summary>
    /// Finds the weapon and animator once; Update and Shoot rely on both.
    /// </summary>
    void Start() {
        weapon = gameObject.GetComponentInChildren<DistanceWeapon>();
        animator = gameObject.GetComponent<Animator>();
    }


    void Update() {

        // The timer is reset only in Shoot, and a crossbow has no reload wait here, so it fires as
        // soon as the timer allows.
        if (attackTimer > 0) {
            attackTimer -= Time.deltaTime;
        } else if (elephant != null && elephant.GetComponent<AI>().target != null && Vector3.Distance(elephant.GetComponent<AI>().target.transform.position, gameObject.transform.position) < attackRange) {
            if (!crossbow) {
                animator.SetBool("IsShooting", true);
            } else {
                Shoot();
            }
        }
    }

    void Shoot() {
        if (elephant.GetComponent<AI>().target == null) {
            return;
        }

        attackTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);


        GameObject projectile = Instantiate(weapon.bulletPrefab);

        // Collisions with every collider of the rider and of the elephant are ignored.
        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++) {
            Physics.IgnoreCollision(projectile.GetComponent<Collider>(), cols[i]);
        }
        foreach (Collider col in elephant.GetComponentsInChildren<Collider>()) {
            Physics.IgnoreCollision(projectile.GetComponent<Collider>(), col);
        }

        projectile.layer = LayerMask.NameToLayer("Projectile_Collider");
        projectile.transform.position = weapon.bulletSpawnPosition.transform.TransformPoint(Vector3.zero);
        projectile.transform.LookAt(new Vector3(elephant.GetComponent<AI>().target.transform.position.x, 0, elephant.GetComponent<AI>().target.transform.position.z));
        projectile.transform.Rotate(new Vector3(-90, 0, 0));

        Vector3 targetPos = elephant.GetComponent<AI>().target.transform.position;

        // Doubles the damage on this spawned projectile.
        projectile.GetComponent<Projectile>().damage *= 2;



        targetPos.y += 1.75f;
        calcPrecision(ref targetPos);
        // Each weapon flag picks its own curve; with none set, the bow curve is used.
        float flyTime = 0;
        // The checks run hand cannon, then sling, then crossbow, so with crossbow and sling both
        // set this picks the sling curve, where Distance_AI would pick the crossbow curve.
        if (!crossbow && !handCannon && !sling)
        {
            flyTime = Distance_AI.bowProjectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));
        }
        else if (handCannon) {
            flyTime = Distance_AI.handCannonProjectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));
        }
        else
        if (sling)
        {
            flyTime = Distance_AI.slingProjectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));
        }
        else
        {
             flyTime = Distance_AI.crossbowProjectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));
        }

        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, targetPos, flyTime);

        // Sling shots play the bow sound, and hand cannon wins over crossbow when both are set.
        if (!crossbow && !handCannon)
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, gameObject.transform.position, 1.0f);
        }
        else if (handCannon) {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.HandCannon_Shot, gameObject.transform.position, 1.0f);
        }
        else
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow, gameObject.transform.position, 1.0f);
        }
    }

    /// <summary>
    /// Scatter is ± precision on x and z and ± 2 × precision on y, so precision 0.5 aims anywhere
    /// in a 1 × 2 × 1 box around the point 1.75 above the target.
    /// </summary>
    void calcPrecision(ref Vector3 targetPos) {
        targetPos.x += Random.Range(-precision, precision);
        targetPos.y += Random.Range(-precision * 2.0f, precision * 2.0f);
        targetPos.z += Random.Range(-precision, precision);

    }



    /// <summary>
    /// Does nothing; this rider keeps no reload state.
    /// </summary>
    public void OnReloadingFinished() {
        
    }

    /// <summary>
    /// Clears IsShooting and fires. Shoot returns without resetting the timer if the elephant has
    /// lost its target.
    /// </summary>
    public void OnShoot() {
        animator.SetBool("IsShooting", false);
        Shoot();
    }


}
