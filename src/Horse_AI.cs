/*
 * Runs a ridden horse. At start it spawns a rider and, for a Rider_AI rider, links it back to this
 * Unit. A rider with CharacterMovementController leaves the horse to be pinned beneath it and only
 * fall under gravity. Any other rider lets the horse charge its target, swing its heading side to
 * side when close, and trigger rider attack animations on a cooldown. Move orders are walked at
 * half speed, and a riderless horse stands idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Horse_AI : AI {

    [Header("Custom")]
    public GameObject riderPrefab;
    public GameObject riderSpawnPos;
    public Vector3 riderRotation;

    [HideInInspector]
    public GameObject rider;

    /// <summary>
    /// Degrees added to the heading. At 0 the horse faces the target; within rotationStartDistance
    /// the value climbs by 30 per second toward 45, taking about 1.5 seconds, and may pass 45 by
    /// one frame's step.
    /// </summary>
    float currentAttackAngle; //Attack from the front
    float attackTimer;

    float rotationSpeed = 30f;
    float targetAttackAngle = 45f;
    float rotationStartDistance = 7.5f;
    float attackCooldown = 0.5f;

    // Use this for initialization
    public void Start() {
        if (rider == null && riderPrefab != null) {
            rider = Instantiate<GameObject>(riderPrefab, riderSpawnPos.transform.TransformPoint(Vector3.zero), Quaternion.Euler(riderRotation));

            if ((rider.GetComponent<Rider_AI>() != null)) {
                (rider.GetComponent<Rider_AI>()).horse = gameObject.GetComponent<Unit>();
            }
        }

        if (gameObject.GetComponent<CharacterBodyParts>() != null) gameObject.GetComponent<CharacterBodyParts>().onCreateCompleteRagdoll.AddListener(() => { if (rider != null) rider.GetComponent<CharacterBodyParts>().createCompleteRagdoll(); });

        base.Start();

        gameObject.tag = "Animal";
    }

    // Update is called once per frame
    public void Update() {

        if (characterController == null && !ignoreCharacterController) {
            characterController = gameObject.GetComponent<CharacterController>();

            if (characterController == null) {
                if (gameObject.GetComponent<Unit>() != null) Destroy(gameObject.GetComponent<Unit>());
                Destroy(this);
            }
        }

        // Only a CharacterMovementController rider stops the AI path here; every other rider falls
        // through to the movement below.
        if (rider != null) {
            if (rider.GetComponent<CharacterMovementController>() != null) {
                //Auto position rider
                rider.transform.position = riderSpawnPos.transform.position;
                rider.transform.rotation = Quaternion.Euler(gameObject.transform.rotation.eulerAngles + riderRotation);
                if (characterController != null && !(characterController.isGrounded)) {
                    characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
                }
                return;
            }
        } else {
            // Without a rider the horse neither moves nor attacks.
            if (!ignoreAnimations) animator.SetBool("IsWalking", false);
            return;
        }

        //Tick AttackTimer
        if (attackTimer > 0) attackTimer -= Time.deltaTime;

        //Auto position rider
        if (rider != null) {
            rider.transform.position = riderSpawnPos.transform.position;
            rider.transform.rotation = Quaternion.Euler(gameObject.transform.rotation.eulerAngles + riderRotation);
        }
        Vector3 forward = Vector3.zero;
        float speed = movementSpeed;

        if (target != null) {
            if (Vector3.Distance(gameObject.transform.position, target.transform.position) > attackDistance) {
                forward = target.transform.position - gameObject.transform.position;
            } else {
                // Inside attackDistance, forward stays zero, so the horse stands while it attacks
                // whenever the cooldown has run out.
                if (attackTimer <= 0) attack();
            }

            //Attack Light
            if (Vector3.Distance(gameObject.transform.position, target.transform.position) > rotationStartDistance) {
                //Idle (Not attacking)
                if (currentAttackAngle > 0) currentAttackAngle -= Time.deltaTime * rotationSpeed;
                //Look at Target (Without rotation)
                Vector3 targetPosition = target.transform.position;
                targetPosition.y = 0;
                // LookAt aims at the target's position dropped to height zero. The following line
                // keeps only the yaw plus the current sway offset.
                gameObject.transform.LookAt(targetPosition);
                if (correctAngle) {
                    // For example, a yaw of 10 with correctAngle and a sway of 20 gives a heading
                    // of 120.
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + 90 + currentAttackAngle, 0);
                } else {
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + currentAttackAngle, 0);
                }
            } else {
                //Attacking (Back and forth)
                Vector3 targetPosition = target.transform.position;
                targetPosition.y = 0;
                // Inside rotationStartDistance the sway grows, and outside it the sway shrinks
                // back toward zero.
                if (currentAttackAngle < targetAttackAngle) currentAttackAngle += Time.deltaTime * rotationSpeed;
                //Look at Target (With rotation)
                gameObject.transform.LookAt(targetPosition);
                if (correctAngle) {
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + 90 + currentAttackAngle, 0);
                } else {
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + currentAttackAngle, 0);
                }
            }
        } else if (moveTarget != Vector3.zero) {
            // Within half a unit of the point the order is done and the horse stands still.
            if (flatDistance (gameObject.transform.position, moveTarget) <= 0.5f) {
                moveTarget = Vector3.zero;
            } else if (moveSlowlyTowardsFarTargets) {
                forward = moveTarget - gameObject.transform.position;
                //Look at Target
                if (lookAtTarget) {
                    Vector3 targetPosition = moveTarget;
                    targetPosition.y = 0;
                    gameObject.transform.LookAt(targetPosition);
                    if (correctAngle) {
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + 90, 0);
                    } else {
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
                    }
                }
                // Only move orders are halved; chasing a target runs at full movementSpeed.
                speed *= 0.5f;
            }
        }

        //Move
        forward.y = -9.81f;
        if (characterController != null) {
            // Horizontal speed depends on distance because y is fixed at -9.81 before normalizing.
            characterController.Move(forward.normalized * Time.deltaTime * speed);
            if (!(characterController.isGrounded)) {
                characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
            }
        }

        //Play Animation
        if (!ignoreAnimations) {
            if (forward.x == 0 && forward.z == 0) {
                animator.SetBool("IsWalking", false);
                if (rider != null) rider.GetComponent<Animator>().SetBool("IsWalking", false);
            } else {
                animator.SetBool("IsWalking", true);
                if (rider != null) rider.GetComponent<Animator>().SetBool("IsWalking", true);
            }
        }
    }

    /// <summary>
    /// The cooldown restarts even with no rider, and the animation reset is scheduled before the
    /// attack value is chosen.
    /// </summary>
    void attack() {
        attackTimer = attackCooldown;
        if (rider == null) return;
        Invoke("resetRiderAnimation", attackCooldown * 0.5f);
        if (target.GetComponent<AI>() != null) {
            // The check compares the exact type, so classes derived from Horse_AI take the value
            // 1.
            if (target.GetComponent<AI>().GetType() == typeof(Horse_AI)) {
                if (target.GetComponent<Horse_AI>().rider != null) {
                    // The int overload of Random.Range excludes its upper bound, giving 2 or 3
                    // against a mounted horse.
                    int r = UnityEngine.Random.Range(2, 4);
                    rider.GetComponent<Animator>().SetInteger("IsAttacking", r);
                } else {
                    rider.GetComponent<Animator>().SetInteger("IsAttacking", 1);
                }
            } else {
                rider.GetComponent<Animator>().SetInteger("IsAttacking", 1);
            }
        } else if (target.GetComponent<CharacterMovementController>() != null) {
            rider.GetComponent<Animator>().SetInteger("IsAttacking", 1);
        }
    }

    void resetRiderAnimation() {
        if (rider != null) {
            rider.GetComponent<Animator>().SetInteger("IsAttacking", 0);
        }
    }

    public override void OnAttackPossible() {
        //Nothing
    }
}
