/*
 * Drives one player character each frame: it switches between first- and third-person camera, lets
 * the player man a nearby siege weapon or ride a horse or elephant, and otherwise walks, turns,
 * aims, attacks and picks up weapons and shields. Three coroutines started in Start keep
 * rescanning tagged objects and publish the nearest usable shield, mount and loose weapon into
 * fields that Update reads to show HUD prompts and handle the pickup keys. Update runs one control
 * mode per frame. Siege control returns early, riding moves the mount, and only the on-foot mode
 * looks for something to man or mount. Public methods such as ThrowCurrentWeapon, OnShoot,
 * CrossbowShoot, AttackFinished and OnReloadingFinished reset animator parameters, release the
 * held weapon or spawn projectiles; nothing in this file calls them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Unity adds an Animator when this component is added, so the GetComponent&lt;Animator&gt; lookups
/// in Start and in the Animal setter have one to find.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CharacterMovementController : MonoBehaviour
{
    /// <summary>
    /// Chooses the animator throw value, the projectile speed, the HUD reload duration, the sound
    /// and whether the target line and bow crosshair appear. Melee is restored whenever the held
    /// weapon is thrown or dropped.
    /// </summary>
    public enum WeaponBehaviour
    {
        Melee,
        Bow,
        Crossbow,
        Sling,
        HandCannon
    }

    /// <summary>
    /// Walk speed in units per second. Start lowers it by 0.1 for each Armor component in the
    /// children, so three armor pieces turn 5 into 4.7.
    /// </summary>
    public float speed = 5;
    /// <summary>
    /// Added on top of speed while the sprint key is held, so with the values above the sprint
    /// speed is 4.7 + 5 = 9.7 units per second.
    /// </summary>
    public float sprintSpeed = 5;
    /// <summary>
    /// Overwritten in Start with Settings.mouseSensitivity times 10, so a sensitivity of 5 gives
    /// 50. The value set in the Inspector only lasts until then.
    /// </summary>
    public float mouseSpeed = 50f;
    /// <summary>
    /// The Weapon on this object is deactivated while a real weapon is held and is reactivated
    /// after a drop, or 0.3 seconds after a throw.
    /// </summary>
    public GameObject fistWeapon;
    /// <summary>
    /// The weapon parented to the right hand; null means the character fights with fists. The shoot
    /// methods and the drop key depend on it.
    /// </summary>
    public GameObject currentWeapon;
    /// <summary>
    /// The shield currently held, set by pickupShield. Picking up a bow, crossbow or hand cannon
    /// resets it and clears it. It is separate from sShield, which is only the nearest candidate on
    /// the ground.
    /// </summary>
    public Shield selectedShield;
    public WeaponBehaviour weaponBehaviour = WeaponBehaviour.Melee;

    /// <summary>
    /// The camera pose loaded in Start. Leaving first person restores it, and Update eases the
    /// camera back to this rotation whenever the player is neither aiming nor defending.
    /// </summary>
    [HideInInspector] public Quaternion defaultCameraRotation;
    private Vector3 defaultCameraPosition;
    private Animator an;
    private CharacterController characterController;
    private HUD hud;
    /// <summary>
    /// The distance from the manned siege weapon to its target marker. All siege types share it, it
    /// is reset to the weapon's minimum when a marker is created, and it is clamped each frame to
    /// that weapon's range.
    /// </summary>
    private float currentAimDistance = 10;
    /// <summary>
    /// The nearest loose shield within 2.5 units, published by shieldUpdate at the end of each
    /// scan; null when none was found.
    /// </summary>
    private Shield sShield;
    /// <summary>
    /// The nearest riderless horse or elephant within 6 units, published by animalUpdate at the end
    /// of each scan.
    /// </summary>
    private GameObject sAnimal;
    private bool ignoreMovement;
    /// <summary>
    /// While true, Update runs only the siege controls and returns before walking, aiming and
    /// pickups. siegeWeapon must be non-null for as long as this is set.
    /// </summary>
    public bool useSiegeWeapon;
    [HideInInspector] public GameObject siegeWeapon;
    /// <summary>
    /// The aim marker spawned from Resources for catapult, hwacha and mortar. It is destroyed when
    /// the player leaves the weapon, and on any on-foot frame where it still exists.
    /// </summary>
    [HideInInspector] public GameObject targetPoint;
    /// <summary>
    /// A snapshot taken once, one second after Start. Siege weapons spawned later are not in it,
    /// and destroyed ones compare equal to null and are filtered out in Update.
    /// </summary>
    private GameObject[] allSiegeWeapons;

    [HideInInspector] private GameObject animal;

    /// <summary>
    /// While true and no siege weapon is manned, Update steers Animal instead of the character and
    /// skips the on-foot movement.
    /// </summary>
    public bool useAnimal;
    private bool firstPersonMode;
    private LineRenderer targetLine;

    /// <summary>
    /// Assigning a mount also swaps the animator's leg layers. A horse gives Legs_Horse_Layer
    /// weight 1 and the other two layers 0, an elephant does the same for Legs_Elephant_Layer, and
    /// null restores Legs_Layer. An object with neither AI component leaves the weights unchanged.
    /// </summary>
    public GameObject Animal
    {
        get { return animal; }
        set
        {
            animal = value;

            // Any exception, for example from a missing Animator, is swallowed; the field
            // assignment above has already happened by then.
            try
            {
                // The setter can run before Start has cached the Animator, so the Animator is
                // fetched on demand here.
                if (an == null)
                {
                    an = gameObject.GetComponent<Animator>();
                }

                if (animal == null)
                {
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Layer"), 1);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Horse_Layer"), 0);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Elephant_Layer"), 0);
                }
                else if (animal.GetComponent<Elephant_AI>() != null)
                {
                    // The elephant test comes before the horse test, so an object carrying both
                    // components gets the elephant layer.
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Layer"), 0);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Horse_Layer"), 0);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Elephant_Layer"), 1);
                }
                else if (animal.GetComponent<Horse_AI>() != null)
                {
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Layer"), 0);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Horse_Layer"), 1);
                    an.SetLayerWeight(an.GetLayerIndex("Legs_Elephant_Layer"), 0);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Only the change-view key in Update toggles this flag. Projectile aiming and the target line
    /// both read it.
    /// </summary>
    public bool isFirstPerson
    {
        get { return firstPersonMode; }
    }

    /// <summary>
    /// Written only by the catapult and cannon driving code. The riding branches use a local
    /// variable of the same name, so riding never updates this field.
    /// </summary>
    [HideInInspector] public bool isMoving;

    /// <summary>
    /// The camera pose comes from PlayerPrefs. Keys that were never saved read as CameraSettings'
    /// default pose.
    /// </summary>
    void Start()
    {
        // characterController may come back null; Update checks it before calling Move.
        an = gameObject.GetComponent<Animator>();
        characterController = gameObject.GetComponent<CharacterController>();

        Camera.main.transform.localPosition = new Vector3(PlayerPrefs.GetFloat("cameraPosX", CameraSettings.defaultCameraPosition.x),
            PlayerPrefs.GetFloat("cameraPosY", CameraSettings.defaultCameraPosition.y), PlayerPrefs.GetFloat("cameraPosZ", CameraSettings.defaultCameraPosition.z));
        Camera.main.transform.localRotation = Quaternion.Euler(PlayerPrefs.GetFloat("cameraRotX", CameraSettings.defaultCameraRotation.x),
            PlayerPrefs.GetFloat("cameraRotY", CameraSettings.defaultCameraRotation.y), PlayerPrefs.GetFloat("cameraRotZ", CameraSettings.defaultCameraRotation.z));

        // These are captured after the saved pose has been applied, so leaving first person
        // returns to exactly the loaded pose rather than the scene's pose.
        defaultCameraRotation = Camera.main.transform.localRotation;
        defaultCameraPosition = Camera.main.transform.localPosition;

        // The scene needs a GameObject named HUD that carries a HUD component; otherwise this line
        // throws and the rest of Start does not run.
        hud = GameObject.Find("HUD").GetComponent<HUD>();

        // Each coroutine loops for the component's lifetime and spreads its scan over several
        // frames, so its published result can lag behind the scene by one scan.
        StartCoroutine(shieldUpdate());
        StartCoroutine(animalUpdate());
        StartCoroutine(weaponUpdate());
        // Until this runs, allSiegeWeapons stays null, and the on-foot branch of Update skips the
        // siege search.
        Invoke("getAllSiegeWeapons", 1f);

        // Each armor piece in the hierarchy costs 0.1 units per second of walk speed; ten pieces
        // would cut the default 5 to 4.
        speed -= 0.1f * gameObject.GetComponentsInChildren<Armor>().Length;
        mouseSpeed = Settings.mouseSensitivity * 10;
    }

    /// <summary>
    /// Collects the GameObjects of all five siege AI types into one array. An object carrying two
    /// of these components would appear twice.
    /// </summary>
    void getAllSiegeWeapons()
    {
        Ballista_AI[] ballistas = FindObjectsOfType<Ballista_AI>();
        Catapult_AI[] catapults = FindObjectsOfType<Catapult_AI>();
        Hwacha_AI[] hwachas = FindObjectsOfType<Hwacha_AI>();
        Mortar_AI[] mortars = FindObjectsOfType<Mortar_AI>();
        Cannon_AI[] cannons = FindObjectsOfType<Cannon_AI>();

        List<GameObject> siegeWeapons = new List<GameObject>();

        ballistas.ToList().ForEach(delegate(Ballista_AI n) { siegeWeapons.Add(n.gameObject);
                                                           });
        catapults.ToList().ForEach(delegate(Catapult_AI n) { siegeWeapons.Add(n.gameObject);
                                                           });
        hwachas.ToList().ForEach(delegate(Hwacha_AI n) { siegeWeapons.Add(n.gameObject);
                                                       });
        mortars.ToList().ForEach(delegate(Mortar_AI n) { siegeWeapons.Add(n.gameObject);
                                                       });
        cannons.ToList().ForEach(delegate(Cannon_AI n) { siegeWeapons.Add(n.gameObject);
                                                       });

        allSiegeWeapons = siegeWeapons.ToArray();
    }

    private bool quickThrowNextTime;

    /// <summary>
    /// Each frame runs in this order: view toggle, one control mode, on-foot movement, aiming or
    /// attack, pickup prompts, throw key, target line, walking animation, fall check and crosshair.
    /// Leaving the siege branch, or entering a siege weapon, ends the frame early.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(Controls.changeViewKey))
        {
            // The toggle works in every mode, including while manning a siege weapon or riding.
            firstPersonMode = !firstPersonMode;
            if (firstPersonMode)
            {
                // The camera is reparented to the head bone from CharacterArmorBones, so the
                // object must have that component with head_end assigned.
                Camera.main.transform.SetParent(gameObject.transform.GetComponent<CharacterArmorBones>()
                    .head_end.transform);
                // A fixed local pose relative to the head bone; the scale is reset because
                // SetParent keeps the world scale and would otherwise leave a compensating local
                // scale.
                Camera.main.transform.localPosition = new Vector3(-0.00184f, -0.00236f, 0);
                Camera.main.transform.localRotation = Quaternion.Euler(0, 270, 0);
                Camera.main.transform.localScale = new Vector3(1, 1, 1);
                // A closer near clip plane than the 0.3 used in third person.
                Camera.main.nearClipPlane = 0.25f;
            }
            else
            {
                // Back under the character root with the pose saved in Start, so changes made
                // while aiming are discarded.
                Camera.main.transform.SetParent(gameObject.transform);
                Camera.main.transform.localPosition = defaultCameraPosition;
                Camera.main.transform.localRotation = defaultCameraRotation;
                Camera.main.transform.localScale = new Vector3(1, 1, 1);
                Camera.main.nearClipPlane = 0.3f;
            }

            // Lets the HUD adjust itself to the new camera mode.
            hud.cameraViewChanged(firstPersonMode);
        }

        // Siege branches are chosen by which AI component is present, tested in the fixed order
        // ballista, catapult, hwacha, mortar, cannon.
        if (useSiegeWeapon)
        {
            if (siegeWeapon.GetComponent<Ballista_AI>() != null)
            {
                if (Input.GetKey(KeyCode.D))
                {
                    // A ballista turns only its ballistaMechanics child around local Z at 20
                    // degrees per second, so the base stays put. A and D held together cancel out.
                    siegeWeapon.GetComponent<Ballista_AI>().ballistaMechanics.transform.Rotate(0, 0,
                        20 * Time.deltaTime);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.GetComponent<Ballista_AI>().ballistaMechanics.transform.Rotate(0, 0,
                        -20 * Time.deltaTime);
                }

                // The HUD shows the remaining shootTimer against reloadSpeed while the timer is
                // positive.
                if (siegeWeapon.GetComponent<Ballista_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Ballista_AI>().shootTimer,
                        siegeWeapon.GetComponent<Ballista_AI>().reloadSpeed);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }
            else if (siegeWeapon.GetComponent<Catapult_AI>() != null)
            {
                // The marker is created on the first catapult frame, and the aim distance starts
                // at the weapon's minimum range.
                if (targetPoint == null)
                {
                    targetPoint =
                        Instantiate(Resources.Load<GameObject>("Prefabs/TargetPoint"));
                    currentAimDistance = siegeWeapon.GetComponent<Catapult_AI>().minAttackDistance;
                }

                // The marker is placed using the value left by the previous frame, before this
                // frame's clamp and key input.
                targetPoint.transform.position = siegeWeapon.transform.position +
                                                 siegeWeapon.transform.forward * currentAimDistance;

                // With a minimum of 10 and an attack distance of 40, a value of 8 becomes 10 and
                // 45 becomes 40.
                if (currentAimDistance < siegeWeapon.GetComponent<Catapult_AI>().minAttackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Catapult_AI>().minAttackDistance;
                }

                if (currentAimDistance > siegeWeapon.GetComponent<Catapult_AI>().attackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Catapult_AI>().attackDistance;
                }

                // Range keys change the distance by 15 units per second after the clamp, so at 40
                // with a 0.02 s frame it reads 40.3 until the next frame clamps it again.
                if (Input.GetKey(Controls.increaseRangeKey)) currentAimDistance += Time.deltaTime * 15;
                if (Input.GetKey(Controls.decreaseRangeKey)) currentAimDistance -= Time.deltaTime * 15;


                if (Input.GetKey(KeyCode.D))
                {
                    // A and D turn the whole catapult about its vertical axis at 20 degrees per
                    // second.
                    siegeWeapon.transform.Rotate(0, 20 * Time.deltaTime, 0);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, -20 * Time.deltaTime, 0);
                }

                // W and S drive the catapult through its own CharacterController at its
                // movementSpeed and play the walking animation on the character who is pushing it.
                if (Input.GetKey(KeyCode.W))
                {
                    isMoving = true;
                    siegeWeapon.GetComponent<CharacterController>().Move(siegeWeapon.transform.forward *
                                                                         Time.deltaTime *
                                                                         siegeWeapon.GetComponent<Catapult_AI>()
                                                                             .movementSpeed);
                    an.SetBool("IsWalking", true);
                }

                if (Input.GetKey(KeyCode.S))
                {
                    isMoving = true;
                    siegeWeapon.GetComponent<CharacterController>().Move(-siegeWeapon.transform.forward *
                                                                         Time.deltaTime *
                                                                         siegeWeapon.GetComponent<Catapult_AI>()
                                                                             .movementSpeed);
                    an.SetBool("IsWalking", true);
                }

                // With neither key held, both the moving flag and the animation turn off; holding
                // W and S together makes the two moves cancel while still counting as walking.
                if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S))
                {
                    isMoving = false;
                    an.SetBool("IsWalking", false);
                }

                // The catapult's reload bar is measured against lastShootTimer instead of a fixed
                // reload speed.
                if (siegeWeapon.GetComponent<Catapult_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Catapult_AI>().shootTimer,
                        siegeWeapon.GetComponent<Catapult_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }
            else if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
            {
                if (targetPoint == null)
                {
                    targetPoint =
                        Instantiate(Resources.Load<GameObject>("Prefabs/TargetPoint"));
                    // The hwacha marker is five times wider in X and Z than the prefab. It is
                    // scaled only once, when it is created.
                    targetPoint.transform.localScale = new Vector3(targetPoint.transform.localScale.x * 5,
                        targetPoint.transform.localScale.y,
                        targetPoint.transform.localScale.z * 5);
                    currentAimDistance = siegeWeapon.GetComponent<Hwacha_AI>().minAttackDistance;
                }

                targetPoint.transform.position = siegeWeapon.transform.position +
                                                 siegeWeapon.transform.forward * currentAimDistance;

                if (currentAimDistance < siegeWeapon.GetComponent<Hwacha_AI>().minAttackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Hwacha_AI>().minAttackDistance;
                }

                if (currentAimDistance > siegeWeapon.GetComponent<Hwacha_AI>().attackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Hwacha_AI>().attackDistance;
                }

                if (Input.GetKey(Controls.increaseRangeKey)) currentAimDistance += Time.deltaTime * 15;
                if (Input.GetKey(Controls.decreaseRangeKey)) currentAimDistance -= Time.deltaTime * 15;

                // The hwacha branch reads no W or S keys, so this weapon can only be turned, not
                // driven.
                if (Input.GetKey(KeyCode.D))
                {
                    siegeWeapon.transform.Rotate(0, 20 * Time.deltaTime, 0);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, -20 * Time.deltaTime, 0);
                }

                if (siegeWeapon.GetComponent<Hwacha_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Hwacha_AI>().shootTimer,
                        siegeWeapon.GetComponent<Hwacha_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }
            else if (siegeWeapon.GetComponent<Mortar_AI>() != null)
            {
                if (targetPoint == null)
                {
                    targetPoint =
                        Instantiate(Resources.Load<GameObject>("Prefabs/TargetPoint"));
                    // The mortar marker gets the same fivefold X and Z scale as the hwacha's.
                    targetPoint.transform.localScale = new Vector3(targetPoint.transform.localScale.x * 5,
                        targetPoint.transform.localScale.y,
                        targetPoint.transform.localScale.z * 5);
                    currentAimDistance = siegeWeapon.GetComponent<Mortar_AI>().minAttackDistance;
                }

                // Unlike the other weapons, the mortar marker lies along the weapon's negative
                // local up axis rather than its forward axis.
                targetPoint.transform.position = siegeWeapon.transform.position -
                                                 siegeWeapon.transform.up * currentAimDistance;

                if (currentAimDistance < siegeWeapon.GetComponent<Mortar_AI>().minAttackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Mortar_AI>().minAttackDistance;
                }

                if (currentAimDistance > siegeWeapon.GetComponent<Mortar_AI>().attackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Mortar_AI>().attackDistance;
                }

                if (Input.GetKey(Controls.increaseRangeKey)) currentAimDistance += Time.deltaTime * 15;
                if (Input.GetKey(Controls.decreaseRangeKey)) currentAimDistance -= Time.deltaTime * 15;

                if (Input.GetKey(KeyCode.D))
                {
                    // The mortar turns about its local Z axis, which matches the axis its marker
                    // is placed along.
                    siegeWeapon.transform.Rotate(0, 0, 20 * Time.deltaTime);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, 0, -20 * Time.deltaTime);
                }

                if (siegeWeapon.GetComponent<Mortar_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Mortar_AI>().shootTimer,
                        siegeWeapon.GetComponent<Mortar_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }
            else if (siegeWeapon.GetComponent<Cannon_AI>() != null)
            {
                // The cannon branch clamps the aim distance but spawns no marker and reads no
                // range keys.
                if (currentAimDistance < siegeWeapon.GetComponent<Cannon_AI>().minAttackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Cannon_AI>().minAttackDistance;
                }

                if (currentAimDistance > siegeWeapon.GetComponent<Cannon_AI>().attackDistance)
                {
                    currentAimDistance = siegeWeapon.GetComponent<Cannon_AI>().attackDistance;
                }


                if (Input.GetKey(KeyCode.D))
                {
                    siegeWeapon.transform.Rotate(0, 20 * Time.deltaTime, 0);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, -20 * Time.deltaTime, 0);
                }

                // Cannon driving works like the catapult's: W and S move through the cannon's
                // CharacterController at its own movementSpeed.
                if (Input.GetKey(KeyCode.W))
                {
                    isMoving = true;
                    siegeWeapon.GetComponent<CharacterController>().Move(siegeWeapon.transform.forward *
                                                                         Time.deltaTime *
                                                                         siegeWeapon.GetComponent<Cannon_AI>()
                                                                             .movementSpeed);
                    an.SetBool("IsWalking", true);
                }

                if (Input.GetKey(KeyCode.S))
                {
                    isMoving = true;
                    siegeWeapon.GetComponent<CharacterController>().Move(-siegeWeapon.transform.forward *
                                                                         Time.deltaTime *
                                                                         siegeWeapon.GetComponent<Cannon_AI>()
                                                                             .movementSpeed);
                    an.SetBool("IsWalking", true);
                }

                if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S))
                {
                    an.SetBool("IsWalking", false);
                    isMoving = false;
                }

                if (siegeWeapon.GetComponent<Cannon_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Cannon_AI>().shootTimer,
                        siegeWeapon.GetComponent<Cannon_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }

            // The same attack key fires whichever siege weapon is manned, but only when the
            // pointer is not over a UI element.
            if (Input.GetKeyDown(Controls.attackKey) &&
                !EventSystem.current.IsPointerOverGameObject()) //outside of hud bounds
            {
                if (siegeWeapon.GetComponent<Ballista_AI>() != null)
                {
                    // A ballista fires only when its timer has run out. The reload is then invoked
                    // after half of whatever shootTimer holds once shoot has returned.
                    if (siegeWeapon.GetComponent<Ballista_AI>().shootTimer <= 0)
                    {
                        siegeWeapon.GetComponent<Ballista_AI>().shoot(new[] {true});
                        siegeWeapon.GetComponent<Ballista_AI>()
                            .Invoke("reload", siegeWeapon.GetComponent<Ballista_AI>().shootTimer * 0.5f);
                    }
                }
                else if (siegeWeapon.GetComponent<Catapult_AI>() != null)
                {
                    // The other weapons are asked to fire on every press; any cooldown is left to
                    // their own shootFromPlayer.
                    siegeWeapon.GetComponent<Catapult_AI>().shootFromPlayer();
                }
                else if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
                {
                    siegeWeapon.GetComponent<Hwacha_AI>().shootFromPlayer();
                }
                else if (siegeWeapon.GetComponent<Mortar_AI>() != null)
                {
                    siegeWeapon.GetComponent<Mortar_AI>().shootFromPlayer();
                }
                else if (siegeWeapon.GetComponent<Cannon_AI>() != null)
                {
                    siegeWeapon.GetComponent<Cannon_AI>().shootFromPlayer();
                }
            }

            // Refreshed every siege frame with the full object name, underscores turned into
            // spaces; a "(Clone)" suffix is kept here, unlike in the on-foot prompt.
            hud.showSiegeInfo(false, siegeWeapon.name.Replace("_", " "));

            // Leaving destroys the marker, clears controlUnit on each siege AI component present,
            // drops the reference and hides both HUD panels.
            if (Input.GetKeyDown(Controls.siegeWeaponKey))
            {
                if (targetPoint != null) Destroy(targetPoint);
                useSiegeWeapon = false;

                if (siegeWeapon.GetComponent<Ballista_AI>() != null)
                {
                    siegeWeapon.GetComponent<Ballista_AI>().controlUnit = null;
                }

                if (siegeWeapon.GetComponent<Catapult_AI>() != null)
                {
                    siegeWeapon.GetComponent<Catapult_AI>().controlUnit = null;
                }

                if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
                {
                    siegeWeapon.GetComponent<Hwacha_AI>().controlUnit = null;
                }

                if (siegeWeapon.GetComponent<Mortar_AI>() != null)
                {
                    siegeWeapon.GetComponent<Mortar_AI>().controlUnit = null;
                }

                if (siegeWeapon.GetComponent<Cannon_AI>() != null)
                {
                    siegeWeapon.GetComponent<Cannon_AI>().controlUnit = null;
                }


                siegeWeapon = null;

                hud.hideSiegeInfo();
                hud.hideReloadInfo();
            }

            // Ends every siege frame here, including the frame the player leaves, so on-foot
            // movement, aiming and pickups resume on the following frame.
            return;
        }
        else if (useAnimal)
        {
            // The mount needs its own CharacterController; without one only the HUD prompt and the
            // dismount key run.
            if (Animal.GetComponent<CharacterController>() != null)
            {
                if (Animal.GetComponent<Horse_AI>() != null)
                {
                    // A local flag feeds the horse's animator; W, S, A and D each add their own
                    // move, so W plus D moves about 1.41 times faster, 6 becoming roughly 8.49
                    // units per second.
                    bool isMoving = false;
                    if (Input.GetKey(KeyCode.W))
                    {
                        Animal.GetComponent<CharacterController>().Move(Animal.transform.forward * Time.deltaTime *
                                                                        Animal.GetComponent<Horse_AI>().movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.S))
                    {
                        Animal.GetComponent<CharacterController>().Move(-Animal.transform.forward *
                                                                        Time.deltaTime *
                                                                        Animal.GetComponent<Horse_AI>()
                                                                            .movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.A))
                    {
                        Animal.GetComponent<CharacterController>().Move((-Animal.transform.right) * Time.deltaTime *
                                                                        Animal.GetComponent<Horse_AI>().movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.D))
                    {
                        Animal.GetComponent<CharacterController>().Move((Animal.transform.right) * Time.deltaTime *
                                                                        Animal.GetComponent<Horse_AI>().movementSpeed);
                        isMoving = true;
                    }

                    if (Animal.GetComponent<Horse_AI>().animator != null)
                    {
                        Animal.GetComponent<Horse_AI>().animator.SetBool("IsWalking", isMoving);
                    }


                    // The rider snaps every frame to the world position of riderSpawnPos;
                    // TransformPoint(Vector3.zero) gives that transform's own position.
                    gameObject.transform.position =
                        Animal.GetComponent<Horse_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero);
                }
                else if (Animal.GetComponent<Elephant_AI>() != null)
                {
                    // Elephant steering mirrors the horse's, using the elephant's movementSpeed
                    // along its forward and right axes.
                    bool isMoving = false;
                    if (Input.GetKey(KeyCode.W))
                    {
                        Animal.GetComponent<CharacterController>().Move(Animal.transform.forward * Time.deltaTime *
                                                                        Animal.GetComponent<Elephant_AI>()
                                                                            .movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.S))
                    {
                        Animal.GetComponent<CharacterController>().Move(-Animal.transform.forward *
                                                                        Time.deltaTime *
                                                                        Animal.GetComponent<Elephant_AI>()
                                                                            .movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.A))
                    {
                        Animal.GetComponent<CharacterController>().Move((-Animal.transform.right) * Time.deltaTime *
                                                                        Animal.GetComponent<Elephant_AI>()
                                                                            .movementSpeed);
                        isMoving = true;
                    }

                    if (Input.GetKey(KeyCode.D))
                    {
                        Animal.GetComponent<CharacterController>().Move((Animal.transform.right) * Time.deltaTime *
                                                                        Animal.GetComponent<Elephant_AI>()
                                                                            .movementSpeed);
                        isMoving = true;
                    }

                    if (Animal.GetComponent<Elephant_AI>().animator != null)
                    {
                        Animal.GetComponent<Elephant_AI>().animator.SetBool("IsWalking", isMoving);
                        // isRunning is set on every riding frame while the elephant has an
                        // animator, and it is cleared only on dismount.
                        Animal.GetComponent<Elephant_AI>().isRunning = true;
                    }


                    gameObject.transform.position =
                        Animal.GetComponent<Elephant_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero);
                }

                // Horizontal mouse movement turns the mount itself, and the rider follows through
                // the position snap above.
                Animal.transform.Rotate(0, Input.GetAxis("Mouse X") * Time.deltaTime * mouseSpeed, 0);
            }

            // Any mount whose name does not contain "Horse" is labelled as an elephant.
            hud.showAnimalInfo(false, Animal.name.Contains("Horse") ? "Horse" : "Elephant");


            // Dismounting clears the rider link on whichever AI the mount has. An elephant also
            // lifts the character one unit, then the setter restores the normal leg layer.
            if (Input.GetKeyDown(Controls.animalKey))
            {
                useAnimal = false;

                if (Animal.GetComponent<Horse_AI>() != null)
                {
                    Animal.GetComponent<Horse_AI>().rider = null;
                }

                if (Animal.GetComponent<Elephant_AI>() != null)
                {
                    Animal.GetComponent<Elephant_AI>().isRunning = false;
                    Animal.GetComponent<Elephant_AI>().rider = null;
                    gameObject.transform.position = new Vector3(gameObject.transform.position.x,
                        gameObject.transform.position.y + 1, gameObject.transform.position.z);
                }


                Animal = null;

                hud.hideAnimalInfo();
            }
        }
        else
        {
            // A marker left from a siege weapon is removed on any frame spent on foot.
            if (targetPoint != null) Destroy(targetPoint);

            if (allSiegeWeapons != null && allSiegeWeapons.Length > 0)
            {
                // Sorts every cached siege weapon still there by distance each frame to find the
                // nearest one; with none left it is null.
                GameObject sSiegeWeapon = allSiegeWeapons.Where(n => n != null).OrderBy(n =>
                        Vector3.Distance(gameObject.transform.position, n.transform.position))
                    .FirstOrDefault();
                if (sSiegeWeapon != null)
                {
                    // The weapon counts as taken when the first matching AI type already has a
                    // controlUnit, whether that is another unit or this one.
                    bool alreadyOccupied = false;

                    if (sSiegeWeapon.GetComponent<Ballista_AI>() != null)
                    {
                        if (sSiegeWeapon.GetComponent<Ballista_AI>().controlUnit != null)
                        {
                            alreadyOccupied = true;
                        }
                    }
                    else if (sSiegeWeapon.GetComponent<Catapult_AI>() != null)
                    {
                        if (sSiegeWeapon.GetComponent<Catapult_AI>().controlUnit != null)
                        {
                            alreadyOccupied = true;
                        }
                    }
                    else if (sSiegeWeapon.GetComponent<Hwacha_AI>() != null)
                    {
                        if (sSiegeWeapon.GetComponent<Hwacha_AI>().controlUnit != null)
                        {
                            alreadyOccupied = true;
                        }
                    }
                    else if (sSiegeWeapon.GetComponent<Mortar_AI>() != null)
                    {
                        if (sSiegeWeapon.GetComponent<Mortar_AI>().controlUnit != null)
                        {
                            alreadyOccupied = true;
                        }
                    }
                    else if (sSiegeWeapon.GetComponent<Cannon_AI>() != null)
                    {
                        if (sSiegeWeapon.GetComponent<Cannon_AI>().controlUnit != null)
                        {
                            alreadyOccupied = true;
                        }
                    }

                    // Only the single nearest weapon is tested. If it is taken or more than 5
                    // units away, no prompt appears even when a free weapon is also within 5
                    // units.
                    if (Vector3.Distance(sSiegeWeapon.transform.position, gameObject.transform.position) < 5f &&
                        !alreadyOccupied)
                    {
                        string weaponName = sSiegeWeapon.name;
                        // Spawned copies carry a "(Clone)" suffix, which is cut off for the
                        // prompt, so "Catapult(Clone)" shows as "Catapult".
                        if (weaponName.IndexOf("(Clone)") != -1)
                        {
                            weaponName = sSiegeWeapon.name.Remove(sSiegeWeapon.name.IndexOf("(Clone)"));
                        }

                        hud.showSiegeInfo(true, weaponName);

                        if (Input.GetKeyDown(Controls.siegeWeaponKey))
                        {
                            // Manning hands control of each siege AI component present to this
                            // Unit and sets deactivated on it.
                            siegeWeapon = sSiegeWeapon;
                            useSiegeWeapon = true;

                            if (siegeWeapon.GetComponent<Ballista_AI>() != null)
                            {
                                siegeWeapon.GetComponent<Ballista_AI>().controlUnit = gameObject.GetComponent<Unit>();
                                siegeWeapon.GetComponent<Ballista_AI>().deactivated = true;
                            }

                            if (siegeWeapon.GetComponent<Catapult_AI>() != null)
                            {
                                siegeWeapon.GetComponent<Catapult_AI>().controlUnit = gameObject.GetComponent<Unit>();
                                siegeWeapon.GetComponent<Catapult_AI>().deactivated = true;
                            }

                            if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
                            {
                                siegeWeapon.GetComponent<Hwacha_AI>().controlUnit = gameObject.GetComponent<Unit>();
                                siegeWeapon.GetComponent<Hwacha_AI>().deactivated = true;
                            }

                            if (siegeWeapon.GetComponent<Mortar_AI>() != null)
                            {
                                siegeWeapon.GetComponent<Mortar_AI>().controlUnit = gameObject.GetComponent<Unit>();
                                siegeWeapon.GetComponent<Mortar_AI>().deactivated = true;
                            }

                            if (siegeWeapon.GetComponent<Cannon_AI>() != null)
                            {
                                siegeWeapon.GetComponent<Cannon_AI>().controlUnit = gameObject.GetComponent<Unit>();
                                siegeWeapon.GetComponent<Cannon_AI>().deactivated = true;
                            }

                            an.SetBool("IsWalking", false);

                            hud.hideSiegeInfo();
                            // Ends the frame before walking code can move the character away from
                            // the weapon it has just taken.
                            return;
                        }
                    }
                    else
                    {
                        hud.hideSiegeInfo();
                    }
                }
            }

            // The mount prompt can appear on the same frame as the siege prompt; each uses its own
            // key.
            if (sAnimal != null)
            {
                hud.showAnimalInfo(true, sAnimal.name.Contains("Horse") ? "Horse" : "Elephant");

                if (Input.GetKeyDown(Controls.animalKey))
                {
                    useAnimal = true;

                    if (sAnimal.GetComponent<Unit>() != null)
                    {
                        // The mount takes on the rider's unitType when it has a Unit. This line
                        // expects the character itself to have a Unit.
                        sAnimal.GetComponent<Unit>().unitType = gameObject.GetComponent<Unit>().unitType;
                    }

                    // Assigning through the property switches the leg layers before the rider link
                    // is set below.
                    Animal = sAnimal;

                    if (Animal.GetComponent<Elephant_AI>() != null)
                    {
                        Animal.GetComponent<Elephant_AI>().rider = gameObject;
                    }

                    if (Animal.GetComponent<Horse_AI>() != null)
                    {
                        Animal.GetComponent<Horse_AI>().rider = gameObject;
                    }

                    hud.hideAnimalInfo();
                }
            }
            else
            {
                hud.hideAnimalInfo();
            }
        }


        // Stays zero while manning or riding, which also keeps the walking animation off further
        // down.
        Vector3 movement = Vector3.zero;

        if (!useSiegeWeapon && !useAnimal)
        {
            if (Input.GetKey(Controls.sprintKey))
            {
                // Forward input moves along local negative X and sideways input along local Z;
                // full forward at speed 5 with a 0.02 s frame gives x = -0.1.
                movement = new Vector3(-Input.GetAxis("Vertical") * Time.deltaTime * (speed + sprintSpeed), 0,
                    Input.GetAxis("Horizontal") * Time.deltaTime * (speed + sprintSpeed));
            }
            else
            {
                movement = new Vector3(-Input.GetAxis("Vertical") * Time.deltaTime * speed, 0,
                    Input.GetAxis("Horizontal") * Time.deltaTime * speed);
            }


            movement = gameObject.transform.TransformDirection(movement);

            // Gravity is a constant step, not an acceleration: 9.81 times deltaTime downward,
            // 0.196 units at 0.02 s, added in world space after the direction transform.
            movement.y -= Time.deltaTime * 9.81f;

            if (characterController != null)
            {
                characterController.Move(movement);
            }
        }

        // The mouse's horizontal turn for this frame; it either rotates the camera while aiming or
        // turns the body otherwise.
        float delta = Input.GetAxis("Mouse X") * Time.deltaTime * mouseSpeed;

        // While aiming, the mouse turns the third-person camera and leaves the body alone; in
        // first person the camera rides the head bone and is not turned here.
        if (Input.GetKey(Controls.aimKey))
        {
            if (!firstPersonMode)
            {
                Camera.main.transform.Rotate(new Vector3(-Input.GetAxis("Mouse Y") * Time.deltaTime * mouseSpeed,
                    delta, 0));
            }

            if (Input.GetKeyDown(Controls.attackKey))
            {
                int type = 1;

                // The attack direction comes from camera yaw, which eulerAngles keeps in 0 to 360:
                // above 300 gives 2, below 240 gives 3, otherwise 1. A yaw of 270 yields 1 and 310
                // yields 2.
                if (Camera.main.transform.localRotation.eulerAngles.y > 300)
                {
                    type = 2;
                }
                else if (Camera.main.transform.localRotation.eulerAngles.y < 240)
                {
                    type = 3;
                }

                // Clears any pending drop so the throw triggered here uses the aimed force in
                // ThrowCurrentWeapon.
                quickThrowNextTime = false;

                if (weaponBehaviour == WeaponBehaviour.Melee)
                {
                    an.SetInteger("IsThrowingWeapon", type);
                }
                else
                {
                    // Ranged weapons always use throw type 1, whatever the camera angle.
                    an.SetInteger("IsThrowingWeapon", 1);
                }
            }
        }
        else if (!Input.GetKey(Controls.defendKey))
        {
            // The pickup prompt is hidden first, but the weapon check further down can show it
            // again in the same frame.
            hud.hidePickupInfo();

            if (!firstPersonMode)
            {
                // The camera eases back toward its default rotation: a factor of 5 times deltaTime
                // closes about 10 percent of the gap per frame at 0.02 s.
                Camera.main.transform.localRotation = Quaternion.Lerp(Camera.main.transform.localRotation,
                    defaultCameraRotation,
                    Time.deltaTime * 5f);
            }

            // The full turn rate applies only when both world X and Z of the movement are nonzero;
            // otherwise the body turns at half speed.
            if (movement.x != 0 && movement.z != 0)
            {
                gameObject.transform.Rotate(new Vector3(0, delta, 0));
            }
            else
            {
                gameObject.transform.Rotate(new Vector3(0, delta * 0.5f, 0));
            }

            if (Input.GetKeyDown(Controls.attackKey) &&
                !EventSystem.current.IsPointerOverGameObject()) //outside of hud bounds
            {
                // The helper component plays the swing; the pointer test keeps clicks on the HUD
                // from attacking.
                gameObject.GetComponent<CharacterAnimationHelper>().attack();
            }
        }

        // selectedWeapon comes from weaponUpdate and can lag by one scan. Pressing the key while
        // aiming or riding still picks it up.
        if (selectedWeapon != null)
        {
            hud.showPickupInfo(selectedWeapon.GetComponent<Weapon>());

            if (Input.GetKeyDown(Controls.pickupWeaponKey))
            {
                pickupWeapon(selectedWeapon.GetComponent<Weapon>());
                quickThrowNextTime = false;
                hud.hidePickupInfo();
            }
        }
        else
        {
            hud.hidePickupInfo();
        }

        if (sShield != null)
        {
            // Shields are offered only while the melee behaviour is active; with a ranged weapon
            // the prompt is neither shown nor hidden here.
            if (weaponBehaviour == WeaponBehaviour.Melee)
            {
                hud.showPickupShieldInfo(sShield);
                if (Input.GetKeyDown(Controls.pickupShieldKey))
                {
                    pickupShield(sShield);
                    hud.hidePickupShieldInfo();
                }
            }
        }
        else
        {
            hud.hidePickupShieldInfo();
        }

        // Marks the next throw as a quick drop and starts the throw animation; ThrowCurrentWeapon
        // reads the flag when it releases the weapon.
        if (Input.GetKeyDown(Controls.dropKey) && currentWeapon != null)
        {
            quickThrowNextTime = true;
            an.SetInteger("IsThrowingWeapon", 1);
        }

        // The aim line is drawn for ranged behaviours in third person only; switching to first
        // person or melee destroys it.
        if (weaponBehaviour != WeaponBehaviour.Melee && !isFirstPerson)
        {
            if (targetLine == null)
            {
                // Created on demand as a separate root object, so it does not move with the
                // character's hierarchy.
                targetLine = new GameObject("TargetLine").AddComponent<LineRenderer>();
                targetLine.useWorldSpace = true;
                targetLine.transform.localScale = new Vector3(1, 1, 1);
                targetLine.startWidth = 0.1f;
                targetLine.endWidth = 0.1f;
                targetLine.sharedMaterial = Resources.Load<Material>("Materials/TargetLine_Material");
            }

            targetLine.transform.position =
                gameObject.GetComponent<CharacterAnimationHelper>().headBone.transform.TransformPoint(Vector3.zero) +
                new Vector3(0.2f, 0, 0);

            // The line runs 20 units from the head bone along its negative right axis, the same
            // direction used for third-person projectile velocity.
            Vector3 pos = gameObject.GetComponent<CharacterAnimationHelper>().headBone.transform.position;
            targetLine.SetPositions(new[]
            {pos, pos - gameObject.GetComponent<CharacterAnimationHelper>().headBone.right * 20});
        }
        else if (targetLine != null)
        {
            // This destroys the "TargetLine" object with its LineRenderer.
            Destroy(targetLine.gameObject);
        }


        // Uses the same test as the turn rate: the animation counts as walking only when both
        // world X and Z are nonzero. While riding, movement stays zero, so the rider never walks.
        if (movement.x != 0 && movement.z != 0)
        {
            an.SetBool("IsWalking", true);
        }
        else
        {
            an.SetBool("IsWalking", false);
        }

        // Falling below a height of -100 builds the ragdoll, and does so on every frame the
        // character stays below that height.
        if (gameObject.transform.position.y < -100)
        {
            gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
        }

        // The bow crosshair is shown for every ranged behaviour, in first person too.
        if (weaponBehaviour == WeaponBehaviour.Melee)
        {
            hud.hideBowCrosshair();
        }
        else
        {
            hud.showBowCrosshair();
        }
    }

    /// <summary>
    /// Each pass gathers every Shield-tagged object, waits a frame, then keeps the nearest one that
    /// has no parent and lies within 2.5 units. Held shields are parented, so they never qualify.
    /// sShield is written only once the pass is complete.
    /// </summary>
    IEnumerator shieldUpdate()
    {
        while (true)
        {
            GameObject selectedShield = null;
            GameObject[] shields = GameObject.FindGameObjectsWithTag("Shield");
            // Objects destroyed during this wait or the later ones show up as null and are skipped
            // by the check below.
            yield return null;

            for (int i = 0; i < shields.Length; i++)
            {
                if (shields[i] != null && shields[i].transform.parent == null &&
                    Vector3.Distance(gameObject.transform.position, shields[i].transform.position) < 2.5f)
                {
                    if (selectedShield == null)
                    {
                        selectedShield = shields[i];
                    }
                    else if (Vector3.Distance(gameObject.transform.position, selectedShield.transform.position) >
                             Vector3.Distance(gameObject.transform.position, shields[i].transform.position))
                    {
                        selectedShield = shields[i];
                    }
                }

                // Yields at indices 0, 10, 20 and so on, so 25 shields take three extra frames to
                // scan.
                if (i % 10 == 0) yield return null;
            }

            if (selectedShield == null)
            {
                sShield = null;
            }
            else
            {
                sShield = selectedShield.GetComponent<Shield>();
            }
        }
    }

    /// <summary>
    /// Keeps the nearest horse or elephant without a rider within 6 units. Yielding after every
    /// element means 30 animals take about 32 frames per pass.
    /// </summary>
    IEnumerator animalUpdate()
    {
        while (true)
        {
            GameObject selectedAnimal = null;
            GameObject[] animals = GameObject.FindGameObjectsWithTag("Animal");
            yield return null;

            for (int i = 0; i < animals.Length; i++)
            {
                if (animals[i] != null)
                {
                    bool mountable = true;

                    if (animals[i].GetComponent<Horse_AI>() != null)
                    {
                        if (animals[i].GetComponent<Horse_AI>().rider != null)
                        {
                            mountable = false;
                        }
                    }
                    else if (animals[i].GetComponent<Elephant_AI>() != null)
                    {
                        if (animals[i].GetComponent<Elephant_AI>().rider != null)
                        {
                            mountable = false;
                        }
                    }
                    else
                    {
                        // Tagged animals with neither horse nor elephant AI can never be mounted.
                        mountable = false;
                    }

                    if (mountable &&
                        Vector3.Distance(gameObject.transform.position, animals[i].transform.position) < 6f)
                    {
                        if (selectedAnimal == null)
                        {
                            selectedAnimal = animals[i];
                        }
                        else if (Vector3.Distance(gameObject.transform.position, selectedAnimal.transform.position) >
                                 Vector3.Distance(gameObject.transform.position, animals[i].transform.position))
                        {
                            selectedAnimal = animals[i];
                        }
                    }
                }

                yield return null;
            }

            // Written only at the end of a pass, so a mount that just left range can still be
            // offered until the next pass ends.
            sAnimal = selectedAnimal;
            yield return null;
        }
    }

    /// <summary>
    /// The nearest loose weapon within 3.5 units, written by weaponUpdate and read by Update's
    /// pickup prompt.
    /// </summary>
    GameObject selectedWeapon;

    /// <summary>
    /// Every Weapon-tagged object must carry a Weapon component; otherwise the deactivated check
    /// throws and this coroutine stops for good.
    /// </summary>
    IEnumerator weaponUpdate()
    {
        while (true)
        {
            GameObject[] allWeapons = GameObject.FindGameObjectsWithTag("Weapon");
            yield return null;

            GameObject sWeapon = null;

            for (int i = 0; i < allWeapons.Length; i++)
            {
                // Only deactivated weapons are candidates, and a weapon leaves that state when
                // pickupWeapon activates it in a hand.
                if (allWeapons[i] != null && allWeapons[i].GetComponent<Weapon>().deactivated &&
                    Vector3.Distance(gameObject.transform.position, allWeapons[i].transform.position) < 3.5f)
                {
                    if (sWeapon == null)
                    {
                        sWeapon = allWeapons[i];
                    }
                    else if (Vector3.Distance(gameObject.transform.position, sWeapon.transform.position) >
                             Vector3.Distance(gameObject.transform.position, allWeapons[i].transform.position))
                    {
                        sWeapon = allWeapons[i];
                    }
                }

                // Yields on every tenth index as shieldUpdate does, spreading large weapon lists
                // over several frames.
                if (i % 10 == 0) yield return null;
            }

            if (sWeapon == null)
            {
                selectedWeapon = null;
            }
            else
            {
                selectedWeapon = sWeapon;
            }
        }
    }

    /// <summary>
    /// Resets the throw parameter, then releases the held weapon into physics. An aimed throw
    /// pushes it along the camera's forward axis and a quick drop pushes it along the character's
    /// negative right axis. quickThrowNextTime is cleared even when no weapon is held.
    /// </summary>
    public void ThrowCurrentWeapon()
    {
        an.SetInteger("IsThrowingWeapon", 0);

        if (currentWeapon != null)
        {
            // Records who threw the weapon before it is detached.
            currentWeapon.GetComponent<Weapon>().lastOwner = gameObject;
            currentWeapon.transform.SetParent(null);

            // Collisions with the collider on the right hand's parent are ignored so the weapon
            // does not hit its thrower; any failure, such as a missing collider, is swallowed.
            try
            {
                foreach (Collider c in currentWeapon.GetComponentsInChildren<Collider>())
                {
                    Physics.IgnoreCollision(c,
                        gameObject.GetComponent<CharacterBodyParts>().rightHand.transform.parent
                            .GetComponent<Collider>());
                }
            }
            catch
            {
            }

            // Full physics is restored: gravity on, non-kinematic, all constraints lifted, undoing
            // what pickupWeapon set.
            currentWeapon.GetComponent<Rigidbody>().useGravity = true;
            currentWeapon.GetComponent<Rigidbody>().isKinematic = false;
            currentWeapon.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

            if (!quickThrowNextTime)
            {
                // A force of 1000 is applied with AddForce's default force mode, so the resulting
                // speed depends on the weapon's mass.
                currentWeapon.GetComponent<Rigidbody>()
                    .AddForce(Camera.main.transform.forward * 1000);
            }
            else
            {
                currentWeapon.GetComponent<Rigidbody>().AddForce(-gameObject.transform.right * 1000);
            }

            currentWeapon.GetComponent<Weapon>().throwWeapon();
            currentWeapon = null;

            // Fists come back 0.3 seconds after a throw, while DropCurrentWeapon restores them at
            // once.
            Invoke("modifyFistWeapon", 0.3f);
            weaponBehaviour = CharacterMovementController.WeaponBehaviour.Melee;
        }

        quickThrowNextTime = false;
    }

    void modifyFistWeapon()
    {
        gameObject.GetComponent<CharacterAnimationHelper>().WeaponChanged(null);
        fistWeapon.GetComponent<Weapon>().deactivated = false;
    }

    /// <summary>
    /// Unlike a throw, the weapon is handed back to its own resetWeapon with no force applied, and
    /// the fists are enabled immediately.
    /// </summary>
    public void DropCurrentWeapon()
    {
        an.SetInteger("IsThrowingWeapon", 0);

        if (currentWeapon != null)
        {
            currentWeapon.GetComponent<Weapon>().resetWeapon();
            currentWeapon = null;
            gameObject.GetComponent<CharacterAnimationHelper>().WeaponChanged(null);
            fistWeapon.GetComponent<Weapon>().deactivated = false;
            weaponBehaviour = CharacterMovementController.WeaponBehaviour.Melee;
        }
    }

    /// <summary>
    /// Clears the attack parameter; nothing in this file sets IsAttacking.
    /// </summary>
    public void AttackFinished()
    {
        an.SetInteger("IsAttacking", 0);
    }

    /// <summary>
    /// The previous weapon is detached and reset rather than thrown. The new one is frozen in the
    /// right hand at its default hold pose, and the fists are disabled. Only objects of exactly
    /// DistanceWeapon type change the behaviour to ranged.
    /// </summary>
    public void pickupWeapon(Weapon weapon)
    {
        if (currentWeapon != null)
        {
            currentWeapon.transform.SetParent(null);
            currentWeapon.GetComponent<Weapon>().resetWeapon();
        }

        currentWeapon = weapon.gameObject;

        // Non-kinematic but with every constraint frozen and gravity off, so the weapon follows
        // the hand through its parent.
        weapon.GetComponent<Rigidbody>().useGravity = false;
        weapon.GetComponent<Rigidbody>().isKinematic = false;
        weapon.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;

        weapon.transform.SetParent(gameObject.GetComponent<CharacterBodyParts>().rightHand.transform);
        weapon.transform.localPosition = weapon.defaultHoldPosition;
        weapon.transform.localRotation = Quaternion.Euler(weapon.defaultHoldRotation);
        weapon.deactivated = false;

        weapon.currentOwner = gameObject;

        weapon.pickedUpWeapon();
        gameObject.GetComponent<CharacterAnimationHelper>().WeaponChanged(weapon);

        fistWeapon.GetComponent<Weapon>().deactivated = true;

        // The exact type comparison sends subclasses of DistanceWeapon to the melee branch. A
        // DistanceWeapon of another WeaponType leaves weaponBehaviour as it was.
        if (weapon.GetType() == typeof(DistanceWeapon))
        {
            DistanceWeapon distanceWeapon = (DistanceWeapon) weapon;
            if (distanceWeapon.type == WeaponType.Bow)
            {
                weaponBehaviour = CharacterMovementController.WeaponBehaviour.Bow;
                // Bow, crossbow and hand cannon each free the left hand by resetting and releasing
                // the held shield.
                if (selectedShield != null)
                {
                    selectedShield.resetShield();
                    selectedShield = null;
                }
            }
            else if (distanceWeapon.type == WeaponType.Crossbow)
            {
                weaponBehaviour = CharacterMovementController.WeaponBehaviour.Crossbow;
                if (selectedShield != null)
                {
                    selectedShield.resetShield();
                    selectedShield = null;
                }
            }
            else if (distanceWeapon.type == WeaponType.HandCannon)
            {
                weaponBehaviour = CharacterMovementController.WeaponBehaviour.HandCannon;
                if (selectedShield != null)
                {
                    selectedShield.resetShield();
                    selectedShield = null;
                }
            }
        }
        else
        {
            weaponBehaviour = CharacterMovementController.WeaponBehaviour.Melee;
        }
    }

    /// <summary>
    /// Any shield already in the hierarchy is reset before the new one is attached under the first
    /// child of the left hand bone and frozen there as a kinematic body.
    /// </summary>
    public void pickupShield(Shield shield)
    {
        if (gameObject.GetComponentInChildren<Shield>() != null)
        {
            gameObject.GetComponentInChildren<Shield>().resetShield();
        }

        shield.transform.SetParent(
            gameObject.GetComponent<CharacterAnimationHelper>().leftHandBone.transform.GetChild(0));
        shield.transform.localPosition = shield.defaultHoldPosition;
        shield.transform.localRotation = Quaternion.Euler(shield.defaultHoldRotation);

        shield.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        shield.GetComponent<Rigidbody>().useGravity = false;
        shield.GetComponent<Rigidbody>().isKinematic = true;

        shield.pickedUpShield();
        selectedShield = shield;
    }

    /// <summary>
    /// Fires with power 50, but only while the crossbow behaviour is active.
    /// </summary>
    public void CrossbowShoot()
    {
        if (weaponBehaviour == WeaponBehaviour.Crossbow)
        {
            shootArrow(50);
        }
    }

    /// <summary>
    /// Power follows the behaviour: 50 for a bow, 100 for a sling and 200 for a hand cannon.
    /// Crossbow and melee fire nothing here.
    /// </summary>
    public void OnShoot()
    {
        if (weaponBehaviour == WeaponBehaviour.Bow)
        {
            shootArrow(50f);
        }

        if (weaponBehaviour == WeaponBehaviour.Sling)
        {
            shootArrow(100f);
        }

        if (weaponBehaviour == WeaponBehaviour.HandCannon)
        {
            shootArrow(200f);
        }
    }

    /// <summary>
    /// Needs currentWeapon to carry a DistanceWeapon. It spawns the projectile, makes it ignore the
    /// shooter's and the mount's colliders, places and aims it, sets its velocity, then starts the
    /// reload animation, the HUD reload bar and the sound.
    /// </summary>
    private void shootArrow(float power)
    {
        DistanceWeapon w = currentWeapon.GetComponent<DistanceWeapon>();

        // Later the projectile is first turned toward this point, 30 units along the character's
        // right axis with Y forced to 0.
        Vector3 camPos = (gameObject.transform.right * 30);

        GameObject bulletGo = Instantiate(w.bulletPrefab);

        Collider[] ownColliders = gameObject.GetComponentsInChildren<Collider>();

        if (Animal != null)
        {
            // While mounted, the mount's colliders are added so the projectile cannot hit the
            // animal being ridden.
            ownColliders = ownColliders.Concat(Animal.GetComponentsInChildren<Collider>()).ToArray();
        }

        for (int i = 0; i < ownColliders.Length; i++)
        {
            Physics.IgnoreCollision(bulletGo.GetComponent<Collider>(), ownColliders[i]);
        }

        Physics.IgnoreCollision(bulletGo.GetComponent<Collider>(), gameObject.GetComponent<CharacterController>());

        // The projectile goes on the layer named Projectile_Collider, so that layer must exist in
        // the project.
        bulletGo.layer = LayerMask.NameToLayer("Projectile_Collider");

        bulletGo.transform.position = w.bulletSpawnPosition.transform.TransformPoint(Vector3.zero);
        bulletGo.transform.LookAt(new Vector3(camPos.x, 0, camPos.z));

        // A crossbow bolt is tilted -90 degrees on X; a bow arrow also turns 90 degrees on Y.
        if (weaponBehaviour == CharacterMovementController.WeaponBehaviour.Crossbow)
        {
            bulletGo.transform.Rotate(new Vector3(-90, 0, 0));
        }
        else if (weaponBehaviour == CharacterMovementController.WeaponBehaviour.Bow)
        {
            bulletGo.transform.Rotate(new Vector3(-90, 90, 0));
            // Under the bow behaviour, damage is quadrupled unless the weapon's name contains
            // "Sling"; a damage of 10 becomes 40.
            if (!currentWeapon.name.Contains("Sling"))
            {
                bulletGo.GetComponent<Projectile>().damage *= 4;
            }
        }

        // Speed equals the power, 50 units per second for a bow, along the camera's forward axis
        // in first person or the head bone's negative right axis in third person.
        if (firstPersonMode)
        {
            bulletGo.GetComponent<Rigidbody>().velocity = Camera.main.transform.forward.normalized * power;
        }
        else
        {
            bulletGo.GetComponent<Rigidbody>().velocity = (-gameObject.GetComponent<CharacterAnimationHelper>()
                .headBone.transform.right).normalized * power;
        }


        an.SetBool("IsReloading", true);

        // Sets how long the HUD reload bar animates; the hand cannon's bar runs longer than the
        // others. Melee shows no bar, and an enum value outside the declared ones throws.
        switch (weaponBehaviour)
        {
            case CharacterMovementController.WeaponBehaviour.Melee:
                // no reload
                break;
            case CharacterMovementController.WeaponBehaviour.Bow:
                hud.autoLerpReload(2.08f);
                break;
            case CharacterMovementController.WeaponBehaviour.Crossbow:
                hud.autoLerpReload(2.08f);
                break;
            case CharacterMovementController.WeaponBehaviour.Sling:
                hud.autoLerpReload(2.08f);
                break;
            case CharacterMovementController.WeaponBehaviour.HandCannon:
                hud.autoLerpReload(6.9263997f);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Crossbow and hand cannon have their own sounds; bow and sling share the bow sound.
        if (weaponBehaviour == CharacterMovementController.WeaponBehaviour.Crossbow)
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow,
                gameObject.transform.position, 1f);
        }
        else if (weaponBehaviour == CharacterMovementController.WeaponBehaviour.HandCannon)
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.HandCannon_Shot,
                gameObject.transform.position, 1f);
        }
        else
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, gameObject.transform.position, 1f);
        }
    }

    /// <summary>
    /// Clears both the shooting and the reloading flags, which ends the reload that shootArrow
    /// started.
    /// </summary>
    public void OnReloadingFinished()
    {
        an.SetBool("IsShooting", false);
        an.SetBool("IsReloading", false);
    }
}
