/*
 * Runs a mortar that is manned by a spawned control unit and fires one projectile per interval.
 * Update keeps the unit on its seat, counts shootTimer down, and fires once the target lies
 * between minAttackDistance and attackDistance. While deactivated, only the countdown, the seat
 * tracking and a fall until grounded run. shootFromPlayer fires at the player's aim point instead,
 * chosen by passing any argument to shoot.
 */
using UnityEngine;

public class Mortar_AI : AI, ISiegeWeapon
{

    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;

    [TooltipAttribute("Lower is better")]
    public float precision;

    [Header("Other")]
    public Unit controlUnit;
    public GameObject unitTargetPos;
    public GameObject controlUnitPrefab;
    public GameObject bulletSpawnPos;

    [Header("Prefabs")]
    public GameObject projectilePrefab;

    [HideInInspector]
    public bool dontSpawnUnit = false, deactivated = false;
    [HideInInspector]
    public float shootTimer;
    public float lastShootTimer;

    /// <summary>
    /// Gives the flight time in seconds for a distance, for example 100 units → 8 s.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[] { new Keyframe(20, 2f), new Keyframe(100, 8f), new Keyframe(200, 16) });

    public float rotateSpeed = 3;

    // Use this for initialization
    void Start()
    {
        // Unlike the hwacha, the first shot waits a full random interval.
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;

        // With dontSpawnUnit set, controlUnit must come from outside, or Update halts at its null
        // check.
        if (!dontSpawnUnit)
        {
            controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();
        }
        base.Start();
    }

    public void Update()
    {
        if (deactivated)
        {
            if (shootTimer > 0)
                shootTimer -= Time.deltaTime;

            if (controlUnit != null)
            {
                controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
                controlUnit.transform.rotation = unitTargetPos.transform.rotation;
            }

            // Only a deactivated mortar moves itself down, at a constant 9.81 units per second
            // rather than accelerating.
            if (!characterController.isGrounded)
            {
                characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
            }

            return;
        }
        // While the control unit is missing, the mortar's own Unit is removed and it stops acting.
        if (controlUnit == null)
        {
            if (gameObject.GetComponent<Unit>() != null)
                Destroy(gameObject.GetComponent<Unit>());
            return;
        }

        controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
        controlUnit.transform.rotation = unitTargetPos.transform.rotation;

        if (shootTimer > 0)
        {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && Vector3.Distance(this.gameObject.transform.position, target.transform.position) > minAttackDistance && Vector3.Distance(this.gameObject.transform.position, target.transform.position) < attackDistance)
        {
            // shoot rolls the next interval itself, so the countdown restarts here.
            shoot();
        }
    }

    /// <summary>
    /// With no argument, shoot aims at the AI target; with any argument, as in shoot(true), it aims
    /// at the player's aim point.
    /// </summary>
    private void shoot(params bool[] noTarget)
    {
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;

        GameObject proj = Instantiate(projectilePrefab);
        proj.transform.position = bulletSpawnPos.transform.TransformPoint(Vector3.zero);

        //To prevent unit falling down and insta destroying projectiles
        Physics.IgnoreCollision(proj.GetComponent<Collider>(), gameObject.GetComponent<Collider>());

        proj.transform.SetParent(null);
        proj.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

        //calculate trajectory
        Vector3 targetPos;
        // The null check covers an explicit null argument, since a normal call gives an empty
        // array.
        if(noTarget == null || noTarget.Length == 0)
        {
            targetPos = target.transform.position;

        }else
        {
            targetPos = FindObjectOfType<CharacterMovementController>().targetPoint.transform.position;
        }
        // The aim is raised 1.5 units, and only x and z are jittered by up to ±precision.
        targetPos.y += 1.5f;
        targetPos.x += Random.Range(-precision, precision);
        targetPos.z += Random.Range(-precision, precision);

        // The flight time comes from the straight-line distance to the jittered point and is
        // passed into the trajectory solver.
        proj.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(proj.transform.position, targetPos, projectileFlyTime.Evaluate(Vector3.Distance(proj.transform.position, targetPos)));

        //Activate projectile
        proj.GetComponent<MortarProjectile>().deactivated = false;
        proj = null;

        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.mortar_Shot, gameObject.transform.position, 1f);
    }

    public override void OnAttackPossible()
    {

    }

    public void shootFromPlayer()
    {
        // The player can fire only after the current countdown has run out.
        if (shootTimer <= 0)
        {
            shoot(true);
        }
    }
    public GameObject getControlUnit()
    {
        return controlUnit != null ? controlUnit.gameObject : null;
    }
}
