/*
 * Mobile siege cannon that spawns a crew unit at unitTargetPos and fires a new physics projectile
 * whenever shootTimer has run out and its target lies between minAttackDistance and
 * attackDistance. Each frame it pins the crew and eases its body's yaw toward the target or move
 * point. It then calls the base AI Update for movement and mirrors the resulting isMoving onto the
 * crew's walk animation and the spinning axis1. shootFromPlayer fires straight ahead when the
 * timer allows. While deactivated it counts down, keeps the crew pinned, spins axis1 from the
 * crew's own movement and applies gravity; without a crew it removes its Unit component.
 */
using UnityEngine;

public class Cannon_AI : AI, ISiegeWeapon {
    [Header("Settings")]
    public          float   attackInterval;
    public          float   randomAttackInterval;
    [HideInInspector]
    public          float   shootTimer              = 0;
    /// <summary>
    /// Holds the interval drawn at the last shot while shootTimer counts it down.
    /// </summary>
    public          float   lastShootTimer          = 0;

    [Tooltip("Lower is better")]
    public          float   precision;

    /// <summary>
    /// Flight time by distance: 0.2 s at 20 units, 1 s at 100 and 2 s at 200.
    /// </summary>
    AnimationCurve projectileFlyTime                = new AnimationCurve(new Keyframe(20f, 0.2f), new Keyframe(100f, 1f), new Keyframe(200, 2f));

    [Header("Other")]
    public          Unit    controlUnit;
    public          GameObject unitTargetPos;
    public          GameObject controlUnitPrefab;
    public          GameObject bulletSpawnPos;
    [Header("Prefabs")]
    public          GameObject projectilePrefab;
    [Header("Axis")]
    public          GameObject axis1;

    [HideInInspector]
    public          bool    dontSpawnUnit           = false;
    [HideInInspector]
    public          bool    deactivated             = false;

    void Start ()
    {
        shootTimer          = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);
        lastShootTimer      = shootTimer;

        if (!dontSpawnUnit) {
            controlUnit     = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint (Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit> ();
        }

        base.Start ();
    }

    public void Update () {
        if (deactivated) {
            if (shootTimer > 0)
                shootTimer -= Time.deltaTime;

            if (controlUnit != null) {
                controlUnit.transform.position      = unitTargetPos.transform.TransformPoint (Vector3.zero);
                controlUnit.transform.rotation      = unitTargetPos.transform.rotation;

                if (controlUnit.GetComponent<CharacterMovementController>().isMoving) {
                    // While deactivated the wheel spin follows the crew's movement at 35 ×
                    // movementSpeed degrees per second, which is 175 for a speed of 5.
                    axis1.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 35);
                }
            }

            if (!characterController.isGrounded) {
                characterController.Move (Vector3.down * 9.81f * Time.deltaTime);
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

        // A shot needs an expired timer and a target strictly between minAttackDistance and
        // attackDistance. Otherwise the timer waits at or below zero, and the cannon fires on the
        // first frame the target enters that band.
        if (shootTimer > 0) {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && Vector3.Distance (gameObject.transform.position, target.transform.position) > minAttackDistance && Vector3.Distance (gameObject.transform.position, target.transform.position) < attackDistance) {
            shoot ();
        }
        
        // Turret Rotation
        if (target != null) {
            if (Vector3.Distance (gameObject.transform.position, target.transform.position) > minAttackDistance) {
                Quaternion rotation = Quaternion.LookRotation (target.transform.position - gameObject.transform.position);
                gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, rotation, Time.deltaTime * 3f);
                // Lerp by 3 × deltaTime eases the turn, and rebuilding the rotation from yaw alone
                // keeps the barrel level.
                gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
            }

        } else if (moveTarget != Vector3.zero) {
            Quaternion rotation = Quaternion.LookRotation (moveTarget - gameObject.transform.position);
            gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, rotation, Time.deltaTime * 3f);
            gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
        }

        // base.Update moves the cannon and sets isMoving; with lookAtTarget on it may set the
        // rotation again.
        base.Update ();

        if (controlUnit != null) {
			if (isMoving) {
				controlUnit.GetComponent<Animator> ().SetBool ("IsWalking", true);
				// Spins at 25 × movementSpeed degrees per second while driving, for example 125 at
				// speed 5.
				axis1.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 25);
			} else {
				controlUnit.GetComponent<Animator> ().SetBool ("IsWalking", false);
			}
		}
    }


    /**
     * Shoot function
     * "noTarget", if given, indicates that the shot should be shot where the Cannon is pointing
     */
    private void shoot (params bool[] noTarget) {
        shootTimer          = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);
        lastShootTimer      = shootTimer;

        // Create projectile and hide collider with the cannon itself
        GameObject bullet   = Instantiate (projectilePrefab);
        // The new projectile ignores collisions with the cannon's first child and with the
        // cannon's own collider.
        Physics.IgnoreCollision (bullet.GetComponent<Collider> (), gameObject.transform.GetChild (0).GetComponent<Collider> ());

        bullet.transform.position = bulletSpawnPos.transform.TransformPoint (Vector3.zero);

        Physics.IgnoreCollision (bullet.GetComponent<Collider> (), gameObject.GetComponent<Collider> ());
        bullet.transform.SetParent (null);

        bullet.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;

        Vector3 targetPoint;
        if (noTarget == null || noTarget.Length == 0) {
            targetPoint     = target.transform.position;
            // Aims 1.2 to 2.5 units above the target's origin.
            targetPoint.y   += 1.5f + Random.Range (-0.3f, 1f);
        } else {
            // Player shots aim 200 units along the cannon's forward axis.
            targetPoint     = gameObject.transform.position + gameObject.transform.forward * 200;
        }

        // Spreads the impact by up to ±precision on each ground axis, so precision 2 can land up
        // to 2 units off in x and in z.
        targetPoint.x       += Random.Range (-precision, precision);
        targetPoint.z       += Random.Range (-precision, precision);

        bullet.GetComponent<Rigidbody> ().velocity = Math3D.trajectoryVelocity(bullet.transform.position, targetPoint, projectileFlyTime.Evaluate(Vector3.Distance(bullet.transform.position, targetPoint)));
        bullet.GetComponent<CatapultProjectile> ().deactivated = false;

        bullet = null;

        SoundEffectController.playSoundEffect (SoundEffectController.EffectType.cannon_Shot, gameObject.transform.position, 0.8f);

        // Do Smoke
        GameObject smoke    = (GameObject) Instantiate(Resources.Load("Prefabs/ParticleSystems/CannonSmoke"), bulletSpawnPos.transform.TransformPoint (Vector3.zero), Quaternion.identity);
        smoke.transform.SetParent (gameObject.transform);
        smoke.transform.localRotation = Quaternion.Euler (0, 0, 0);
    }

    public override void OnAttackPossible () {
        //No use in this case
    }

    public void shootFromPlayer () {
        if (shootTimer <= 0) {
            shoot (true);
        }
    }

    public GameObject getControlUnit () {
        if (controlUnit != null)
            return controlUnit.gameObject;

        return null;
    }
}
