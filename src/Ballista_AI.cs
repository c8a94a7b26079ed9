/*
 * Stationary siege weapon that fires physics arrows at its AI target, worked by a crew unit it
 * spawns at unitTargetPos. Each frame it pins the crew to that anchor, counts shootTimer down and
 * aims ballistaMechanics at any target farther than 5 units. It fires once the timer has run out,
 * an arrow is loaded and an aim has happened. Firing releases the loaded arrow and schedules
 * reload for half the next interval, which puts a frozen arrow back on the mechanics. While
 * deactivated it only counts down and keeps the crew pinned; if the crew is gone it removes its
 * Unit component.
 */
using UnityEngine;

public class Ballista_AI : AI, ISiegeWeapon {
    [Header("Settings")]
    public          float   attackInterval;
    public          float   randomAttackInterval;

    public          float   rotateSpeed             = 3f;
    public          float   reloadSpeed             = 7.5f;

    [Tooltip("Lower is better")]
    public          float   precision;

    /// <summary>
    /// Flight time in seconds by launch distance: 0.3 s at 20 units, 1 s at 100 and 2 s at 200;
    /// shoot passes it to Math3D.trajectoryVelocity.
    /// </summary>
    AnimationCurve projectileFlyTime                = new AnimationCurve(new Keyframe(20f, 0.3f), new Keyframe(100f, 1f), new Keyframe(200, 2f));

    [Header("Other")]
    public          GameObject ballistaMechanics;
    public          Unit    controlUnit;
    public          GameObject unitTargetPos;
    public          GameObject controlUnitPrefab;
    public          GameObject arrowSpawnPos;
    public          GameObject alternateTarget;
    [Header("Prefabs")]
    public          GameObject arrowPrefab;

    public          float   shootTimer;

    GameObject projectile                           = null;

    [HideInInspector]
    public          bool    dontSpawnUnit           = false;
    [HideInInspector]
    public          bool    deactivated             = false;
    bool rotationAllowsShoot = false;

    void Start ()
    {
        shootTimer          = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);

        if (!dontSpawnUnit) {
            controlUnit     = Instantiate (controlUnitPrefab, unitTargetPos.transform.TransformPoint (Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit> ();
        }

        // reload runs before base.Start, so an arrow sits on the mechanics from the first frame.
        reload ();
        base.Start ();
    }

    public void Update () {
        if (deactivated) {
            if (shootTimer > 0)
                shootTimer -= Time.deltaTime;

            if (controlUnit != null) {
                controlUnit.transform.position      = unitTargetPos.transform.TransformPoint (Vector3.zero);
                controlUnit.transform.rotation      = unitTargetPos.transform.rotation;
            }

            return;
        }

        if (controlUnit == null) {
            if (gameObject.GetComponent<Unit> () != null) {
                Destroy (gameObject.GetComponent<Unit> ());
            }

            return;
        }

        controlUnit.transform.position          = unitTargetPos.transform.TransformPoint (Vector3.zero);
        controlUnit.transform.rotation          = unitTargetPos.transform.rotation;

        if (shootTimer > 0) {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && projectile != null && Vector3.Distance (gameObject.transform.position, target.transform.position) > 5f && rotationAllowsShoot) {
            shoot ();
            // shoot has already drawn the next interval, so reload lands halfway into it: with
            // attackInterval 4 and randomAttackInterval 1 the arrow returns after 1.5 to 2.5 s.
            Invoke ("reload", shootTimer * 0.5f);
        }

        if (target != null && Vector3.Distance (gameObject.transform.position, target.transform.position) > 5f) {
            Vector3 dir = target.transform.position - ballistaMechanics.transform.position;
            if (dir.magnitude != 0) {
                ballistaMechanics.transform.rotation = Quaternion.Euler (270, Quaternion.LookRotation (-dir.normalized).eulerAngles.y, 0);
                // This check runs after the shot check, so the first frame with a target only
                // aims, and firing can begin on the next frame; once set, the flag stays true.
                rotationAllowsShoot = true;
            }
        }
    }

    public void reload () {
        GameObject arrow        = Instantiate (arrowPrefab);
        arrow.layer             = LayerMask.NameToLayer ("CatapultProjectile_Collider");

        arrow.transform.SetParent (ballistaMechanics.transform);
        arrow.transform.localPosition   = arrowSpawnPos.transform.localPosition;
        arrow.transform.localRotation   = Quaternion.Euler (0, 0, 0);

        // FreezeAll keeps the arrow riding on the mechanics until shoot lifts the constraints.
        arrow.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;

        arrow.GetComponent<CatapultProjectile> ().deactivated = true;

        projectile = arrow;
    }

    /**
     * Shoot function
     * "noTarget", if given, indicates that the shot should be shot where the Ballista is pointing
     */
    public void shoot (params bool[] noTarget) {
        shootTimer = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);

        Physics.IgnoreCollision (projectile.GetComponent<Collider> (), ballistaMechanics.GetComponent<Collider> ());
        projectile.transform.SetParent (null);

        projectile.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;

        Vector3 targetPoint;
        // Any argument, even false, switches the aim to alternateTarget.
        if (noTarget == null || noTarget.Length == 0) {
            targetPoint                 = target.transform.position;
        } else {
            targetPoint                 = alternateTarget.transform.TransformPoint (Vector3.zero);
        }

        targetPoint.y                   += 1.5f;

        projectile.GetComponent<Rigidbody> ().velocity = Math3D.trajectoryVelocity (projectile.transform.position, targetPoint, projectileFlyTime.Evaluate (Vector3.Distance (projectile.transform.position, targetPoint)));
        projectile.GetComponent<CatapultProjectile> ().deactivated = false;

        // Clearing the reference marks the ballista as unloaded until reload runs.
        projectile = null;

        SoundEffectController.playSoundEffect (SoundEffectController.EffectType.Crossbow, gameObject.transform.position, 1.0f);
    }

    public override void OnAttackPossible () {
        //No use in this case
    }

    public GameObject getControlUnit () {
        if (controlUnit != null)
            return controlUnit.gameObject;

        return null;
    }
}
