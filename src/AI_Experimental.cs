/*
 * Alternative unit driver with the same order methods and Start setup as AI, but Update resolves
 * one destination per frame. That destination is the Unit target's position when one is set, else
 * moveTarget; with neither, Update stops the walk animation and returns early. It turns toward the
 * destination, reports OnAttackPossible near it and halts once a unit target is within
 * attackDistance. Movement uses the CharacterController at full speed for unit targets and at a
 * half speed cached in Start for point orders. The walk flag is set through a hash that Start or
 * StartNoWeaponChange computes, so one of them must run before Update when animations are on.
 */
using UnityEngine;

public abstract class AI_Experimental : MonoBehaviour {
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
    private         Rigidbody movementRigidbody;
    private         CapsuleCollider movementCollider;
    [HideInInspector]
    public          Animator animator;
    [HideInInspector]
    public          bool    isMoving                = false;
    public const    bool    useGravity              = true;
    public const    bool    prestartAttack          = true;
    private         bool    damageAllowed           = false;

    [HideInInspector]
    public          bool    isOnPlatform            = false;

    private         Vector3 targetPos;
    private         Vector3 currentPos;
    private         Vector3 moveDirection;
    /// <summary>
    /// True for a Unit target and false for a point order; it picks full or half speed and decides
    /// whether the unit halts inside attackDistance.
    /// </summary>
    private         bool    hasTarget;
    private         Vector3 flatTarget;
    private         float   distance;
    private         int     walkAnimationHash;
    /// <summary>
    /// Fixed when Start or StartNoWeaponChange runs; later changes to movementSpeed do not reach
    /// point-order speed until one of them runs again.
    /// </summary>
    private         float   halfMovementSpeed;

    public abstract void    OnAttackPossible ();


    public void Start () {
        characterController     = gameObject.GetComponent<CharacterController> ();
        if (!ignoreAnimations) {
            animator            = gameObject.GetComponent<Animator> ();
            // Hashing once lets Update set the flag by int instead of hashing the string every
            // frame.
            walkAnimationHash   = Animator.StringToHash("IsWalking");
        }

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

        movementSpeed += Random.Range(-0.51f, 0.51f);

        // Set performance improvements if not already done so
        var allJoints = gameObject.GetComponentsInChildren<CharacterJoint>();
        foreach (var j in allJoints) {
            j.enablePreprocessing   = false;
        }
        
        // Taken after the armor scaling and random offset, so point orders move at half the final
        // speed.
        halfMovementSpeed = movementSpeed * 0.5f;
        setUpNewMovementSystem ();
    }

    public void StartNoWeaponChange () {
        characterController     = gameObject.GetComponent<CharacterController> ();
        if (!ignoreAnimations) {
            animator            = gameObject.GetComponent<Animator> ();
            walkAnimationHash   = Animator.StringToHash("IsWalking");
        }

        // Set performance improvements if not already done so
        var allJoints = gameObject.GetComponentsInChildren<CharacterJoint>();
        foreach (var j in allJoints) {
            j.enablePreprocessing   = false;
        }

        halfMovementSpeed = movementSpeed * 0.5f;
        setUpNewMovementSystem ();
    }

	private void setUpNewMovementSystem ()
	{
	}

	public void moveToTarget (Unit target) {
        this.target             = target;
        moveTarget              = Vector3.zero;
    }

    /// <summary>
    /// Only clears the unit target; after moveToPoint the pending moveTarget becomes the
    /// destination again on the next frame.
    /// </summary>
    public void stopMoving () {
        target                  = null;
    }

    public void moveToPoint (Vector3 point) {
        target = null;
        moveTarget              = point;
    }

    public void Update () {
        if(movementRigidbody != null) {
            movementRigidbody.velocity = Vector3.zero;
        }

        currentPos          = gameObject.transform.position;
        targetPos           = currentPos;
        moveDirection       = Vector3.zero;

        isMoving = false;

        if (target != null) {
            targetPos = target.transform.position;
            hasTarget = true;
        }
        else if (moveTarget != Vector3.zero) {
            // A zero moveTarget means no order, so a point at the world origin falls through to
            // the idle branch.
            targetPos = moveTarget;
            hasTarget = false;
        } else {
            // Ending here because we have no movement commands anyway; the walk animation ends too.
            if (!ignoreAnimations) animator.SetBool (walkAnimationHash, false);
            return;
        }

        moveDirection = targetPos - currentPos;
        // This is the full 3D distance, so height differences count toward attackDistance and
        // minAttackDistance here, unlike the flat measure AI uses.
        distance = Vector3.Distance(targetPos, currentPos);

        // Turning is skipped inside minAttackDistance. With correctAngle the heading gets 90 extra
        // degrees of yaw, and pitch is always dropped.
        if (lookAtTarget && distance > minAttackDistance) {
            if (correctAngle) {
                gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (moveDirection).eulerAngles.y) + 90, 0);
            } else {
                gameObject.transform.rotation = Quaternion.Euler (0, (Quaternion.LookRotation (moveDirection).eulerAngles.y), 0);
            }
        }

        // Doing this down here because it is the same for both followPlayer values: #RefactoringChallenge
        if(!followPlayer) {
            // Without followPlayer the unit only turns toward its destination, with no attack
            // callback and no movement.
            return;
        }
        // Fires for point orders as well as unit targets once within attackDistance plus half a
        // unit; with attackDistance 2 that means 2.5 or less.
        if (distance <= attackDistance + 0.5f) {
                OnAttackPossible ();
        }
        // Inside attackDistance a unit with a target stands still and only attacks.
        if (hasTarget && distance <= attackDistance) {
            moveDirection = Vector3.zero;
        }

        if (moveDirection.x != 0 && moveDirection.z != 0) {
            isMoving = true;
        }

        if (!ignoreAnimations) {
            if (moveDirection.x != 0 && moveDirection.z != 0) {
                animator.SetBool (walkAnimationHash, true);
            } else {
                animator.SetBool (walkAnimationHash, false);
            }
        }

        if (characterController != null) {
            // Gravity is added before normalizing, so a halted unit still takes a full-length
            // downward step, and a horizontal offset of 5 sends only about 0.45 of the speed
            // sideways.
            moveDirection.y = -9.81f;

            if (hasTarget) {
                characterController.Move (moveDirection.normalized * Time.deltaTime * movementSpeed);
            } else {
                characterController.Move (moveDirection.normalized * Time.deltaTime * halfMovementSpeed);
            }

            // A second fall step runs every frame, grounded or not, whereas AI checks isGrounded
            // first.
            characterController.Move (Vector3.down * 9.81f * Time.deltaTime);
        }
    }

    private float flatDistance (Vector3 a, Vector3 b) {
        a.y = 0;
        b.y = 0;
        return (b - a).magnitude;
    }

    /// <summary>
    /// Same one-second window as in AI; overlapping calls end at the first scheduled blockDamage.
    /// </summary>
    protected void enableDamage () {
        damageAllowed = true;
        Invoke ("blockDamage", 1);
    }

    private void blockDamage () {
        damageAllowed = false;
    }

    /// <summary>
    /// Eases toward the point by 5 × deltaTime of the remaining turn each frame, pitch included.
    /// </summary>
    public void SmoothLookAt (Vector3 pos) {
        Quaternion rotation = Quaternion.LookRotation (pos - gameObject.transform.position);
        gameObject.transform.rotation = Quaternion.Slerp (gameObject.transform.rotation, rotation, Time.deltaTime * 5f);
    }


}
