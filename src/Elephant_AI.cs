/*
 * Runs a ridden war elephant. At start it spawns a rider and links it back to this Unit; a spear
 * thrower first parks a spear on each mount point and hands the array to the rider. Each frame the
 * rider is pinned to the saddle point. The elephant steers itself toward its target or move point
 * only while its rider carries ElephantRider_AI. Update sets isRunning, and CollisionOccured deals
 * damage only while it is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class Elephant_AI : AI {

    [Header("Custom")]
    public GameObject riderPrefab;
    public GameObject riderSpawnPos;
    public Vector3 riderRotation;
    [Header("SpearThrower")]
    public bool isSpearThrower;
    public GameObject[] spearPositions;
    public GameObject spearPrefab;

    public GameObject rider;
    [HideInInspector]
    public bool isRunning;

    // Use this for initialization
    void Start () {
        // A rider assigned before Start is kept as it is; only an empty slot gets a spawned rider.
        if (rider == null) {
            if (isSpearThrower) {
                // One spear per mount point, so spears[i] sits zeroed under spearPositions[i] with
                // blockStart and deactivated set on its Weapon before the array reaches the rider.
                GameObject[] spears = new GameObject[spearPositions.Length];

                //Create Spears
                for (int i = 0; i < spears.Length; i++) {
                    GameObject spear = Instantiate<GameObject>(spearPrefab);
                    spear.transform.SetParent(spearPositions[i].transform);
                    spear.GetComponent<Weapon>().blockStart = true;
                    spear.transform.localPosition = new Vector3(0f, 0f, 0f);
                    spear.transform.localRotation = Quaternion.Euler(0f, 180f, 90f);
                    spear.GetComponent<Weapon>().deactivated = true;
                    spears[i] = spear;
                }

                // TransformPoint(Vector3.zero) is the spawn point's world position. This rotation
                // is riderRotation alone; Update adds the elephant's heading from the first frame
                // on.
                rider = Instantiate<GameObject>(riderPrefab, riderSpawnPos.transform.TransformPoint(Vector3.zero), Quaternion.Euler(riderRotation));

                (rider.GetComponent<SpearThrower_ElephantRider_AI>()).spears = spears;
            } else {
                rider = Instantiate<GameObject>(riderPrefab, riderSpawnPos.transform.TransformPoint(Vector3.zero), Quaternion.Euler(riderRotation));
            }
        }

        if (rider != null && rider.GetComponent<ElephantRider_AI>() != null) {
            (rider.GetComponent<ElephantRider_AI>()).elephant = gameObject.GetComponent<Unit>();
        }

        // When the elephant becomes a full ragdoll, its rider, if still present, does too.
        if (gameObject.GetComponent<CharacterBodyParts>() != null) gameObject.GetComponent<CharacterBodyParts>().onCreateCompleteRagdoll.AddListener(() => { if (rider != null) rider.GetComponent<CharacterBodyParts>().createCompleteRagdoll(); });

        StartNoWeaponChange();

        gameObject.tag = "Animal";
    }

    // Update is called once per frame
    void Update () {

        // The controller is fetched lazily. An elephant without one, unless told to ignore it,
        // loses its Unit, ragdolls its rider and removes this component.
        if (characterController == null && !ignoreCharacterController) {
            characterController = gameObject.GetComponent<CharacterController>();

            if (characterController == null) {
                if (gameObject.GetComponent<Unit>() != null) Destroy(gameObject.GetComponent<Unit>());
                if (rider != null && rider.GetComponent<CharacterBodyParts>() != null) rider.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                Destroy(this);
            }
        }

        if (rider != null) {
            //Auto position rider
            rider.transform.position = riderSpawnPos.transform.position;
            // Adding riderRotation to the elephant's Euler angles keeps the rider's offset fixed
            // relative to the body.
            rider.transform.rotation = Quaternion.Euler(gameObject.transform.rotation.eulerAngles + riderRotation);
            // The rider's components decide who drives. With CharacterMovementController the
            // elephant only falls under gravity, with ElephantRider_AI the movement below runs,
            // with CustomBattleEditorUnit it stays put, and any other rider is dropped.
            if (rider.GetComponent<CharacterMovementController>() != null) {
                if (characterController != null) {
                    if (!(characterController.isGrounded)) {
                        characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
                    }
                }
                return;
            } else if (rider.GetComponent<ElephantRider_AI>() != null) {
                
            } else if (rider.GetComponent<CustomBattleEditorUnit>() != null) {
                return;
            } else {
                // The movement below still runs in this frame; from the next frame the riderless
                // branch idles the elephant.
                rider = null;
            }
        } else {
            // Clearing isRunning here means a riderless elephant deals no collision damage.
            if (!ignoreAnimations) animator.SetBool("IsWalking", false);
            isRunning = false;
            return;
        }

        Vector3 forward = Vector3.zero;

        if (target != null) {
            if (Vector3.Distance(gameObject.transform.position, target.transform.position) > attackDistance) {
                forward = target.transform.position - gameObject.transform.position;
                //Look at Target
                if (lookAtTarget) {
                    Quaternion q = Quaternion.LookRotation(forward.normalized);
                    // Each frame the Lerp closes Time.deltaTime * 3 of the gap, about 0.05 at 60
                    // frames per second, so the turn eases in. Only the yaw is kept afterwards.
                    gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation * Quaternion.Euler(0, correctAngle ? -90 : 0, 0), q, Time.deltaTime * 3f);
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
                    if (correctAngle) {
                        // correctAngle adds 90 degrees for models whose forward axis is turned;
                        // the Lerp above starts from the heading without them.
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + 90, 0);
                    } else {
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
                    }
                }
            }
        } else if (moveTarget != Vector3.zero) {
            // Within half a unit of the point the order is done and the elephant stands still.
            if (flatDistance (gameObject.transform.position, moveTarget) <= 0.5f) {
                moveTarget = Vector3.zero;
            } else if (moveSlowlyTowardsFarTargets) {
                forward = moveTarget - gameObject.transform.position;
                //Look at Target
                if (lookAtTarget) {
                    Quaternion q = Quaternion.LookRotation(forward.normalized);
                    gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation * Quaternion.Euler(0, correctAngle ? -90 : 0, 0), q, Time.deltaTime * 3f);
                    gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
                    if (correctAngle) {
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y + 90, 0);
                    } else {
                        gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
                    }
                }
            }
        }

        //Move
        forward.y = -9.81f;
        if (characterController != null) {
            // Because y is fixed at -9.81 before normalizing, horizontal speed grows with
            // distance. At 5 units the vector's length is about 11.01, giving roughly 45% of
            // movementSpeed; at 50 units it is about 98%. A zero forward moves straight down.
            characterController.Move(forward.normalized * Time.deltaTime * movementSpeed);
            if (!(characterController.isGrounded)) {
                characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
            }
        }


        //Play Animation
        if (!ignoreAnimations) {
            // Only the horizontal parts count, since y was overwritten above.
            if (forward.x == 0 && forward.z == 0) {
                isRunning = false;
                animator.SetBool("IsWalking", false);
                if (rider != null) rider.GetComponent<Animator>().SetBool("IsWalking", false);
            } else {
                isRunning = true;
                animator.SetBool("IsWalking", true);
                if (rider != null) rider.GetComponent<Animator>().SetBool("IsWalking", true);
            }
        }
    }

    public override void OnAttackPossible() {
        //Nothing
    }

    /// <summary>
    /// Applies trample damage only while the elephant is walking, checked in order. A weapon that
    /// is hit gets a damage cooldown of 1 and a shield takes nothing. The own rider is skipped,
    /// another elephant loses 11 health and any other HealthComponent loses 33. Only objects
    /// without health are tested as buildings.
    /// </summary>
    public void CollisionOccured(Collision col) {
        if (!isRunning) return;

        if (col.transform.root == null) return;
        if (col.transform.root.gameObject == gameObject) return; //Ignore collisions caused by self
        if (col.transform.GetComponent<Weapon>() != null) {
            col.transform.GetComponent<Weapon>().addDamageCooldown(1);
        } else if (col.transform.GetComponent<Shield>() != null) {
            
        } else {

            if (rider != null && col.transform.root.gameObject == rider) {
                //Ignore Rider Collision
            } else if (col.transform.root.GetComponent<Elephant_AI>() != null && col.transform.root.GetComponent<HealthComponent>() != null) {
                col.transform.root.GetComponent<HealthComponent>().addDamage(11);
            } else if (col.transform.root.GetComponent<HealthComponent>() != null) {
                col.transform.root.GetComponent<HealthComponent>().addDamage(33);
            } else {
                // These three checks are independent, so a root with several building components
                // is damaged by each. The Castle also receives the exact part that was hit.
                if (col.transform.root.GetComponent<Tower>() != null) {
                    col.transform.root.GetComponent<Tower>().addDamage(100);
                }
                if (col.transform.root.GetComponent<CastleChunk>() != null) {
                    col.transform.root.GetComponent<CastleChunk>().addDamage(100);
                }
                if (col.transform.root.GetComponent<Castle>() != null) {
                    col.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, 30);
                }
            }
        }
    }
}
