/*
 * Drives a catapult unit. It keeps a spawned operator unit on a seat point and swings the throwing
 * arm back to a rest angle to load a random stone. On a randomized timer it swings the arm forward
 * and launches the stone at the AI target. When deactivated, Update skips targeting and the base
 * AI, but it still reloads, seats the operator and spins the axles while that operator moves.
 * shootFromPlayer works in either mode and fires through the prepareShoot coroutine at a
 * CharacterMovementController's target point. The loaded flag and the projectile field link
 * reloading and shooting: a stone exists only between a finished reload and the next shot.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;
public class Catapult_AI : AI, ISiegeWeapon {
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    public float precision;
    public float reloadSpeed;
    [Header("Visuals")]
    public float defaultMechanicRotation;
    public float shootMechanicRotation;
    [Header("Other")]
    public GameObject catapultMechanics;
    public Unit controlUnit;
    public GameObject unitTargetPos;
    public GameObject controlUnitPrefab;
    public GameObject stonePosition;
    [Header("Prefabs")]
    public GameObject[] stonePrefabs;
    [Header("Axis")]
    public GameObject axis1;
    public GameObject axis2;


    bool loaded;
    public float shootTimer;
    public float lastShootTimer;
    public float rotateSpeed = 3;

    GameObject projectile;

    [HideInInspector]
    public bool dontSpawnUnit;
    [HideInInspector]
    public bool deactivated;
    /// <summary>
    /// Maps the stone's distance to its aim point onto a flight time in seconds: 20 units give 1,
    /// 100 give 3.5 and 200 give 7.5, with curved interpolation between the keys.
    /// </summary>
    AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe(20, 1), new Keyframe(100, 3.5f), new Keyframe(200, 7.5f));

    public float mechanicRoationSpeed = 15;
    public float minRotationDistance = 5;


    void Start() {

        // Random.Range on floats can return either bound, so attackInterval 10 with
        // randomAttackInterval 2 gives a wait of 8 to 12 seconds.
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;

        // If dontSpawnUnit is set and no controlUnit is assigned, Update only removes the Unit
        // component and does nothing else.
        if (!dontSpawnUnit) {
            controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();
        }

        // A CharacterController's isGrounded reflects its last Move call, so this tiny nudge gives
        // the grounded check in Update a value from the start.
        if (gameObject.GetComponent<CharacterController>() != null) {
            gameObject.GetComponent<CharacterController>().Move(new Vector3(0.01f, 0, 0.01f));
        }

        base.Start();
    }


    void Update() {



        // In deactivated mode the timer still runs down so shootFromPlayer can fire, but the
        // method returns before targeting, turning and base.Update.
        if (deactivated) {

            if (shootTimer > 0) {
                shootTimer -= Time.deltaTime;
            }

            if (!loaded) {

                Vector3 targetRotV = catapultMechanics.transform.localRotation.eulerAngles;
                targetRotV.x = defaultMechanicRotation;
                Quaternion targetRot = Quaternion.Euler(targetRotV);

                // Lerp with t = deltaTime × reloadSpeed closes a fixed share of the remaining
                // angle each frame (at 60 fps with reloadSpeed 6, one tenth), so the arm only
                // approaches rest. The 0.5 degree threshold ends the approach, and the arm then
                // snaps exactly.
                catapultMechanics.transform.localRotation = Quaternion.Lerp(catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * reloadSpeed);

                if (Quaternion.Angle(catapultMechanics.transform.localRotation, targetRot) < 0.5f) {
                    loaded = true;

                    catapultMechanics.transform.localRotation = targetRot;

                    // An int Random.Range excludes the upper bound, so any index from 0 to Length
                    // - 1 can be picked. FreezeAll stops physics from moving the stone while it
                    // rides the arm.
                    GameObject go = Instantiate(stonePrefabs[Random.Range(0, stonePrefabs.Length)]);
                    go.layer = LayerMask.NameToLayer("CatapultProjectile_Collider");
                    go.transform.SetParent(catapultMechanics.transform);
                    go.transform.localPosition = stonePosition.transform.localPosition;
                    go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
                    projectile = go;
                }
            }

            if (controlUnit != null) {
                controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
                controlUnit.transform.rotation = unitTargetPos.transform.rotation;

                if (controlUnit.GetComponent<CharacterMovementController>() != null) {

                    controlUnit.transform.Rotate(0, -25, 0);

                    if (controlUnit.GetComponent<CharacterMovementController>().isMoving) {
                        // The axles turn at movementSpeed × 35 degrees per second here, against 25
                        // in the AI-driven path below.
                        axis1.transform.Rotate(Vector3.right * Time.deltaTime * movementSpeed * 35);
                        axis2.transform.Rotate(Vector3.right * Time.deltaTime * movementSpeed * 35);
                    }
                }
            }
            if (!characterController.isGrounded) {
                // The catapult falls at a constant 9.81 units per second while not grounded; no
                // velocity builds up.
                characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
            }

            return;
        }

        if (controlUnit == null) {
            if (gameObject.GetComponent<Unit>() != null) {
                Destroy(gameObject.GetComponent<Unit>());
            }
            return;
        }


        controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);

        controlUnit.transform.rotation = unitTargetPos.transform.rotation;




        // Firing needs the timer at zero, a stone on the arm and a target. shoot runs once the arm
        // is within 1 degree of shootMechanicRotation and leaves loaded false, so the reload block
        // below starts pulling the arm back in the same frame.
        if (shootTimer > 0) {
            shootTimer -= Time.deltaTime;
        } else if (shootTimer <= 0 && loaded && target != null) {

            Vector3 targetRotV = catapultMechanics.transform.localRotation.eulerAngles;
            targetRotV.x = shootMechanicRotation;
            Quaternion targetRot = Quaternion.Euler(targetRotV);

            catapultMechanics.transform.localRotation = Quaternion.Lerp(catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * mechanicRoationSpeed);

            if (Quaternion.Angle(catapultMechanics.transform.localRotation, targetRot) < 1f) {

                shoot();

            }
        }


        // Reloading does not wait for the timer; the arm returns and a new stone appears right
        // after a shot.
        if (!loaded) {

            Vector3 targetRotV = catapultMechanics.transform.localRotation.eulerAngles;
            targetRotV.x = defaultMechanicRotation;
            Quaternion targetRot = Quaternion.Euler(targetRotV);

            catapultMechanics.transform.localRotation = Quaternion.Lerp(catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * reloadSpeed);

            if (Quaternion.Angle(catapultMechanics.transform.localRotation, targetRot) < 0.5f) {
                loaded = true;

                catapultMechanics.transform.localRotation = targetRot;

                GameObject go = Instantiate(stonePrefabs[Random.Range(0, stonePrefabs.Length)]);
                go.layer = LayerMask.NameToLayer("CatapultProjectile_Collider");
                go.transform.SetParent(catapultMechanics.transform);
                go.transform.localPosition = stonePosition.transform.localPosition;
                go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
                projectile = go;
            }
        }



        if (target != null) {
            // Within minRotationDistance the heading is held. The following Euler line keeps only
            // yaw, so the body never tilts toward a higher or lower target.
            if (Vector3.Distance(gameObject.transform.position, target.transform.position) > minRotationDistance) {
                Quaternion targetRot = Quaternion.LookRotation(target.transform.position - gameObject.transform.position);
                gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, targetRot, Time.deltaTime * rotateSpeed);
                gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);

            }
        } else if (moveTarget != Vector3.zero) {
            Quaternion targetRot = Quaternion.LookRotation(moveTarget - gameObject.transform.position);
            gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, targetRot, Time.deltaTime * rotateSpeed);
            gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
        }



        base.Update();


        if (controlUnit != null) {
            if (isMoving) {
                controlUnit.GetComponent<Animator>().SetBool("IsWalking", true);
                axis1.transform.Rotate(Vector3.right * Time.deltaTime * movementSpeed * 25);
                axis2.transform.Rotate(Vector3.right * Time.deltaTime * movementSpeed * 25);
            } else {
                controlUnit.GetComponent<Animator>().SetBool("IsWalking", false);
            }
        }
    }


    /// <summary>
    /// Any argument, true or false, switches aiming to the first CharacterMovementController's
    /// target point; with no argument the AI target is used. A stone must be loaded, since
    /// projectile is dereferenced.
    /// </summary>
    void shoot(params bool[] noTarget) {

        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;
        loaded = false;

        Physics.IgnoreCollision(projectile.GetComponent<Collider>(), catapultMechanics.GetComponent<Collider>());

        projectile.transform.SetParent(null);
        projectile.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

        Vector3 targetPos;

        if (noTarget == null || noTarget.Length == 0) {
            targetPos = target.transform.position;
        } else {
            targetPos = FindObjectOfType<CharacterMovementController>().targetPoint.transform.position;
        }
        // The aim point ends up between 1.0 and 2.0 units above the target's position.
        targetPos.y += 1.5f + Random.Range(-0.5f, 0.5f);

        // For a target 100 units away this gives 3.5 seconds; Math3D.trajectoryVelocity turns
        // start, aim point and that time into the launch velocity.
        float flyTime = projectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos));

        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, targetPos, flyTime);
        projectile.GetComponent<CatapultProjectile>().deactivated = false;
        // Clearing the field marks the arm as empty, which also ends any running prepareShoot.
        projectile = null;

        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Catapult_Shot, gameObject.transform.position, 1);


    }


    //called from the second player attack
    public void shootFromPlayer() {
        // This only checks the timer; the coroutine itself checks that a stone is loaded.
        if (shootTimer <= 0) {
            StartCoroutine(prepareShoot());
        }
    }

    /// <summary>
    /// Runs once per frame until the arm reaches the release angle, then fires once and ends; it
    /// ends at once when no stone is on the arm (not reloaded yet, or another run has fired it).
    /// </summary>
    IEnumerator prepareShoot() {
        while (true) {
            if (projectile == null) yield break;

            Vector3 targetRotV = catapultMechanics.transform.localRotation.eulerAngles;
            targetRotV.x = shootMechanicRotation;
            Quaternion targetRot = Quaternion.Euler(targetRotV);

            catapultMechanics.transform.localRotation = Quaternion.Lerp(catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * mechanicRoationSpeed);

            if (Quaternion.Angle(catapultMechanics.transform.localRotation, targetRot) < 1f) {

                shoot(true);

                yield break;
            }

            yield return null;
        }
    }



    public override void OnAttackPossible() {
    }

    public GameObject getControlUnit() {
        if (controlUnit != null) {
            return controlUnit.gameObject;
        }
        return null;
    }
}
