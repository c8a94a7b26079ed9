/*
 * A ranged soldier, on foot or mounted. When its attack timer has run out and the target is
 * farther than minAttackDistance but within attackDistance, it fires a projectile whose launch
 * velocity comes from a distance-based flight-time curve chosen by its weapon flags. Crossbows
 * fire straight from Update and then wait for OnReloadingFinished. Other weapons set the
 * IsShooting animator flag and fire when OnShoot is called. On a platform the base AI's Update is
 * skipped.
 */
using UnityEngine;
using System.Linq;

public class Distance_AI : AI {

    [Header("Attack")]
    public float attackInterval;

    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    [Range(0.01f, 1.2f)]
    public float precision;

    /// <summary>
    /// Flight times in seconds by distance for each weapon: over 30 units a bow shot lasts 0.65 s
    /// and a crossbow shot 0.325 s.
    /// </summary>
    public static AnimationCurve bowProjectileFlyTime = new AnimationCurve(new Keyframe(1, 0.1f), new Keyframe(10, 0.3f), new Keyframe(20, 0.5f), new Keyframe(30, 0.65f), new Keyframe(60, 1f));
    public static AnimationCurve crossbowProjectileFlyTime = new AnimationCurve(new Keyframe(1, 0.05f), new Keyframe(10, 0.15f), new Keyframe(20, 0.25f), new Keyframe(30, 0.325f), new Keyframe(60, 0.5f), new Keyframe(200f, 1f));
    public static AnimationCurve slingProjectileFlyTime = new AnimationCurve(new Keyframe(1, 0.05f), new Keyframe(10, 0.15f), new Keyframe(20, 0.25f), new Keyframe(30, 0.325f), new Keyframe(60, 0.5f));
    public static AnimationCurve handCannonProjectileFlyTime = new AnimationCurve(new Keyframe(1, 0.025f), new Keyframe(10, 0.075f), new Keyframe(20, 0.125f), new Keyframe(30, 0.15f), new Keyframe(60, 0.25f));




    AnimationCurve projectilFlyTime;
    DistanceWeapon weapon;
    float attackTimer;
    bool reloaded = true;

    public bool crossbow;
    public bool sling;
    public bool handCannon;


    [HideInInspector]
    public GameObject animal;


    void Awake() {
        // The first shot comes after 30% of attackInterval, for example 1.5 s for an interval of
        // 5.
        attackTimer = attackInterval * 0.3f;
    }


    void Start() {

        weapon = gameObject.GetComponentInChildren<DistanceWeapon>();

        // With no flag set the bow curve is used; with several set, crossbow wins over sling and
        // sling wins over hand cannon.
        if (!crossbow && !sling && !handCannon) {
            projectilFlyTime = bowProjectileFlyTime;
        } else if (crossbow) {
            projectilFlyTime = crossbowProjectileFlyTime;
        }
        else if (sling)
        {
            projectilFlyTime = slingProjectileFlyTime;
        }
        else if (handCannon)
        {
            projectilFlyTime = handCannonProjectileFlyTime;
        }
        base.Start();

        // Keeps attackDistance above followDistance: follow 10 with attack 8 becomes attack 10.5.
        if (attackDistance <= followDistance) {
            attackDistance = followDistance + 0.5f;
        }
    }


    public void setupLowLevelMode() {
        ignoreCharacterController = true;
        Destroy(gameObject.GetComponent<CharacterController>());
    }


    void Update() {


        // The timer is reset only in Shoot, so a non-crossbow unit keeps setting IsShooting each
        // frame until OnShoot runs, and a crossbow that is not reloaded just waits.
        if (attackTimer > 0) {
            attackTimer -= Time.deltaTime;
        } else if (target != null && Vector3.Distance(target.transform.position, gameObject.transform.position) <= attackDistance && Vector3.Distance(target.transform.position, gameObject.transform.position) > minAttackDistance) {

            if (crossbow) {
                if (reloaded) {
                    Shoot();
                }
            } else {

                animator.SetBool("IsShooting", true);
            }
        }



        if (!isOnPlatform) {
            base.Update();
        }
    }

    void Shoot() {
        if (target == null) {
            return;
        }

        attackTimer = Random.Range(attackInterval - randomAttackInterval, attackInterval + randomAttackInterval);


        GameObject projectile = Instantiate(weapon.bulletPrefab);

        // The projectile ignores every collider of the shooter, of its animal when mounted, and
        // its CharacterController.
        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

        if (animal != null) {
            cols = cols.Concat(animal.GetComponentsInChildren<Collider>()).ToArray();
        }

        for (int i = 0; i < cols.Length; i++) {
            Physics.IgnoreCollision(projectile.GetComponent<Collider>(), cols[i]);
        }

        if (characterController != null) {
            Physics.IgnoreCollision(projectile.GetComponent<Collider>(), characterController);
        }

        projectile.layer = LayerMask.NameToLayer("Projectile_Collider");
        projectile.transform.position = weapon.bulletSpawnPosition.transform.TransformPoint(Vector3.zero);
        projectile.transform.LookAt(new Vector3(target.transform.position.x, 0, target.transform.position.z));
        projectile.transform.Rotate(new Vector3(-90, 0, 0));
        Vector3 targetPos = target.transform.position;
        // The aim point starts 1.75 units above the target's position before scatter is added.
        targetPos.y += 1.75f;


        calcPrecision(ref targetPos);



       float flyTime = projectilFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));
        
        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, targetPos, flyTime);

        if (!crossbow && !handCannon && !sling) {
            // A bow arrow stops rotating at 80% of its flight, for example 0.52 s into a 0.65 s
            // flight.
            projectile.GetComponent<Projectile>().Invoke("stopRotating", flyTime * 0.8f);
        }

        // Only a shooter on foot enters reloading; with an animal set, reloaded stays true and a
        // crossbow fires whenever the timer allows.
        if (animal == null) {
            animator.SetBool("IsReloading", true);
            reloaded = false;
        }


        // Sling shots fall through to the bow sound.
        if (crossbow) {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow, gameObject.transform.position, 1.0f);
        } else if (handCannon) {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.HandCannon_Shot, gameObject.transform.position, 1.0f);
        }
        else {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, gameObject.transform.position, 1.0f);


        }
    }

    /// <summary>
    /// Horizontal scatter is ± precision. Vertical scatter runs from −2 × precision up to a fixed
    /// +1.5, so precision 0.5 gives −1 to +1.5, an aim 0.75 to 3.25 above the target's position.
    /// </summary>
    void calcPrecision(ref Vector3 targetPos) {
        targetPos.x += Random.Range(-precision, precision);
        targetPos.y += Random.Range(-precision * 2.0f, 1.5f);
        targetPos.z += Random.Range(-precision, precision);

    }



    /// <summary>
    /// Lets the crossbow branch in Update fire again.
    /// </summary>
    public void OnReloadingFinished() {
        animator.SetBool("IsReloading", false);
        reloaded = true;
    }

    /// <summary>
    /// Completes the IsShooting cycle started in Update. If the target is gone, Shoot returns
    /// without resetting the timer.
    /// </summary>
    public void OnShoot() {
        animator.SetBool("IsShooting", false);
        Shoot();

    }


    public override void OnAttackPossible() {
    }
}
