/*
 * Drives a volley siege weapon that is manned by a separately spawned control unit. Start shortens
 * the first countdown, spawns the unit at unitTargetPos, and calls reload to load one frozen,
 * hidden projectile per arrowSpawnPos. Each frame Update pins the unit to its seat, counts
 * shootTimer down and, once it expires with a target more than 5 units away, launches every loaded
 * projectile after its own random delay. It then schedules reload halfway through the new interval
 * and turns the weapon toward the target by yaw only. shootFromPlayer fires the same volley at the
 * player's aim point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hwacha_AI : AI, ISiegeWeapon
{
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;

    [TooltipAttribute("Lower is better")]  public float precision = 2;

    public float rotateSpeed = 3;

    public float reloadSpeed = 7.5f;

    public float shootInterval = 1f;

    /// <summary>
    /// Maps the distance to the target onto a flight time in seconds, for example 20 → 3.5 and 200
    /// → 15, with values between keys interpolated by the curve.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[] { new Keyframe(20, 3.5f), new Keyframe(100, 7.5f), new Keyframe(200, 15) });

    [Header("Other")]
    public Unit controlUnit;
    public GameObject unitTargetPos;
    public GameObject controlUnitPrefab;
    public GameObject[] arrowSpawnPos;

    [Header("Prefabs")]
    public GameObject arrowPrefab;

    /// <summary>
    /// A positive value means the weapon is cooling down; shootFromPlayer checks the same value.
    /// </summary>
    public float shootTimer = 0;
    /// <summary>
    /// Holds the length the current countdown started from.
    /// </summary>
    public float lastShootTimer;

    /// <summary>
    /// Holds one slot per arrowSpawnPos; shoot clears a slot once its projectile is released.
    /// </summary>
    private GameObject[] projectiles;

    [HideInInspector]
    public bool dontSpawnUnit = false, deactivated = false;

    private SceneTimeFix stf;

    // Use this for initialization
    void Start()
    {
        // Projectiles on this layer ignore each other, so arrows of one volley do not collide.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("HwachaProjectile_Collider"), LayerMask.NameToLayer("HwachaProjectile_Collider"));
        //Random Attack Interval
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        // The first volley comes after a tenth of the rolled interval, so 10 ± 2 gives 0.8 to 1.2
        // s.
        shootTimer *= 0.1f;
        lastShootTimer = shootTimer;

        // With dontSpawnUnit set, controlUnit must be assigned from outside, or Update stops at
        // its null check.
        if (!dontSpawnUnit)
        {
            controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();
        }
        // No projectiles are loaded in the custom battle editor, and Update returns before firing
        // there.
        if(!SceneTimeFix.IsCustomBattleEditor)
            reload();

        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        // While deactivated, the countdown and the seat tracking still run, but there is no aiming
        // or firing.
        if (deactivated)
        {
            if (shootTimer > 0)
                shootTimer -= Time.deltaTime;
            if(controlUnit != null)
            {
                controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
                controlUnit.transform.rotation = unitTargetPos.transform.rotation;
            }
            return;
        }
        // While the control unit is missing, the weapon's own Unit is removed and nothing else
        // runs.
        if (controlUnit == null)
        {
            if (gameObject.GetComponent<Unit>() != null)
                Destroy(gameObject.GetComponent<Unit>());
            return;
        }
        controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
        controlUnit.transform.rotation = unitTargetPos.transform.rotation;

        if (SceneTimeFix.IsCustomBattleEditor)
            return;

        if (shootTimer > 0)
        {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && Vector3.Distance(this.gameObject.transform.position, target.transform.position) > 5)
        {
            //Random Attack Interval
            shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
            lastShootTimer = shootTimer;
            // Each projectile waits its own random delay between 0 and shootInterval, with the
            // target position captured now.
            for(int i = 0; i < projectiles.Length; i++)
            {
                StartCoroutine(delayedShootCall(Random.Range(0, shootInterval), i, target.transform.position));
            }
            // With an interval of 8, reload runs after 4 s; it destroys and replaces every slot
            // still holding an unfired projectile at that moment.
            Invoke("reload", shootTimer / 2);
        }

        if (target != null)
        {
            Quaternion lookDestination = Quaternion.LookRotation(target.transform.position - gameObject.transform.position);
            gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, lookDestination, Time.deltaTime * rotateSpeed);

            // Keeping only the yaw stops the weapon from tilting toward targets above or below it.
            gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
        }
    }

    private void reload()
    {
        if (projectiles != null)
        {
            foreach (var proj in projectiles)
            {
                if (proj != null)
                    Destroy(proj);
            }
        }
        projectiles = new GameObject[arrowSpawnPos.Length];

        for (int i = 0; i < arrowSpawnPos.Length; i++)
        {
            projectiles[i] = Instantiate(arrowPrefab);
            //Hier die Pfeile unsichtbar machen / deaktivieren
            projectiles[i].layer = LayerMask.NameToLayer("HwachaProjectile_Collider");

            // Frozen, kinematic and without gravity, the arrow sits in its rack until shoot
            // releases it.
            projectiles[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            projectiles[i].GetComponent<Rigidbody>().isKinematic = true;
            projectiles[i].GetComponent<Rigidbody>().useGravity = false;
            // Ignoring the collider on the first child keeps the arrow from hitting the weapon's
            // own body.
            Physics.IgnoreCollision(projectiles[i].GetComponent<Collider>(), gameObject.transform.GetChild(0).GetComponent<Collider>());
            projectiles[i].transform.GetComponent<Projectile>().deactivated = true;
            // Parenting to the spawn point's parent makes the rack arrows move and turn with the
            // weapon.
            projectiles[i].transform.SetParent(arrowSpawnPos[i].transform.parent);
            projectiles[i].transform.localPosition = arrowSpawnPos[i].transform.localPosition;
            projectiles[i].transform.localRotation = Quaternion.Euler(0, 0, 0);

            //Projektil und Kind ausschalten
            foreach (Transform child in projectiles[i].GetComponentsInChildren<Transform>())
            {
                // GetComponentsInChildren also returns the root, so this check keeps the root
                // active and hides only its children.
                if (projectiles[i] != child.gameObject)
                    child.gameObject.SetActive(false);
            }
        }
    }

    private void shoot(int projectileIndex, Vector3 targetPos)
    {
        //Projektil und Kind anschalten und zum Schuss fertig machen
        projectiles[projectileIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        projectiles[projectileIndex].GetComponent<Rigidbody>().isKinematic = false;
        projectiles[projectileIndex].GetComponent<Rigidbody>().useGravity = true;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().deactivated = false;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().stopParticleSystem = true;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().fastDestroy = true;
        projectiles[projectileIndex].transform.SetParent(null);
        Vector3 projectileTargetPos = modifyAccuracy(targetPos);
        // The distance is measured to the jittered point, so the curve sets the flight time the
        // trajectory is solved for.
        float flyTime = projectileFlyTime.Evaluate(Vector3.Distance(projectiles[projectileIndex].transform.position, projectileTargetPos));
        projectiles[projectileIndex].GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectiles[projectileIndex].transform.position, projectileTargetPos, flyTime);
        // Passing true includes the children that reload deactivated.
        foreach (Transform child in projectiles[projectileIndex].GetComponentsInChildren<Transform>(true))
        {
            if (projectiles[projectileIndex] != child.gameObject)
                child.gameObject.SetActive(true);
        }

        // Clearing the slot keeps a later reload from destroying the arrow in flight.
        projectiles[projectileIndex] = null;

        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Hwacha_Shot, gameObject.transform.position, 1f);
    }

    //only for player!
    public void shootFromPlayer()
    {
        // The player cannot fire during the cooldown set by the previous volley.
        if (shootTimer > 0)
            return;
        Vector3 targetPos = FindObjectOfType<CharacterMovementController>().targetPoint.transform.position;
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;
        for (int i = 0; i < projectiles.Length; i++)
        {
            StartCoroutine(delayedShootCall(Random.Range(0, shootInterval), i, targetPos));
        }
        Invoke("reload", shootTimer / 2);
    }

    private Vector3 modifyAccuracy(Vector3 source)
    {
        // Each axis moves by up to ±precision, so precision 2 places the aim inside a 4-unit cube
        // around the target.
        return new Vector3(source.x + Random.Range(-precision, precision), source.y + Random.Range(-precision, precision), source.z + Random.Range(-precision, precision));
    }

    private IEnumerator delayedShootCall(float time, int index, Vector3 targetPos)
    {
        // targetPos was copied when the coroutine was scheduled, so delayed shots aim where the
        // target was at that time.
        yield return new WaitForSeconds(time);
        shoot(index, targetPos);
    }

    /// <summary>
    /// Left empty because firing is driven by Update's own timer, not by the base AI attack check.
    /// </summary>
    public override void OnAttackPossible()
    {

    }

    public GameObject getControlUnit()
    {
        return controlUnit != null ? controlUnit.gameObject : null;
    }
}
