/*
 * Base movement driver for units: each frame Update steers the unit toward either a Unit target or
 * a world point, turns it to face its heading, sets the animator's IsWalking flag and moves it
 * with the CharacterController plus a downward pull. Orders come in through moveToTarget,
 * moveToPoint and stopMoving, which only set target and moveTarget; Update acts on them on the
 * next frame. Subclasses supply OnAttackPossible, which Update calls when a followed target is
 * within reach. Subclasses can also open a one-second damage window with enableDamage, which
 * AttackAllowed reports. Start or StartNoWeaponChange must run first so the animator is cached.
 */
using UnityEngine;

public abstract class AI : MonoBehaviour {
    public bool AttackAllowed { get { return damageAllowed; } }
    public          float   minAttackDistance;

    [Header("Movement")]
    public          float   movementSpeed           = 5;
    public          bool    followPlayer            = true;
    public          float   followDistance          = 10f;
    public          float   attackDistance          = 2f;
    public          bool    moveSlowlyTowardsFarTargets = true;
    public          bool    correctAngle            = true;
    public          bool    lookAtTarget            = true;


    [Header("Special")]
    public          bool    ignoreAnimations        = false;
    public          bool    ignoreCharacterController = false;


    [Header("Controls")]
    [Tooltip("Use this for ranged Units")]
    public          Unit    target                  = null;
    public          Vector3 moveTarget              = Vector3.zero;
    [HideInInspector]
    public          int     attackAmount            = 0;
    [HideInInspector]
    public          CharacterController characterController;
    [HideInInspector]
    public          Animator animator;
    [HideInInspector]
    public          bool    isMoving                = false;
    public const    bool    useGravity              = true;
    public const    bool    prestartAttack          = true;
    private         bool    damageAllowed           = false;

    [HideInInspector]
    public          bool    isOnPlatform            = false;
    public abstract void    OnAttackPossible ();


    /// <summary>
    /// Besides caching components, this re-enables every child Weapon and scales movementSpeed by
    /// armor keywords in the object name. The three checks are independent, so a name with two
    /// keywords is scaled twice.
    /// </summary>
    public void Start () {
        characterController     = gameObject.GetComponent<CharacterController> ();
        if (!ignoreAnimations)
            animator            = gameObject.GetComponent<Animator> ();

        // Activate all Weapons
        Weapon[] weaponList         = gameObject.GetComponentsInChildren<Weapon> ();
        foreach (var weapon in weaponList) {
            weapon.deactivated      = false;
        }


        // For militia vs bandit battle:
        // Light Units should always win
        // Heavy Units should win depending on their armor
        if(gameObject.name.Contains("LightArmored"))
            movementSpeed *= 0.9f;
        if (gameObject.name.Contains("MediumArmored"))
            movementSpeed *= 0.85f;
        if (gameObject.name.Contains("HeavyArmored"))
            movementSpeed *= 0.7f;

        // Random.Range on floats includes both ends, so a HeavyArmored unit with base speed 5 goes
        // to 3.5 and then lands between 2.99 and 4.01.
        movementSpeed += Random.Range(-0.51f, 0.51f);

        // Set performance improvements if not already done so
        var allJoints = gameObject.GetComponentsInChildren<CharacterJoint>();
        foreach (var j in allJoints) {
            j.enablePreprocessing   = false;
        }

        improvePerformance ();
    }

    /// <summary>
    /// Leaves weapons and movementSpeed alone, so calling it again does not compound the armor
    /// scaling or the random offset.
    /// </summary>
    public void StartNoWeaponChange () {
        characterController     = gameObject.GetComponent<CharacterController> ();
        if (!ignoreAnimations)
            animator            = gameObject.GetComponent<Animator> ();

        // Set performance improvements if not already done so
        var allJoints = gameObject.GetComponentsInChildren<CharacterJoint>();
        foreach (var j in allJoints) {
            j.enablePreprocessing   = false;
        }

        improvePerformance ();
    }

    private void improvePerformance () {

    }

    public void moveToTarget (Unit target) {
        this.target             = target;
        moveTarget              = Vector3.zero;
    }

    /// <summary>
    /// Leaves moveTarget as is; after moveToTarget it is zero, so the unit stops, but after
    /// moveToPoint it keeps walking to the point until it gets there.
    /// </summary>
    public void stopMoving () {
        target                  = null;
    }

    public void moveToPoint (Vector3 point) {
        target = null;
        // Update treats a zero moveTarget as no order, so a point at the world origin leaves the
        // unit standing.
        moveTarget              = point;
    }

    public void Update () {
        // Check if Character is null and deactivate Script if it's true
        if (characterController == null && !ignoreCharacterController) {
            characterController = gameObject.GetComponent<CharacterController> ();

            if (characterController == null) {
                if (gameObject.GetComponent<Unit> () != null) {
                    Destroy (gameObject.GetComponent<Unit> ());
                }

                // Destroy takes effect at the end of the frame, so the rest of this Update still
                // runs; the null check before Move keeps it off the missing controller.
                Destroy (this);
            }            
        }

        Vector3 currentPos          = gameObject.transform.position;
        Vector3 move                = new Vector3 (0, 0, 0);

        float localMovementSpeed    = movementSpeed;

        isMoving = false;

        if (target != null) {
            if (followPlayer) {
                bool done           = false;
                float dist = flatDistance (gameObject.transform.position, target.transform.position);
                if (dist > attackDistance) {
                    move = target.transform.position - gameObject.transform.position;
                } else {
                    OnAttackPossible ();
                    done = true;
                }

                // With attackDistance 2, a unit at 2.3 walks and attacks, at 1.8 it stands and
                // attacks, and at 2.6 it only walks.
                if (!done && dist < attackDistance + 0.5f) {
                    OnAttackPossible ();
                }

                if (lookAtTarget) {
                    Vector3 look = target.transform.position;
                    look.y = 0;
                    if (move != Vector3.zero) {
                        if (correctAngle) {
                            // correctAngle adds 90 degrees of yaw to the heading; only yaw is
                            // kept, so the unit never tilts.
                            gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (move).eulerAngles.y) + 90, 0);
                        } else {
                            gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (move).eulerAngles.y), 0);
                        }
                    }
                }

            } else {
                // Without followPlayer the unit only turns toward a target that is farther than
                // 0.01 and nearer than followDistance; it never walks toward it or reports an
                // attack.
                if (Vector3.Distance (gameObject.transform.position, target.transform.position) > 0.01f && Vector3.Distance (gameObject.transform.position, target.transform.position) < followDistance) {
                    if (lookAtTarget) {
                        Vector3 look = target.transform.position;
                        look.y = 0;

                        Vector3 dir = target.transform.position - gameObject.transform.position;
                        if (dir != Vector3.zero) {
                            if (correctAngle) {
                                gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (dir).eulerAngles.y) + 90, 0);
                            } else {
                                gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (dir).eulerAngles.y), 0);
                            }
                        }
                    }
                }
            }

        } else if (moveTarget != Vector3.zero) {
            // Within half a unit of the point the order is done and the unit stands still.
            if (flatDistance (currentPos, moveTarget) <= 0.5f) {
                moveTarget = Vector3.zero;
            } else if (moveSlowlyTowardsFarTargets) {
                move = moveTarget - gameObject.transform.position;
                if (lookAtTarget) {
                    Vector3 look = moveTarget;
                    look.y = 0;

                    if (move != Vector3.zero) {
                        if (correctAngle) {
                            gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (move).eulerAngles.y) + 90, 0);
                        } else {
                            gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (move).eulerAngles.y), 0);
                        }
                    }
                }

                localMovementSpeed *= 0.5f;
            }
        }

        if (move.x != 0 && move.z != 0) {
            isMoving = true;
        }

        if (!ignoreAnimations) {
            if (move.x == 0 && move.z == 0) {
                animator.SetBool ("IsWalking", false);
            } else {
                animator.SetBool ("IsWalking", true);
            }
        }




        if (characterController != null) {
            // Gravity is added before normalizing and takes part of the speed: a horizontal offset
            // of length 5 keeps about 5/11.0 ≈ 0.45 of it sideways, and a standing unit spends the
            // whole step going down.
            move.y = -9.81f;

            // True after the half-speed point branch, or whenever movementSpeed is 0; the doubled
            // pull cuts the sideways share for an offset of 5 to about 0.25.
            if (localMovementSpeed == (movementSpeed * 0.5f)) {
                move.y -= 9.81f;
            }


            characterController.Move (move.normalized * Time.deltaTime * localMovementSpeed);

            if (!characterController.isGrounded) {
                characterController.Move (Vector3.down * 9.81f * Time.deltaTime);
            }
        }



    }

    /// <summary>
    /// From (0,0,0) to (3,10,4) this gives 5, because the height is dropped.
    /// </summary>
    protected float flatDistance (Vector3 a, Vector3 b) {
        a.y = 0;
        b.y = 0;
        return (b-a).magnitude;
    }

    /// <summary>
    /// Each call schedules its own blockDamage, so calls at 0 s and 0.8 s both close the window at
    /// 1.0 s, when the first one fires.
    /// </summary>
    protected void enableDamage () {
        damageAllowed = true;
        Invoke ("blockDamage", 1);
    }

    private void blockDamage () {
        damageAllowed = false;
    }

    /// <summary>
    /// Covers 5 × deltaTime of the remaining turn per frame (about 0.083 at 60 fps) and keeps
    /// pitch, because height is not removed.
    /// </summary>
    public void SmoothLookAt (Vector3 pos) {
        Quaternion rotation = Quaternion.LookRotation (pos - gameObject.transform.position);
        gameObject.transform.rotation = Quaternion.Slerp (gameObject.transform.rotation, rotation, Time.deltaTime * 5f);
    }


}
