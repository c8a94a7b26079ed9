/*
 * Runs the custom battle editor scene. Start wires the editor's controls, builds the first terrain
 * and fills the pick lists. Update then handles drag and click selection while nothing is being
 * placed, and otherwise moves, turns and places a preview of the chosen troop, object or special
 * piece. preparePreviewObject turns each placed prefab instance into an inert editor object tagged
 * with CustomBattleEditorUnit or CustomBattleCustomObject plus an id, and selection, saving, bulk
 * deletion and unit counting find objects through those two components. Placements and deletions
 * go onto undoData for revertStep. Battles are saved to and loaded from XML as CustomBattleData,
 * and the play button hands the same snapshot to CustomBattleEditorRuntimeData before switching
 * scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

/// <summary>
/// Unity calls Start once before the first Update, and calls Update and OnGUI every frame after
/// that. Most fields below are inspector references that Start uses without null checks, so each
/// one must be assigned in the scene.
/// </summary>
public class CustomBattleEditor : MonoBehaviour
{
    public Button loadButton;
    public Button saveButton;
    public Button saveAsButton;
    public Button playButton;
    public Button revertButton;
    public Button randomBattleButton;
    public Button helpButton;
    public GameObject helpPanel;
    /// <summary>
    /// One browser serves both load and save. Init(true) opens it to pick an existing file, and the
    /// choice arrives through onFileOpen. Init(false) opens it to name a file, and the name arrives
    /// through onFileCreated. Start connects both events to this editor.
    /// </summary>
    public UI_FileBrowser fileBrowser;

    /// <summary>
    /// Creates the terrain object that requestTerrainRebuild keeps in currentTerrain, and switches
    /// day or night lighting when the night toggle changes.
    /// </summary>
    public RandomEnvironmentGenerator environmentGenerator;

    /// <summary>
    /// Fills the terrain with a random battle. Completion is reported through onBattleCreated,
    /// which the random battle button connects to hideAsyncOperation.
    /// </summary>
    public RandomBattleGenerator battleGenerator;

    public MessageSystem messageSystem;

    /// <summary>
    /// Holds the player's loadout choices. Its OnValueChanged handler, set up in Start, rebuilds
    /// the player's weapon, shield, armor, mount or siege weapon from them.
    /// </summary>
    public EquipmentPanel equipmentPanel;
    public Button equipmentButton;

    [Header("Settings")]
    public Dropdown terrainTypeDropdown;
    public Toggle flatTerrainToggle;
    public Toggle grassToggle;
    public Toggle rocksToggle;
    public Toggle treesToggle;
    public Toggle weatherToggle;
    public Toggle nightToggle;
    public Dropdown cloudsAmountDropdown;
    public Button newTerrainSeedButton;
    public Toggle spectateOnlyToggle;
    public Toggle teamkillEnabledToggle;
    public Dropdown gamemodeDropdown;
    public Button placePlayerButton;
    public Button placeTargetObjectButton;
    public Button placeKingButton;
    public Button placeBlueKingButton;

    [Header("Object Placement")]
    public Dropdown objectFilterDropdown;
    public ScrollRect objectsScrollView;
    /// <summary>
    /// Put into every material slot of a selected custom object for as long as it stays selected.
    /// </summary>
    public Material highlightedObjectMaterial;

    /// <summary>
    /// Loaded from Resources on the first updateObjectScrollView call and kept for later filter
    /// changes.
    /// </summary>
    private ObjectDatabase objectDatabase;

    [Header("Troop Placement")]
    public GameObject enemyScrollView;
    public GameObject allyScrollView;
    public Dropdown unitFilterDropdown;
    public InputField unitSearchInputField;
    public UI_Switch unitTypeSwitch;
    /// <summary>
    /// Number of preview copies one troop pick creates. The value is cast to int wherever it is
    /// read, and moving the slider resizes an active preview in place.
    /// </summary>
    public Slider troopAmountSlider;
    /// <summary>
    /// Extra spacing added to the base step of 1 unit in every formation that setPreviewPosition
    /// lays out.
    /// </summary>
    public Slider troopDistanceSlider;

    [Header("Runtime")]
    public GameObject playerPrefab;
    /// <summary>
    /// The editor's playable character, or null. The placement button makes the new preview object
    /// this reference, so the same object is moved, equipped, saved with id -2 and removed by
    /// deleteAllUnits.
    /// </summary>
    public GameObject player;
    /// <summary>
    /// Siege weapon built for the player by the equipment handler. Update destroys it in the first
    /// frame after player is gone.
    /// </summary>
    public GameObject sWeapon;
    /// <summary>
    /// Horse or elephant built for the player. It is destroyed together with sWeapon once player is
    /// gone, and getCurrentBattleData saves its position as the player's position.
    /// </summary>
    public GameObject pAnimal;

    public GameObject targetMarkerPrefab;
    /// <summary>
    /// Placed target object, saved with id -1. Gamemode 1 needs it, and choosing any other gamemode
    /// destroys it.
    /// </summary>
    public GameObject targetMarker;

    public GameObject kingPrefab;
    /// <summary>
    /// Red king, id -4. Gamemodes 2 and 3 need it.
    /// </summary>
    public GameObject king;

    public GameObject blueKingPrefab;
    /// <summary>
    /// Blue king, id -5. Gamemode 3 needs it alongside the red king.
    /// </summary>
    public GameObject blueKing;

    //runtime
    private string currentSavePath;

    /// <summary>
    /// The generated terrain. Every rebuild destroys it and creates a new one, and the random
    /// battle button uses its collider bounds to size the battle area.
    /// </summary>
    private GameObject currentTerrain;

    /// <summary>
    /// Terrain seed. It is drawn from -100000 to 99999 at start and by the new seed button,
    /// restored from save data, passed to the generator on every rebuild, and written into the
    /// saved terrain settings.
    /// </summary>
    private int currentSeed;

    /// <summary>
    /// Pairs a database entry with its tooltip text. The text is the entry's own description
    /// followed by the stat lines that updateUnitScrollViews builds.
    /// </summary>
    [System.Serializable]
    public class EnemyData
    {
        public EnemyDatabase.EnemyDatabaseEnemy source;
        public string description;

        public EnemyData(EnemyDatabase.EnemyDatabaseEnemy source, string description)
        {
            this.source = source;
            this.description = description;
        }

        public EnemyData()
        {

        }
    }

    [Header("Troop Selection")]
    public RectTransform selectionImageRect;
    /// <summary>
    /// Current selection, units and custom objects alike. It is null before the first selection and
    /// after a delete. Units come first, in the order selectUnits found them, and
    /// selectedUnitsOriginalMaterials depends on that order.
    /// </summary>
    [HideInInspector]
    public GameObject[] selectedUnits;
    /// <summary>
    /// Materials saved before highlighting. There is one row per selected object, plus one extra
    /// row for each horse rider, elephant rider or control unit, filled in the order selectUnits
    /// visits them. Columns follow renderer order within each object. The second dimension is fixed
    /// at 10000 entries.
    /// </summary>
    private Material[,] selectedUnitsOriginalMaterials;
    private Vector2 startSelection;
    private Vector2 endSelection;
    [HideInInspector]
    public List<GameObject> unitRangeCircles;
    public GameObject unitRangeCircle;
    public Material blueUnitRangeCircle;
    public Material redUnitRangeCircle;
    public Material highlightedRedMaterial;
    public Material highlightedBlueMaterial;
    public Material defaultEnemyMaterial;
    public Material defaultAlliedMaterial;
    /// <summary>
    /// Drag rectangle in screen pixels with the origin at the bottom left, the same space
    /// Input.mousePosition uses. A min of (0,0) means no drag is in progress, and selectUnits
    /// resets both corners to zero after use.
    /// </summary>
    private Rect selectionRect;
    [Header("Unit Behaviour")]
    public UnitBehaviourPanel unitBehaviourPanel;
    [Header("BackToMenu")]
    public GameObject backToMenuPanel;
    [Header("MovementTools")]
    public GameObject moveGizmosPrefab;
    private GameObject moveGizmos;
    [Header("LoadingScreen")]
    public GameObject loadingScreenPanel;
    /// <summary>
    /// While asyncLoadOperation is set, Update fills this bar from the operation's progress every
    /// frame.
    /// </summary>
    public Image loadingScreenProgressbar;
    [Header("UnitScene")]
    public Text blueUnitsText;
    public Text redUnitsText;

    [Header("SelectionPanel")]
    public GameObject selectionPanel;
    public Button deleteUnitsButton;
    public Button swapFactionButton;
    public Button rotate90DegreesButton;
    public Button rotate45DegreesButton;
    [Header("AsyncOperation")]
    public GameObject asyncOperationPanel;

    //TroopPlacementTool
    private CustomBattleEditorTool selectedTool;
    /// <summary>
    /// Formation that setPreviewPosition uses whenever the preview holds more than one object.
    /// </summary>
    private PlacementShape selectedPlacementShape;
    /// <summary>
    /// Prefab that preview copies are instantiated from. preparePreview does nothing while it is
    /// null.
    /// </summary>
    private GameObject currentPlacementPrefab;
    /// <summary>
    /// Id of the current preview. After a placement click a fresh preview is built with this id,
    /// except for ids -1 to -5, which are placed only once.
    /// </summary>
    private int currentId;
    /// <summary>
    /// Per-troop flag from the database. When true, formations line up along the first preview's
    /// forward axis and step sideways along its right axis. When false, the two axes are swapped.
    /// </summary>
    private bool placeForwardDirection;
    //for dynamic preview
    private GameObject[] preview;
    /// <summary>
    /// After every placement, repositioning or drop, a catapult is raised this far above the
    /// terrain hit. The equipment handler subtracts it again before it reuses a catapult's position
    /// for the player.
    /// </summary>
    private const float catapultCorrectionHeight = .75f;


    /// <summary>
    /// Stack of placement and deletion records. A placement click adds a Place entry, each delete
    /// adds a Removed entry, and revertStep pops the newest.
    /// </summary>
    private List<TroopPlacementUndoData> undoData = new List<TroopPlacementUndoData>();

    /// <summary>
    /// Formations for previews with several objects. setPreviewPosition lays out each case.
    /// </summary>
    public enum PlacementShape
    {
        Rectangle,
        Circle,
        Triangle,
        VShape,
        Line,
        GapLine,
        HalfCircle
    }

    /// <summary>
    /// Set at the very end of Start, after every listener, the first terrain and both pick lists
    /// exist.
    /// </summary>
    [HideInInspector]
    public bool initialized;
    /// <summary>
    /// Enemy database loaded from Resources by updateUnitScrollViews. The swap faction button reads
    /// its red and blue units.
    /// </summary>
    [HideInInspector]
    public EnemyDatabase database;
    /// <summary>
    /// Red and blue troop entries with tooltip text, built once from the database and sorted by id.
    /// Filtering and search work on array copies and leave these lists unchanged.
    /// </summary>
    private List<EnemyData> enemyData = new List<EnemyData>();
    private List<EnemyData> allyData = new List<EnemyData>();

    /// <summary>
    /// While this is set, Update shows the loading screen and copies the operation's progress into
    /// the bar.
    /// </summary>
    private AsyncOperation asyncLoadOperation;
    private Material defaultSkybox;
    /// <summary>
    /// Extra yaw, in steps of 90 degrees, added when a building preview snaps to another building's
    /// collider. It carries over from one preview to the next.
    /// </summary>
    private float snappedBuildingRotationY;
    /// <summary>
    /// Every object tagged Tree in the current terrain, active or not. Each rebuild gathers them
    /// again, and clearTrees and the loader read them.
    /// </summary>
    private GameObject[] trees;
    /// <summary>
    /// The slide currently moving the status panel. A new show or hide stops it first, so two
    /// slides never pull the panel toward different targets.
    /// </summary>
    private Coroutine asyncOperationMoveRoutine;

    /// <summary>
    /// The terrain build near the end needs currentSeed to be set just before it. countUnits starts
    /// last and keeps running for as long as this component lives.
    /// </summary>
    void Start()
    {
        // Save writes straight to the last used path. With no path yet, it opens the file browser
        // just as Save As does.
        saveButton.onClick.AddListener(() =>
        {
            if (string.IsNullOrEmpty(currentSavePath))
            {
                saveCurrentGame();
            }
            else
            {
                doSaveCurrentGame(currentSavePath);
            }
        });
        saveAsButton.onClick.AddListener(saveCurrentGame);
        loadButton.onClick.AddListener(loadCustomBattle);

        // The browser's events are created here if they do not exist yet, so the listeners can be
        // added.
        if (fileBrowser.onFileOpen == null)
        {
            fileBrowser.onFileOpen = new UI_FileBrowser.StringEvent();
        }

        fileBrowser.onFileOpen.AddListener(doLoadCustomBattle);

        if (fileBrowser.onFileCreated == null)
        {
            fileBrowser.onFileCreated = new UI_FileBrowser.StringEvent();
        }

        fileBrowser.onFileCreated.AddListener(doSaveCurrentGame);

        // The browser stays hidden until load or save opens it.
        fileBrowser.gameObject.SetActive(false);

        // If a preview exists, the first Play click only cancels it, and a second click starts the
        // battle. Each gamemode check shows a message and returns before any battle data is
        // prepared.
        playButton.onClick.AddListener(() =>
        {
            if (preview != null && preview.Length > 0)
            {
                destroyPreview();
            }
            else
            {
                // Gamemode 1 needs a target marker and a placed player, and it cannot run in
                // spectate only mode.
                if (gamemodeDropdown.value == 1)
                {
                    if (targetMarker == null)
                    {
                        messageSystem.showMessage("You have to place a target object in settings flyout to play this gamemode", 3.0f);
                        return;
                    }

                    if (spectateOnlyToggle.isOn)
                    {
                        messageSystem.showMessage("You cannot play this gamemode in spectate only mode", 3.0f);
                        return;
                    }

                    if (player == null)
                    {
                        messageSystem.showMessage("You have to place a player to play this gamemode", 3.0f);
                        return;
                    }
                }

                // Gamemode 2 needs the red king.
                if (gamemodeDropdown.value == 2)
                {
                    if (king == null)
                    {
                        messageSystem.showMessage("You have to place a king in settings flyout to play this gamemode", 3.0f);
                        return;
                    }
                }

                // Gamemode 3 needs both kings.
                if (gamemodeDropdown.value == 3)
                {
                    if (king == null || blueKing == null)
                    {
                        messageSystem.showMessage("You have to place a red king and a blue king in settings flyout to play this gamemode", 3.0f);
                        return;

                    }
                }

                // The battle is captured with the same builder that saving uses, then handed over
                // with the id-to-prefab table and the special prefabs before the scene change
                // unloads this editor.
                CustomBattleEditorRuntimeData.prepareBattleData(getCurrentBattleData(currentSavePath), getTroopDictionary(), playerPrefab, targetMarkerPrefab, null, kingPrefab, blueKingPrefab);

                SceneManager.LoadScene("CustomBattleRuntime");

            }
        });

        // The click is ignored while the status panel is up. Existing units are deleted before
        // generating.
        randomBattleButton.onClick.AddListener(() =>
        {
            if (AsyncOperationInProgress)
                return;

            deleteAllUnits();
            showAsyncOperation("Creating battle", "Please wait while the battle is being created");
            // The runtime data's last random seed is set to -1 before a new battle is generated.
            CustomBattleEditorRuntimeData.lastRandomBattleSeed = -1;
            // Unsubscribing first keeps hideAsyncOperation from being attached once more on every
            // click.
            battleGenerator.onBattleCreated -= hideAsyncOperation;
            battleGenerator.onBattleCreated += hideAsyncOperation;
            // The battle area is a rectangle starting at the origin, as large as the terrain
            // collider's x and z size. The mask limits the generator's hits to the terrain plane
            // and placement layer.
            battleGenerator.createRandomBattle(new Rect(0, 0, currentTerrain.GetComponent<Collider>().bounds.size.x, currentTerrain.GetComponent<Collider>().bounds.size.z), LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
        });

        helpButton.onClick.AddListener(() =>
        {
            helpPanel.SetActive(!helpPanel.activeInHierarchy);
        });

        helpPanel.SetActive(false);

        // The undo button pops one step through revertStep.
        revertButton.onClick.AddListener(revertStep);

        equipmentButton.onClick.AddListener(() =>
        {
            equipmentPanel.gameObject.SetActive(true);
        });

        equipmentPanel.gameObject.SetActive(false);

        //terrain
        terrainTypeDropdown.onValueChanged.AddListener((int a) =>
        {
            // The terrain type, flat, grass, rocks, trees and weather controls and the cloud
            // amount all rebuild the whole terrain with the current settings, which also destroys
            // and regenerates its trees.
            requestTerrainRebuild();
        });

        flatTerrainToggle.onValueChanged.AddListener((bool a) =>
        {
            requestTerrainRebuild();
        });
        grassToggle.onValueChanged.AddListener((bool a) =>
        {
            requestTerrainRebuild();
        });
        rocksToggle.onValueChanged.AddListener((bool a) =>
        {
            requestTerrainRebuild();
        });
        treesToggle.onValueChanged.AddListener((bool a) =>
        {
            requestTerrainRebuild();
        });

        weatherToggle.onValueChanged.AddListener((bool a) =>
        {
            requestTerrainRebuild();
        });

        // The scene's skybox is stored before any lighting change.
        defaultSkybox = RenderSettings.skybox;

        // Night only relights the scene. It does not rebuild the terrain.
        nightToggle.onValueChanged.AddListener((bool a) =>
        {
            environmentGenerator.setupLighting(nightToggle.isOn);
        });

        cloudsAmountDropdown.onValueChanged.AddListener((int a) =>
        {
            requestTerrainRebuild();
        });

        newTerrainSeedButton.onClick.AddListener(() =>
        {
            System.Random random = new System.Random();
            // System.Random.Next excludes its upper bound, so new seeds fall between -100000 and
            // 99999.
            currentSeed = random.Next(-100000, 100000);
            requestTerrainRebuild();
        });

        //setup troop placement views
        enemyScrollView.SetActive(true);
        // Both lists are made active first because FindObjectsOfType skips inactive objects. Only
        // then can the slots in both lists be found and connected to placeTroopSelectionChanged.
        // The ally list is hidden again afterwards.
        allyScrollView.SetActive(true);

        foreach (var a in FindObjectsOfType<TroopSelectionImage>())
        {
            a.onClick.AddListener(placeTroopSelectionChanged);
        }

        allyScrollView.SetActive(false);

        unitTypeSwitch.onValueChanged.AddListener(unitTypeSwitchChanged);

        // Changing the amount rebuilds an active preview at its current rotation, growing or
        // shrinking it in place.
        troopAmountSlider.onValueChanged.AddListener((float a) =>
        {
            if (preview != null && preview.Length > 0)
            {
                preparePreview(currentId, preview[0].transform.rotation.eulerAngles);
            }
        });

        // The shape buttons in the scene are found once here. A click switches the formation and
        // rebuilds the preview.
        foreach (var a in FindObjectsOfType<PlacementShapeSprite>())
        {
            a.onClick.AddListener(placementShapeChanged);
        }

        
        // Only allowed in gamemode 1. The old marker is destroyed, and the new preview object
        // becomes targetMarker at once, so the reference follows the cursor until the click leaves
        // it in place.
        placeTargetObjectButton.onClick.AddListener(() =>
        {
            if (gamemodeDropdown.value != 1)
            {
                messageSystem.showMessage("You cannot place a target object in this gamemode!", 3.0f);
                return;
            }

            if (targetMarker != null)
            {
                Destroy(targetMarker);
            }

            currentPlacementPrefab = targetMarkerPrefab;
            preparePreview(-1);
            targetMarker = preview[0];
        });

        // Not allowed in spectate only mode. Otherwise it follows the same replace pattern as the
        // marker, with id -2.
        placePlayerButton.onClick.AddListener(() =>
        {
            if (spectateOnlyToggle.isOn)
            {
                messageSystem.showMessage("You cannot place a playable unit in spectate only mode!", 3.0f);
                return;
            }

            if (player != null)
            {
                Destroy(player);
            }

            currentPlacementPrefab = playerPrefab;
            preparePreview(-2);
            player = preview[0];
        });

        // A red king may be placed in any gamemode, with a warning outside modes 2 and 3. It uses
        // id -4.
        placeKingButton.onClick.AddListener(() =>
        {
            if (gamemodeDropdown.value != 2 && gamemodeDropdown.value != 3)
            {
                messageSystem.showMessage("Warning! You are placing a king without king vs. king mode. The king will act like a normal unit", 3.0f);
            }

            if (king != null)
            {
                Destroy(king);
            }

            currentPlacementPrefab = kingPrefab;
            preparePreview(-4);
            king = preview[0];
        });

        // A blue king may be placed in any gamemode, with a warning outside mode 3. It uses id -5.
        placeBlueKingButton.onClick.AddListener(() =>
        {
            if (gamemodeDropdown.value != 3)
            {
                messageSystem.showMessage("Warning! You are placing a blue king without king vs. king mode. The king will act like a normal unit", 3.0f);
            }

            if (blueKing != null)
            {
                Destroy(blueKing);
            }

            currentPlacementPrefab = blueKingPrefab;
            preparePreview(-5);
            blueKing = preview[0];
        });

        // Turning spectate only on removes an existing player at once.
        spectateOnlyToggle.onValueChanged.AddListener((bool a) =>
        {
            if (spectateOnlyToggle.isOn && player != null)
            {
                Destroy(player);
                messageSystem.showMessage("Destroyed playable unit because it's not allowed in spectate only mode", 3.0f);
            }
        });

        // Leaving gamemode 1 removes the target marker.
        gamemodeDropdown.onValueChanged.AddListener((int a) =>
        {
            if (gamemodeDropdown.value != 1 && targetMarker != null)
            {
                Destroy(targetMarker);
                messageSystem.showMessage("Destroyed the target marker beccause it's not allowed in this gamemode", 3.0f);
            }
        });

        // The UI selection image starts hidden. OnGUI draws the drag feedback instead.
        selectionImageRect.gameObject.SetActive(false);

        backToMenuPanel.SetActive(false);

        // The starting seed comes from a fresh System.Random, in the same range as the new seed
        // button.
        System.Random rand = new System.Random();
        currentSeed = rand.Next(-100000, 100000);

        // First terrain build. It also gathers the trees and runs clearTrees.
        requestTerrainRebuild();

        // Fills both troop lists once, so the slots hold data before any filter or search change.
        updateUnitScrollViews();

        unitFilterDropdown.onValueChanged.AddListener((int a) =>
        {
            updateUnitScrollViews();
        });

        unitSearchInputField.onValueChanged.AddListener((string a) =>
        {
            updateUnitScrollViews();
        });
        
        // Takes keyboard focus away from the search field at start.
        unitSearchInputField.DeactivateInputField();

        objectFilterDropdown.onValueChanged.AddListener((int a) =>
        {
            updateObjectScrollView();
        });

        // Fills the object list with the default filter.
        updateObjectScrollView();

        // Runs whenever the loadout changes. It strips the player's weapon, shield and armor and
        // destroys any siege weapon or mount, then rebuilds everything from the panel. Nothing
        // happens without a player.
        equipmentPanel.OnValueChanged += () =>
        {
            if (player != null)
            {
                foreach (Weapon weapon in player.GetComponentsInChildren<Weapon>())
                {
                    Destroy(weapon.gameObject);
                }

                foreach (Shield shield in player.GetComponentsInChildren<Shield>())
                {
                    Destroy(shield.gameObject);
                }

                foreach (Armor armor in player.GetComponentsInChildren<Armor>())
                {
                    Destroy(armor.gameObject);
                }

                // spawnPos remembers where the old siege weapon or mount stood, so the rebuilt
                // setup appears there. Vector3.zero means neither existed. When both exist, the
                // mount's position wins because it is read second.
                Vector3 spawnPos = Vector3.zero;

                if (sWeapon != null)
                {
                    spawnPos = sWeapon.transform.position;

                    // Catapults stand catapultCorrectionHeight above the ground, so that lift is
                    // subtracted to get back the ground point.
                    if (sWeapon.GetComponent<Catapult_AI>() != null)
                    {
                        spawnPos.y -= catapultCorrectionHeight;
                    }

                    Destroy(sWeapon);
                }

                if (pAnimal != null)
                {
                    spawnPos = pAnimal.transform.position;
                    Destroy(pAnimal);
                }

                // Loadouts that are not siege hold the weapon and shield in the hands and may ride
                // an animal. Siege loadouts put the player at the weapon's operator spot instead.
                if (equipmentPanel.currentWeaponType != WeaponDatabase.Weapon.WType.Siege)
                {
                    if (spawnPos != Vector3.zero)
                    {
                        player.transform.position = spawnPos;
                    }

                    if (equipmentPanel.selectedWeaponPrefab != null)
                    {
                        GameObject weapon = Instantiate(equipmentPanel.selectedWeaponPrefab);
                        // The weapon goes under the bone named RightHand_end at unit scale, in the
                        // weapon's own hold pose. FirstOrDefault returns null when the rig has no
                        // bone of that name.
                        Transform rHand = player.transform.GetComponentsInChildren<Transform>().FirstOrDefault(n => n.name == "RightHand_end");
                        weapon.transform.SetParent(rHand);
                        weapon.transform.localScale = new Vector3(1, 1, 1);
                        weapon.transform.localPosition = weapon.GetComponent<Weapon>().defaultHoldPosition;
                        weapon.transform.localRotation = Quaternion.Euler(weapon.GetComponent<Weapon>().defaultHoldRotation);
                        // The animation helper is told about the new weapon, and the weapon is
                        // then marked deactivated.
                        player.GetComponent<CharacterAnimationHelper>().WeaponChanged(weapon.GetComponent<Weapon>());
                        weapon.GetComponent<Weapon>().deactivated = true;

                    }

                    if (equipmentPanel.selectedShieldPrefab != null)
                    {
                        GameObject shield = Instantiate(equipmentPanel.selectedShieldPrefab);
                        // The shield goes under the bone named LeftHand_end, in the shield's own
                        // hold pose.
                        Transform lHand = player.transform.GetComponentsInChildren<Transform>().FirstOrDefault(n => n.name == "LeftHand_end");
                        shield.transform.SetParent(lHand);
                        shield.transform.localScale = new Vector3(1, 1, 1);
                        shield.transform.localPosition = shield.GetComponent<Shield>().defaultHoldPosition;
                        shield.transform.localRotation = Quaternion.Euler(shield.GetComponent<Shield>().defaultHoldRotation);
                    }

                    if (equipmentPanel.useHorse)
                    {
                        // The animal spawns at the player's position with 90 degrees less yaw. For
                        // example, a player facing 180 gets a horse facing 90.
                        Vector3 rotation = player.transform.rotation.eulerAngles;
                        rotation.y -= 90;

                        GameObject horse = null;

                        if (!equipmentPanel.armoredHorse)
                        {
                            horse = Instantiate(Resources.Load<GameObject>("Prefabs/Horse"), player.transform.position, Quaternion.Euler(rotation));
                        }
                        else
                        {
                            horse = Instantiate(Resources.Load<GameObject>("Prefabs/Horse_Armored"), player.transform.position, Quaternion.Euler(rotation));
                        }

                        // Making the player the rider lets Update move the player to the horse's
                        // rider spot while the preview is being placed.
                        horse.GetComponent<Horse_AI>().rider = player;
                        pAnimal = horse;
                    }

                    if (equipmentPanel.useElephant)
                    {
                        Vector3 rotation = player.transform.rotation.eulerAngles;
                        rotation.y -= 90;

                        GameObject elephant = Instantiate(Resources.Load<GameObject>("Prefabs/Elephant"), player.transform.position, Quaternion.Euler(rotation));

                        // Update likewise places the player on the elephant's rider spot.
                        elephant.GetComponent<Elephant_AI>().rider = player;
                        pAnimal = elephant;
                    }
                }
                else
                {
                    // Siege loadouts first move the player to where the old weapon or mount stood.
                    if (spawnPos != Vector3.zero)
                    {
                        player.transform.position = spawnPos;
                    }

                    if (equipmentPanel.selectedWeaponPrefab != null)
                    {
                        GameObject weapon = Instantiate(equipmentPanel.selectedWeaponPrefab);
                        // Each siege type is placed where the old one stood, or at the player if
                        // nothing stood anywhere. It is told not to spawn its own operator, and
                        // the player is parented to its operator spot to take that spot's pose.
                        // The weapon's yaw follows the player's yaw plus an offset for each type.
                        if (weapon.GetComponent<Ballista_AI>() != null)
                        {
                            weapon.GetComponent<Ballista_AI>().dontSpawnUnit = true;
                            if (spawnPos == Vector3.zero)
                            {
                                weapon.transform.position = player.transform.position;
                            }
                            else
                            {
                                weapon.transform.position = spawnPos;
                            }

                            weapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y + 90, 0);
                            player.transform.SetParent(weapon.GetComponent<Ballista_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (weapon.GetComponent<Catapult_AI>() != null)
                        {
                            weapon.GetComponent<Catapult_AI>().dontSpawnUnit = true;

                            if (spawnPos == Vector3.zero)
                            {
                                weapon.transform.position = player.transform.position;
                            }
                            else
                            {
                                weapon.transform.position = spawnPos;
                            }

                            // The player also takes the operator spot's local rotation and then
                            // turns -210 degrees in yaw.
                            weapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y - 105.64f, 0);
                            player.transform.SetParent(weapon.GetComponent<Catapult_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = weapon.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;

                            player.transform.Rotate(0, -210, 0);
                        }

                        if (weapon.GetComponent<Hwacha_AI>() != null)
                        {
                            weapon.GetComponent<Hwacha_AI>().dontSpawnUnit = true;
                            if (spawnPos == Vector3.zero)
                            {
                                weapon.transform.position = player.transform.position;
                            }
                            else
                            {
                                weapon.transform.position = spawnPos;
                            }

                            weapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y - 90, 0);
                            player.transform.SetParent(weapon.GetComponent<Hwacha_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (weapon.GetComponent<Mortar_AI>() != null)
                        {
                            weapon.GetComponent<Mortar_AI>().dontSpawnUnit = true;
                            if (spawnPos == Vector3.zero)
                            {
                                weapon.transform.position = player.transform.position;
                            }
                            else
                            {
                                weapon.transform.position = spawnPos;
                            }

                            // The mortar is also tilted by -90 degrees about x.
                            weapon.transform.rotation = Quaternion.Euler(-90, player.transform.rotation.eulerAngles.y - 90, 0);
                            player.transform.SetParent(weapon.GetComponent<Mortar_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (weapon.GetComponent<Cannon_AI>() != null)
                        {
                            weapon.GetComponent<Cannon_AI>().dontSpawnUnit = true;
                            if (spawnPos == Vector3.zero)
                            {
                                weapon.transform.position = player.transform.position;
                            }
                            else
                            {
                                weapon.transform.position = spawnPos;
                            }

                            weapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y - 90, 0);
                            player.transform.SetParent(weapon.GetComponent<Cannon_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        // Once the pose is taken, the player is unparented so it stays a root
                        // object, and both the player and the weapon are dropped onto the terrain.
                        sWeapon = weapon;
                        player.transform.SetParent(null);
                        player.transform.position = placeOnTerrain(player);

                        // A catapult is raised by the correction height, then
                        // setPlayerCatapultHeight, invoked by name, drops and raises it again 0.05
                        // s later.
                        if (weapon.GetComponent<Catapult_AI>() != null)
                        {
                            Vector3 pos = placeOnTerrain(weapon);
                            pos.y += catapultCorrectionHeight;
                            weapon.transform.position = pos;
                            Invoke("setPlayerCatapultHeight", 0.05f);
                        }
                        else
                        {
                            weapon.transform.position = placeOnTerrain(weapon);
                        }
                    }

                }

                // Armor prefabs are used by fixed slot: 0 is the helmet on head_end, 1 and 2 are
                // the chest plate and heavy chest plate on middle, 3 and 4 are the right and left
                // arm plates, and 5 and 6 are the right and left leg plates. The database must
                // keep this order and hold at least seven entries.
                GameObject[] armorPrefabs = Resources.Load<GameObjectDatabase>("CustomAssets/ArmorDatabase").objects;

                if (equipmentPanel.useHelmet)
                {
                    // Each armor piece is parented to its bone and set to the prefab's default
                    // local pose at unit scale.
                    GameObject armor = Instantiate(armorPrefabs[0]);
                    armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().head_end.transform);
                    armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                    armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                    armor.transform.localScale = new Vector3(1, 1, 1);
                }

                if (equipmentPanel.useChestPlate)
                {
                    GameObject armor = Instantiate(armorPrefabs[1]);
                    armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                    armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                    armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                    armor.transform.localScale = new Vector3(1, 1, 1);
                }

                if (equipmentPanel.useHeavyChestPlate)
                {
                    GameObject armor = Instantiate(armorPrefabs[2]);
                    armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                    armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                    armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                    armor.transform.localScale = new Vector3(1, 1, 1);
                }

                if (equipmentPanel.useArmPlate)
                {
                    GameObject armor = Instantiate(armorPrefabs[3]);
                    armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightArm.transform);
                    armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                    armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                    armor.transform.localScale = new Vector3(1, 1, 1);

                    GameObject armor2 = Instantiate(armorPrefabs[4]);
                    armor2.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftArm.transform);
                    armor2.transform.localPosition = armor2.GetComponent<Armor>().defaultPosition;
                    armor2.transform.localRotation = Quaternion.Euler(armor2.GetComponent<Armor>().defaultRotation);
                    armor2.transform.localScale = new Vector3(1, 1, 1);

                }

                if (equipmentPanel.useLegPlate)
                {
                    GameObject armor = Instantiate(armorPrefabs[5]);
                    armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightLeg.transform);
                    armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                    armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                    armor.transform.localScale = new Vector3(1, 1, 1);

                    GameObject armor2 = Instantiate(armorPrefabs[6]);
                    armor2.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftLeg.transform);
                    armor2.transform.localPosition = armor2.GetComponent<Armor>().defaultPosition;
                    armor2.transform.localRotation = Quaternion.Euler(armor2.GetComponent<Armor>().defaultRotation);
                    armor2.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        };

        selectionPanel.SetActive(false);
        asyncOperationPanel.SetActive(false);

        // Starts the staged delete and hides the tooltip.
        deleteUnitsButton.onClick.AddListener(() =>
        {
            deleteSelectedUnits();
            FindObjectOfType<Tooltip>().hideTooltip();
        });

        swapFactionButton.onClick.AddListener(() =>
        {
            EnemyDatabase.EnemyDatabaseEnemy[] redUnits = database.getRedUnits();
            EnemyDatabase.EnemyDatabaseEnemy[] blueUnits = database.getBlueUnits();

            // Finds the other side's version of a unit by prefab name. For a red unit, Enemy is
            // replaced by Ally in the name and the result is looked up among blue units; blue
            // units go the other way. For example, a red prefab named EnemyX maps to AllyX.
            // Returns null when the id or the counterpart is missing.
            Func<int, Unit.UnitType, EnemyDatabase.EnemyDatabaseEnemy> getSwapUnit = (unitId, unitType) =>
            {
                string searchName = string.Empty;

                if (unitType == Unit.UnitType.Red)
                {
                    var t = redUnits.FirstOrDefault(n => n.id == unitId);

                    if (t == null)
                    {
                        return null;
                    }

                    searchName = t.prefab.name;
                    searchName = searchName.Replace("Enemy", "Ally");

                    return blueUnits.FirstOrDefault(n => n.prefab.name == searchName);
                }
                else if (unitType == Unit.UnitType.Blue)
                {
                    var t = blueUnits.FirstOrDefault(n => n.id == unitId);

                    if (t == null)
                    {
                        return null;
                    }

                    searchName = t.prefab.name;
                    searchName = searchName.Replace("Ally", "Enemy");

                    return redUnits.FirstOrDefault(n => n.prefab.name == searchName);
                }

                return null;
            };

            // The loop runs over a copy because preparePreviewObject calls selectUnits, which
            // replaces selectedUnits while the loop is running.
            GameObject[] selected = (GameObject[])selectedUnits.Clone();

            for (int i = 0; i < selected.Length; i++)
            {
                if (selected[i].GetComponent<CustomBattleEditorUnit>() != null)
                {
                    // Objects without CustomBattleEditorUnit, and units that have no counterpart,
                    // are left unchanged.
                    var e = getSwapUnit(selected[i].GetComponent<CustomBattleEditorUnit>().id, selected[i].GetComponent<CustomBattleEditorUnit>().unitType);
                    if (e != null)
                    {
                        // The replacement spawns at the original's position and rotation.
                        GameObject spawnedUnit = Instantiate(e.prefab, selected[i].transform.position, selected[i].transform.rotation);

                        if (spawnedUnit.GetComponent<Catapult_AI>() != null)
                        {
                            // For catapults, the original's position is set again 0.1 s later.
                            StartCoroutine(setPositionDelayed(spawnedUnit, selected[i].transform.position, 0.1f));
                        }

                        // Riders and control units are separate objects, so they are destroyed
                        // explicitly before the unit itself.
                        if (selected[i].GetComponent<Horse_AI>() != null && selected[i].GetComponent<Horse_AI>().rider != null)
                        {
                            Destroy(selected[i].GetComponent<Horse_AI>().rider);
                        }

                        if (selected[i].GetComponent<Elephant_AI>() != null && selected[i].GetComponent<Elephant_AI>().rider != null)
                        {
                            Destroy(selected[i].GetComponent<Elephant_AI>().rider);
                        }

                        if (selected[i].GetComponent<Catapult_AI>() != null && selected[i].GetComponent<Catapult_AI>().controlUnit != null)
                        {
                            Destroy(selected[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
                        }

                        if (selected[i].GetComponent<Ballista_AI>() != null && selected[i].GetComponent<Ballista_AI>().controlUnit != null)
                        {
                            Destroy(selected[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
                        }

                        if (selected[i].GetComponent<Hwacha_AI>() != null && selected[i].GetComponent<Hwacha_AI>().controlUnit != null)
                        {
                            Destroy(selected[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
                        }

                        if (selected[i].GetComponent<Mortar_AI>() != null && selected[i].GetComponent<Mortar_AI>().controlUnit != null)
                        {
                            Destroy(selected[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
                        }

                        if (selected[i].GetComponent<Cannon_AI>() != null && selected[i].GetComponent<Cannon_AI>().controlUnit != null)
                        {
                            Destroy(selected[i].GetComponent<Cannon_AI>().controlUnit.gameObject);
                        }

                        // Removing a castle regenerates the terrain, and removing a building part
                        // makes every remaining part update.
                        if (selected[i].GetComponent<Castle>() != null)
                        {
                            requestTerrainRebuild();
                        }

                        if (selected[i].GetComponent<BuildingPart>() != null)
                        {
                            requestBuildUpdate();
                        }

                        // Destroy takes effect at the end of the frame, so the original still
                        // exists while its replacement is being converted.
                        Destroy(selected[i]);
                        preparePreviewObject(spawnedUnit, e.id);

                    }
                }
            }

            // Calling selectUnits with no list restores the highlight materials and rebuilds the
            // selection from the drag rectangle, which has been reset to zero by then.
            selectUnits();

            FindObjectOfType<Tooltip>().hideTooltip();
        });

        // Turns each selected unit 90 degrees about y, keeping x and z. Custom objects in the
        // selection are not turned.
        rotate90DegreesButton.onClick.AddListener(() =>
        {
            for (int i = 0; i < selectedUnits.Length; i++)
            {
                if (selectedUnits[i].GetComponent<CustomBattleEditorUnit>() != null)
                {
                    selectedUnits[i].transform.rotation = Quaternion.Euler(selectedUnits[i].transform.eulerAngles.x, selectedUnits[i].transform.eulerAngles.y + 90, selectedUnits[i].transform.eulerAngles.z);
                }
            }
        });

        // Same as the 90 degree button, with a 45 degree step.
        rotate45DegreesButton.onClick.AddListener(() =>
        {
            for (int i = 0; i < selectedUnits.Length; i++)
            {
                if (selectedUnits[i].GetComponent<CustomBattleEditorUnit>() != null)
                {
                    selectedUnits[i].transform.rotation = Quaternion.Euler(selectedUnits[i].transform.eulerAngles.x, selectedUnits[i].transform.eulerAngles.y + 45, selectedUnits[i].transform.eulerAngles.z);
                }
            }
        });

        loadingScreenPanel.SetActive(false);

        unitBehaviourPanel.gameObject.SetActive(false);

        // Other code checks this flag to know that the listeners and first terrain exist.
        initialized = true;

        // Unit counting runs as a coroutine for the life of this component.
        StartCoroutine(countUnits());
    }

    /// <summary>
    /// True from showAsyncOperation until the hide slide finishes and deactivates the panel, not
    /// only until hideAsyncOperation is called.
    /// </summary>
    private bool AsyncOperationInProgress
    {
        get
        {
            return asyncOperationPanel.activeInHierarchy;
        }
    }

    /// <summary>
    /// The first part runs every frame. Selection, deletion and the menu are read only while no
    /// preview exists. Moving, turning and placing the preview need a preview and a ray hit.
    /// </summary>
    void Update()
    {
        // A siege weapon or mount without its player is removed.
        if (player == null)
        {
            if (sWeapon != null)
            {
                Destroy(sWeapon);
            }

            if (pAnimal != null)
            {
                Destroy(pAnimal);
            }
        }

        if (asyncLoadOperation != null)
        {
            if (!loadingScreenPanel.activeInHierarchy)
            {
                loadingScreenPanel.SetActive(true);
            }

            loadingScreenProgressbar.fillAmount = asyncLoadOperation.progress;
        }

        // The selection panel follows selectedUnits. SetActive is called only when its state has
        // to change.
        if (selectedUnits != null && selectedUnits.Length > 0)
        {
            if (!selectionPanel.activeInHierarchy)
            {
                selectionPanel.SetActive(true);
            }
        }
        else
        {
            if (selectionPanel.activeInHierarchy)
            {
                selectionPanel.SetActive(false);
            }
        }

        // Selection input is read only while there is no preview, so with a preview the same click
        // places it instead.
        if (preview == null)
        {
            // Presses over UI elements do not start a drag.
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    // Mouse down starts a drag at the cursor.
                    selectionRect.min = Input.mousePosition;
                }

                if (Input.GetKey(KeyCode.Mouse0))
                {
                    // A min of zero means no drag was started, so a held button without a started
                    // drag is ignored.
                    if (selectionRect.min != Vector2.zero)
                    {
                        selectionRect.max = Input.mousePosition;
                        drawSelectionRect();
                    }
                }

                if (Input.GetKeyUp(KeyCode.Mouse0))
                {
                    if (selectionRect.min != Vector2.zero)
                    {
                        selectionRect.max = Input.mousePosition;

                        // With Shift or Ctrl, the current selection is kept and everything in the
                        // rectangle is added to it. A plain release replaces the selection.
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                        {

                            selectUnits(selectedUnits);
                        }
                        else
                        {
                            selectUnits();
                        }
                    }
                }
            }


            // The delete key starts the same staged delete as the delete button.
            if (Input.GetKeyDown(Controls.deleteKey))
            {
                deleteSelectedUnits();
            }

            // With no preview, Escape toggles the back to menu panel. With a preview, the Escape
            // check further down cancels the preview instead.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                backToMenuPanel.SetActive(!backToMenuPanel.activeInHierarchy);
            }

            //placement
            RaycastHit positionHit;

            // A click that hits the root of a unit or custom object selects that object directly.
            // This runs after the drag start above in the same frame, and selectUnits zeroes
            // selectionRect, so the next mouse up finds no drag and keeps this click's result.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out positionHit, Mathf.Infinity) && !EventSystem.current.IsPointerOverGameObject())
            {
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    if (positionHit.transform.root != null)
                    {
                        if (positionHit.transform.root.GetComponent<CustomBattleEditorUnit>() != null)
                        {
                            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                            {
                                GameObject[] t = selectedUnits ?? new GameObject[0];
                                // A click on a unit or object root adds it to the current
                                // selection (additive) or makes it the only selection.
                                // selectedUnits is null before the first selection and after a
                                // delete, so an empty selection stands in for it.
                                t = t.Concat(new GameObject[] { positionHit.transform.root.gameObject }).ToArray();
                                selectUnits(t);
                            }
                            else
                            {
                                selectUnits(positionHit.transform.root.gameObject);
                            }
                        }

                        // Custom objects are selected the same way as units.
                        if (positionHit.transform.root.GetComponent<CustomBattleCustomObject>() != null)
                        {
                            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                            {
                                GameObject[] t = selectedUnits ?? new GameObject[0];
                                t = t.Concat(new GameObject[] { positionHit.transform.root.gameObject }).ToArray();
                                selectUnits(t);
                            }
                            else
                            {
                                selectUnits(positionHit.transform.root.gameObject);
                            }
                        }
                    }
                }
            }
        }

        // Building pieces also hit other buildings' snap colliders, so they can snap. Everything
        // else hits the terrain plane and the placement layer.
        LayerMask mask = LayerMask.GetMask("TerrainPlane");
        bool placingBuilding = false;

        if (preview != null && preview.Length > 0)
        {
            if (preview[0].GetComponent<Castle>() != null || preview[0].GetComponent<Tower>() != null || preview[0].GetComponent<CastleChunk>() != null)
            {
                mask = LayerMask.GetMask("TerrainPlane", "BuildingCollider");

                // The building preview's own snap colliders are switched off every frame, so the
                // ray cannot hit the piece that is being placed.
                preview[0].GetComponentsInChildren<Collider>().ToList().Where(n => n.gameObject.layer == LayerMask.NameToLayer("BuildingCollider")).ToList().ForEach(n => n.gameObject.SetActive(false));
                placingBuilding = true;
            }
            else
            {
                mask = LayerMask.GetMask("TerrainPlane", "PlacementLayer");
            }
        }
        else
        {
            mask = LayerMask.GetMask("TerrainPlane", "PlacementLayer");
        }

        RaycastHit hit;

        // Preview handling needs a ray hit on the chosen layers, the Place tool, a preview, and a
        // cursor that is not over UI.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask) && selectedTool == CustomBattleEditorTool.Place && preview != null && preview.Length > 0 && !EventSystem.current.IsPointerOverGameObject())
        {

            // Custom objects, ballistas, cannons, mortars, horses and elephants follow only hits
            // on the terrain plane, so they do not climb onto placement-layer objects. Other
            // previews follow any hit.
            if (preview[0].GetComponent<CustomBattleCustomObject>() != null || preview[0].GetComponent<Ballista_AI>() != null || preview[0].GetComponent<Cannon_AI>() != null || preview[0].GetComponent<Mortar_AI>() != null || preview[0].GetComponent<Horse_AI>() != null || preview[0].GetComponent<Elephant_AI>() != null)
            {
                if (hit.transform.gameObject.layer == LayerMask.NameToLayer("TerrainPlane"))
                {
                    setPreviewPosition(hit.point);
                }
            }
            else
            {
                setPreviewPosition(hit.point);
            }

            // While the player is the preview, its siege weapon or mount moves with it.
            if (preview[0] == player)
            {
                // Switch value 2 is the siege setting, the same mapping the loader uses when it
                // restores the weapon type.
                if (equipmentPanel.uiSwitch.Value == 2)
                {
                    if (sWeapon != null)
                    {
                        // Every frame the siege weapon is moved to the player and the player is
                        // reparented to the weapon's operator spot with that spot's pose, so the
                        // two move together until the placement click unparents the player.
                        if (sWeapon.GetComponent<Ballista_AI>() != null)
                        {
                            sWeapon.GetComponent<Ballista_AI>().dontSpawnUnit = true;
                            sWeapon.transform.position = player.transform.position;
                            player.transform.SetParent(sWeapon.GetComponent<Ballista_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (sWeapon.GetComponent<Catapult_AI>() != null)
                        {
                            sWeapon.GetComponent<Catapult_AI>().dontSpawnUnit = true;
                            player.transform.SetParent(sWeapon.transform);
                            // A catapult is raised by the correction height above the player's
                            // position before the player takes its operator spot.
                            sWeapon.transform.position = new Vector3(player.transform.position.x, player.transform.position.y + catapultCorrectionHeight, player.transform.position.z);
                            player.transform.SetParent(sWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = sWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;

                            player.transform.Rotate(0, -210, 0);
                        }

                        if (sWeapon.GetComponent<Hwacha_AI>() != null)
                        {
                            sWeapon.GetComponent<Hwacha_AI>().dontSpawnUnit = true;
                            player.transform.SetParent(sWeapon.transform);
                            sWeapon.transform.position = player.transform.position;
                            player.transform.SetParent(sWeapon.GetComponent<Hwacha_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (sWeapon.GetComponent<Mortar_AI>() != null)
                        {
                            sWeapon.GetComponent<Mortar_AI>().dontSpawnUnit = true;
                            player.transform.SetParent(sWeapon.transform);
                            sWeapon.transform.position = player.transform.position;
                            player.transform.SetParent(sWeapon.GetComponent<Mortar_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        if (sWeapon.GetComponent<Cannon_AI>() != null)
                        {
                            sWeapon.GetComponent<Cannon_AI>().dontSpawnUnit = true;
                            player.transform.SetParent(sWeapon.transform);
                            sWeapon.transform.position = player.transform.position;
                            player.transform.SetParent(sWeapon.GetComponent<Cannon_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }
                    }
                }

                // The mount moves to the player, and the player is then set onto the mount's rider
                // spot with that spot's rotation.
                if (pAnimal != null)
                {
                    pAnimal.transform.position = player.transform.position;

                    if (pAnimal.GetComponent<Horse_AI>() != null)
                    {
                        player.transform.position = pAnimal.GetComponent<Horse_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero);
                        player.transform.rotation = pAnimal.GetComponent<Horse_AI>().riderSpawnPos.transform.rotation;
                    }
                    else if (pAnimal.GetComponent<Elephant_AI>() != null)
                    {
                        player.transform.position = pAnimal.GetComponent<Elephant_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero);
                        player.transform.rotation = pAnimal.GetComponent<Elephant_AI>().riderSpawnPos.transform.rotation;
                    }
                }
            }

            // Set when the preview snapped to a building. Free rotation below is then skipped and
            // the 90 degree snap steps apply instead.
            bool canRotate = false;

            //rotation snap
            if (placingBuilding && hit.collider.gameObject.layer == LayerMask.NameToLayer("BuildingCollider"))
            {
                Vector3 pos = hit.collider.transform.TransformPoint(Vector3.zero);

                // Wide pieces move further out along the line from the hit building's root to the
                // collider: half that distance when the hit piece is narrow, a quarter when it is
                // wide. For example, a collider 4 units from the root moves the preview 2 units
                // out from a narrow piece and 1 unit out from a wide one.
                if (preview[0].GetComponent<BuildingPart>().widePart)
                {
                    Vector3 dir = (hit.collider.transform.TransformPoint(Vector3.zero) - hit.collider.transform.root.position);
                    if (!hit.collider.transform.root.GetComponent<BuildingPart>().widePart)
                    {
                        dir *= 0.5f;
                    }
                    else
                    {
                        dir *= 0.25f;
                    }

                    pos += dir;
                }

                pos.y = hit.collider.transform.root.position.y;

                preview[0].transform.position = pos;

                // Yaw comes from the hit building plus snappedBuildingRotationY. Pitch and roll
                // come from the prefab.
                Quaternion rot = hit.collider.transform.root.transform.rotation;
                rot = Quaternion.Euler(currentPlacementPrefab.transform.rotation.eulerAngles.x, rot.eulerAngles.y + snappedBuildingRotationY, currentPlacementPrefab.transform.rotation.eulerAngles.z);
                preview[0].transform.rotation = rot;

                bool isWide = false;


                // Wide pieces instead face along the line from root to collider, plus the same
                // snap offset, and take roll from the hit building.
                if (preview[0].GetComponent<BuildingPart>().widePart)
                {
                    isWide = true;
                    Vector3 dir = (hit.collider.transform.TransformPoint(Vector3.zero) - hit.collider.transform.root.position);

                    Vector3 pRot = hit.collider.transform.root.rotation.eulerAngles;

                    preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, Quaternion.LookRotation(dir).eulerAngles.y + snappedBuildingRotationY, pRot.z);
                }

                canRotate = true;

                // A rotate key press or a scroll frame changes the snap offset by 90 degrees. The
                // offset is kept for the next snap.
                if (Input.GetKeyDown(Controls.rotateClockwiseKey) || Input.GetAxis("Mouse ScrollWheel") > 0)
                {
                    if (canRotate)
                    {
                        snappedBuildingRotationY += 90;
                    }
                }

                if (Input.GetKeyDown(Controls.rotateCounterclockwiseKey) || (Input.GetAxis("Mouse ScrollWheel") < 0))
                {
                    if (canRotate)
                    {
                        snappedBuildingRotationY -= 90;
                    }
                }
            }

            // Free rotation: held rotate keys turn the previews at 30 degrees per second. Each
            // preview takes the first preview's rotation as its base, which keeps the formation
            // aligned.
            if (!canRotate)
            {
                if (Input.GetKey(Controls.rotateClockwiseKey))
                {
                    for (int i = 0; i < preview.Length; i++)
                    {
                        preview[i].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y + (Time.deltaTime * 30), preview[0].transform.rotation.eulerAngles.z);
                    }

                    // A single preview also carries the player's siege weapon and mount.
                    if (preview.Length == 1)
                    {
                        preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y + (Time.deltaTime * 30), preview[0].transform.rotation.eulerAngles.z);

                        if (preview[0] == player)
                        {
                            if (sWeapon != null)
                            {
                                sWeapon.transform.rotation = Quaternion.Euler(sWeapon.transform.rotation.eulerAngles.x, sWeapon.transform.rotation.eulerAngles.y + (Time.deltaTime * 30), sWeapon.transform.rotation.eulerAngles.z);
                            }

                            if (pAnimal != null)
                            {
                                pAnimal.transform.rotation = Quaternion.Euler(pAnimal.transform.rotation.eulerAngles.x, pAnimal.transform.rotation.eulerAngles.y + (Time.deltaTime * 30), pAnimal.transform.rotation.eulerAngles.z);
                            }
                        }
                    }
                }
                else if (Input.GetKey(Controls.rotateCounterclockwiseKey))
                {
                    for (int i = 0; i < preview.Length; i++)
                    {
                        preview[i].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y - (Time.deltaTime * 30), preview[0].transform.rotation.eulerAngles.z);
                    }

                    if (preview.Length == 1)
                    {
                        preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y - (Time.deltaTime * 30), preview[0].transform.rotation.eulerAngles.z);

                        if (preview[0] == player)
                        {
                            if (sWeapon != null)
                            {
                                sWeapon.transform.rotation = Quaternion.Euler(sWeapon.transform.rotation.eulerAngles.x, sWeapon.transform.rotation.eulerAngles.y - (Time.deltaTime * 30), sWeapon.transform.rotation.eulerAngles.z);
                            }

                            if (pAnimal != null)
                            {
                                pAnimal.transform.rotation = Quaternion.Euler(pAnimal.transform.rotation.eulerAngles.x, pAnimal.transform.rotation.eulerAngles.y - (Time.deltaTime * 30), pAnimal.transform.rotation.eulerAngles.z);
                            }
                        }
                    }
                }

                // Scroll turns the preview by deltaTime × scroll × 25 × 30 degrees per frame. For
                // example, deltaTime 0.02 and scroll 0.1 give 0.02 × 0.1 × 750 = 1.5 degrees. Any
                // exception in this step is caught and discarded.
                try
                {
                    if (Input.GetAxis("Mouse ScrollWheel") != 0)
                    {
                        for (int i = 0; i < preview.Length; i++)
                        {
                            preview[i].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y + ((Time.deltaTime * Input.GetAxis("Mouse ScrollWheel")) * 25) * 30, preview[0].transform.rotation.eulerAngles.z);
                        }

                        if (preview.Length == 1)
                        {
                            preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x, preview[0].transform.rotation.eulerAngles.y + ((Time.deltaTime * Input.GetAxis("Mouse ScrollWheel")) * 25) * 30, preview[0].transform.rotation.eulerAngles.z);

                            if (preview[0] == player)
                            {
                                if (sWeapon != null)
                                {
                                    sWeapon.transform.rotation = Quaternion.Euler(sWeapon.transform.rotation.eulerAngles.x, sWeapon.transform.rotation.eulerAngles.y + ((Time.deltaTime * Input.GetAxis("Mouse ScrollWheel")) * 25) * 30, sWeapon.transform.rotation.eulerAngles.z);
                                }

                                if (pAnimal != null)
                                {
                                    pAnimal.transform.rotation = Quaternion.Euler(pAnimal.transform.rotation.eulerAngles.x, pAnimal.transform.rotation.eulerAngles.y + ((Time.deltaTime * Input.GetAxis("Mouse ScrollWheel")) * 25) * 30, pAnimal.transform.rotation.eulerAngles.z);
                                }
                            }
                        }
                    }
                }
                catch { }

            }

            // A click places the preview. Its objects and poses are recorded as one Place undo
            // entry, and clearing preview hands the objects over to the scene as placed pieces.
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                //troop placement action save
                TroopPlacementUndoData data = new TroopPlacementUndoData(new GameObject[preview.Length], new Vector3[preview.Length], new Quaternion[preview.Length], TroopPlacementUndoData.TroopPlacementAction.Place);

                for (int i = 0; i < preview.Length; i++)
                {
                    data.troops[i] = preview[i];
                    data.positions[i] = preview[i].transform.position;
                    data.rotations[i] = preview[i].transform.rotation;

                    // The player is unparented from any siege weapon and dropped onto the terrain.
                    if (preview[i] == player)
                    {
                        player.transform.SetParent(null);
                        player.transform.position = placeOnTerrain(player);
                    }
                }

                undoData.Add(data);

                // The rotation is kept so the next preview starts facing the same way.
                Vector3 currRotation = preview[0].transform.rotation.eulerAngles;
                preview = null;

                // Regular troops and objects get a fresh preview at once, for repeated placement.
                // Ids -1 to -5 are placed once.
                if (currentId != -1 && currentId != -2 && currentId != -3 && currentId != -4 && currentId != -5)
                {
                    preparePreview(currentId, currRotation);
                }

                // Trees near a newly placed building are hidden.
                clearTrees();
            }

            // Escape cancels the preview and destroys its objects.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                destroyPreview();
            }
        }
    }

    /// <summary>
    /// Deletion runs as a coroutine so that objects are destroyed one per frame.
    /// </summary>
    private void deleteSelectedUnits()
    {
        StartCoroutine(internal_DestroyUnits());
    }

    /// <summary>
    /// Removes the range circles and the behaviour panel, waits one frame, then destroys each
    /// selected object one frame apart while collecting its id and pose. One Removed undo entry is
    /// pushed even when nothing was selected, and in that case its arrays are empty.
    /// </summary>
    private IEnumerator internal_DestroyUnits()
    {
        List<int> destroyedIds = new List<int>();
        List<Vector3> destroyedPositions = new List<Vector3>();
        List<Quaternion> destroyedRotations = new List<Quaternion>();

        if (selectedUnits != null && selectedUnits.Length > 0)
        {
            // Errors while removing the circles or resetting the panel are ignored, so the delete
            // still goes on.
            try
            {
                for (int i = 0; i < unitRangeCircles.Count; i++)
                {
                    Destroy(unitRangeCircles[i]);
                }

                unitBehaviourPanel.gameObject.SetActive(false);
                unitBehaviourPanel.Init(null);
            }
            catch
            {

            }

            // One frame passes between the teardown and the first object.
            yield return null;

            //delete action save

            foreach (GameObject unit in selectedUnits)
            {
                // An object that throws is skipped, and the rest are still deleted.
                try
                {
                    internal_DestroyUnit(unit, ref destroyedIds, ref destroyedPositions, ref destroyedRotations);
                }
                catch
                {
                }

                yield return null;
            }
        }

        //save delete action
        TroopPlacementUndoData data = new TroopPlacementUndoData(destroyedPositions.ToArray(), destroyedRotations.ToArray(), TroopPlacementUndoData.TroopPlacementAction.Removed, destroyedIds.ToArray());

        undoData.Add(data);

        // The selection is dropped without restoring materials, since its objects are being
        // destroyed.
        selectedUnits = null;
        // Trees are reconsidered after 0.15 s, by which time the deferred destroys have removed
        // deleted buildings from FindObjectsOfType. Troops are dropped onto the terrain again
        // after 0.05 s, because objects they stood on may be gone.
        Invoke("internal_InvokeClearTrees", 0.15f);

        Invoke("replaceAllTroops", 0.05f);
    }

    /// <summary>
    /// Records the id and pose of one selected object, destroys its riders and control units,
    /// triggers any needed terrain or building refresh, and destroys the object. Null entries are
    /// skipped and record nothing.
    /// </summary>
    private void internal_DestroyUnit(GameObject unit, ref List<int> ids, ref List<Vector3> positions, ref List<Quaternion> rotations)
    {
        if (unit != null)
        {
            // For a custom object, GetComponent returns null, so reading its id throws and the
            // catch takes the custom object's id instead.
            try
            {
                ids.Add(unit.GetComponent<CustomBattleEditorUnit>().id);
            }
            catch
            {
                ids.Add(unit.GetComponent<CustomBattleCustomObject>().id);
            }

            positions.Add(unit.transform.position);
            rotations.Add(unit.transform.rotation);

            if (unit.GetComponent<Horse_AI>() != null && unit.GetComponent<Horse_AI>().rider != null)
            {
                Destroy(unit.GetComponent<Horse_AI>().rider);
            }

            if (unit.GetComponent<Elephant_AI>() != null && unit.GetComponent<Elephant_AI>().rider != null)
            {
                Destroy(unit.GetComponent<Elephant_AI>().rider);
            }

            if (unit.GetComponent<Catapult_AI>() != null && unit.GetComponent<Catapult_AI>().controlUnit != null)
            {
                Destroy(unit.GetComponent<Catapult_AI>().controlUnit.gameObject);
            }

            if (unit.GetComponent<Ballista_AI>() != null && unit.GetComponent<Ballista_AI>().controlUnit != null)
            {
                Destroy(unit.GetComponent<Ballista_AI>().controlUnit.gameObject);
            }

            if (unit.GetComponent<Hwacha_AI>() != null && unit.GetComponent<Hwacha_AI>().controlUnit != null)
            {
                Destroy(unit.GetComponent<Hwacha_AI>().controlUnit.gameObject);
            }

            if (unit.GetComponent<Mortar_AI>() != null && unit.GetComponent<Mortar_AI>().controlUnit != null)
            {
                Destroy(unit.GetComponent<Mortar_AI>().controlUnit.gameObject);
            }

            if (unit.GetComponent<Cannon_AI>() != null && unit.GetComponent<Cannon_AI>().controlUnit != null)
            {
                Destroy(unit.GetComponent<Cannon_AI>().controlUnit.gameObject);
            }

            // Removing a castle regenerates the terrain. Removing a building part updates the
            // remaining parts and hides their snap colliders.
            if (unit.GetComponent<Castle>() != null)
            {
                requestTerrainRebuild();
            }

            if (unit.GetComponent<BuildingPart>() != null)
            {
                requestBuildUpdate();
                requestHideBuildColliders();
            }

            Destroy(unit.gameObject);
        }
    }

    /// <summary>
    /// Fills both troop lists' slot pools with the entries that pass the category filter and the
    /// search text. Each slot gets an icon, prefab, id, orientation flag and rich-text tooltip, and
    /// both lists scroll back to the top.
    /// </summary>
    private void updateUnitScrollViews()
    {
        // Builds the stat block appended to a database description: a dashed separator line, then
        // a bold labelled line for each matching component, such as health, AI distances, weapon
        // damage and fire rate. A prefab can match several blocks and show more than one damage
        // line.
        Func<GameObject, string> getDescription = (prefab) =>
        {
            string description = "\n----------------------------------\n";

            if (prefab.GetComponent<HealthComponent>() != null)
            {
                description += "<b>Health: </b>" + prefab.GetComponent<HealthComponent>().maxHealth + "\n";
            }

            if (prefab.GetComponent<AI>() != null)
            {
                description += "<b>Follow distance: </b>" + prefab.GetComponent<AI>().followDistance + "\n";
                description += "<b>Min attack distance: </b>" + prefab.GetComponent<AI>().minAttackDistance + "\n";
                description += "<b>Attack distance: </b>" + prefab.GetComponent<AI>().attackDistance + "\n";
            }

            if (prefab.GetComponent<Horse_AI>() != null)
            {
                if (prefab.GetComponent<Horse_AI>().riderPrefab.GetComponentInChildren<Weapon>() != null)
                {
                    description += "<b>Damage: </b>" + prefab.GetComponent<Horse_AI>().riderPrefab.GetComponentInChildren<Weapon>().damage + "\n";
                }
            }

            if (prefab.GetComponent<Elephant_AI>() != null)
            {
                // Elephant damage and spear thrower rider damage are written as fixed numbers. A
                // distance rider's damage is its projectile damage doubled, so 15 is shown as 30.
                description += "<b>Elephant damage: </b>" + 100 + "\n";

                if (prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponent<Distance_ElephantRider_AI>() != null)
                {
                    description += "<b>Rider damage: </b>" + prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().damage * 2 + "\n";
                }
                else if (prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponent<SpearThrower_ElephantRider_AI>() != null)
                {
                    description += "<b>Rider damage: </b>" + 100 + "\n";
                }
                else
                {
                    description += "<b>Rider damage: </b>" + 0 + "\n";
                }
            }

            if (prefab.GetComponentInChildren<Weapon>() != null)
            {
                // A distance weapon's damage comes from its projectile, with a per-second poison
                // line when poison damage is not zero. Any other weapon shows its own damage
                // value.
                if (prefab.GetComponentInChildren<Weapon>().GetType() == typeof(DistanceWeapon))
                {
                    description += "<b>Damage: </b>" + prefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().damage + "\n";

                    if (prefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().poisonDamage != 0)
                    {
                        description += "<b>Poison damage: </b>" + prefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().poisonDamage + "/s\n";
                    }
                }
                else
                {
                    description += "<b>Damage: </b>" + prefab.GetComponentInChildren<Weapon>().damage + "\n";
                }
            }

            if (prefab.GetComponent<Distance_AI>() != null)
            {
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Distance_AI>().attackInterval + "s\n";
            }

            if (prefab.GetComponent<Ballista_AI>() != null)
            {
                description += "<b>Damage: </b>" + prefab.GetComponent<Ballista_AI>().arrowPrefab.GetComponent<CatapultProjectile>().hitDamage + "\n";
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Ballista_AI>().attackInterval + "s\n";
            }

            if (prefab.GetComponent<Catapult_AI>() != null)
            {
                description += "<b>Damage: </b>" + prefab.GetComponent<Catapult_AI>().stonePrefabs[0].GetComponent<CatapultProjectile>().hitDamage + "\n";
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Catapult_AI>().attackInterval + "s\n";
            }

            if (prefab.GetComponent<Hwacha_AI>() != null)
            {
                // Hwacha damage is printed as damage, an x, then the number of arrow spawn points,
                // for example 5x8 for damage 5 and eight spawn points.
                description += "<b>Damage: </b>" + prefab.GetComponent<Hwacha_AI>().arrowPrefab.GetComponent<Projectile>().damage + "x" + prefab.GetComponent<Hwacha_AI>().arrowSpawnPos.Length + "\n";
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Hwacha_AI>().attackInterval + "s\n";
            }

            if (prefab.GetComponent<Mortar_AI>() != null)
            {
                description += "<b>Damage: </b>" + prefab.GetComponent<Mortar_AI>().projectilePrefab.GetComponent<MortarProjectile>().hitDamage + "\n";
                description += "<b>Damage Range: </b>" + prefab.GetComponent<Mortar_AI>().projectilePrefab.GetComponent<MortarProjectile>().impactDamageRange + "\n";
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Mortar_AI>().attackInterval + "s\n";
            }

            if (prefab.GetComponent<Cannon_AI>() != null)
            {
                description += "<b>Damage: </b>" + prefab.GetComponent<Cannon_AI>().projectilePrefab.GetComponent<CatapultProjectile>().hitDamage + "\n";
                description += "<b>Fire rate: </b>" + prefab.GetComponent<Cannon_AI>().attackInterval + "s\n";
            }

            // TrimEnd drops the final newline.
            return description.TrimEnd();
        };

        // Puts the text before the first newline in italics and keeps the rest. For example, a
        // description whose first line is Swordsman becomes <i>Swordsman</i>, followed by the
        // separator and stat lines unchanged. AppendLine joins the lines with Environment.NewLine.
        Func<string, string> formatDescription = (description) =>
        {
            string[] parts = description.Split('\n');
            parts[0] = "<i>" + parts[0] + "</i>";
            StringBuilder descriptionToReturn = new StringBuilder();

            for (int i = 0; i < parts.Length; i++)
            {
                descriptionToReturn.AppendLine(parts[i]);
            }

            return descriptionToReturn.ToString().TrimEnd();
        };

        // The entry lists are built on the first call. Later calls only filter them.
        if (enemyData.Count == 0 || allyData.Count == 0)
        {
            database = (EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase");

            // Both sides are sorted by id, so list order follows ids.
            EnemyDatabase.EnemyDatabaseEnemy[] possibleEnemyUnits = database.getRedUnits().OrderBy(n => n.id).ToArray();
            EnemyDatabase.EnemyDatabaseEnemy[] possibleAllyUnits = database.getBlueUnits().OrderBy(n => n.id).ToArray();

            for (int i = 0; i < possibleEnemyUnits.Length; i++)
            {
                enemyData.Add(new EnemyData(possibleEnemyUnits[i], possibleEnemyUnits[i].description + getDescription(possibleEnemyUnits[i].prefab)));
            }

            for (int i = 0; i < possibleAllyUnits.Length; i++)
            {
                allyData.Add(new EnemyData(possibleAllyUnits[i], possibleAllyUnits[i].description + getDescription(possibleAllyUnits[i].prefab)));
            }
        }

        //filter
        EnemyData[] enemyFilterResults = enemyData.ToArray();
        EnemyData[] allyFilterResults = allyData.ToArray();

        // Filter index: 0 is all, 1 is melee, 2 is ranged (distance units and spear and grenade
        // throwers), 3 is siege, 4 is horse, 5 is elephant, 6 is armored (an Armor anywhere in the
        // prefab), and 7 is prefab names containing Santa.
        switch (unitFilterDropdown.value)
        {
            case 0:
                //entire list
                break;
            case 1:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponent<MeleeAI>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponent<MeleeAI>() != null).ToArray();
                break;
            case 2:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponent<Distance_AI>() != null || n.source.prefab.GetComponent<SpearThrower_AI>() != null || n.source.prefab.GetComponent<GrenadeThrower_AI>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponent<Distance_AI>() != null || n.source.prefab.GetComponent<SpearThrower_AI>() != null || n.source.prefab.GetComponent<GrenadeThrower_AI>() != null).ToArray();
                break;
            case 3:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponent<ISiegeWeapon>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponent<ISiegeWeapon>() != null).ToArray();
                break;
            case 4:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponent<Horse_AI>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponent<Horse_AI>() != null).ToArray();
                break;
            case 5:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponent<Elephant_AI>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponent<Elephant_AI>() != null).ToArray();
                break;
            case 6:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.GetComponentInChildren<Armor>() != null).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.GetComponentInChildren<Armor>() != null).ToArray();
                break;
            case 7:
                enemyFilterResults = enemyFilterResults.Where(n => n.source.prefab.name.Contains("Santa") == true).ToArray();
                allyFilterResults = allyFilterResults.Where(n => n.source.prefab.name.Contains("Santa") == true).ToArray();
                break;
        }

        //search input
        Func<EnemyData, bool> searchAllows = (entry) =>
        {
            // Search is a case-insensitive substring match against the prefab name or the database
            // description. The generated stat lines are not searched. A search text of only spaces
            // trims to empty and matches every entry.
            string searchText = unitSearchInputField.text.ToLower().Trim();

            if (entry.source.prefab.name.ToLower().Contains(searchText))
            {
                return true;
            }

            if (entry.source.description.ToLower().Contains(searchText))
            {
                return true;
            }

            return false;
        };

        if (!string.IsNullOrEmpty(unitSearchInputField.text))
        {
            enemyFilterResults = enemyFilterResults.Where(n => searchAllows(n) == true).ToArray();
            allyFilterResults = allyFilterResults.Where(n => searchAllows(n) == true).ToArray();
        }

        // Slots are a fixed pool of Image children, inactive ones included. Results fill the first
        // slots and the rest are hidden, so any results beyond the pool size are not shown. For
        // example, 40 slots and 12 results show slots 0 to 11.
        for (int i = 0, d = 0; i < enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true).Length; i++)
        {
            if (d < enemyFilterResults.Length)
            {
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].gameObject.SetActive(true);
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].sprite = enemyFilterResults[d].source.icon;
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().prefab = enemyFilterResults[d].source.prefab;
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().troopId = enemyFilterResults[d].source.id;
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().placeForwardDirection = enemyFilterResults[d].source.placeForwardDirection;
                // The tooltip shows the description with its first line in italics.
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TextTooltip>().text = formatDescription(enemyFilterResults[d].description);
            }
            else
            {
                enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].gameObject.SetActive(false);
            }

            d++;
        }

        // The ally list is filled the same way as the enemy list.
        for (int i = 0, d = 0; i < allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true).Length; i++)
        {
            if (d < allyFilterResults.Length)
            {
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].gameObject.SetActive(true);
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].sprite = allyFilterResults[d].source.icon;
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().prefab = allyFilterResults[d].source.prefab;
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().troopId = allyFilterResults[d].source.id;
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TroopSelectionImage>().placeForwardDirection = allyFilterResults[d].source.placeForwardDirection;
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].GetComponent<TextTooltip>().text = formatDescription(allyFilterResults[d].description);
            }
            else
            {
                allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)[i].gameObject.SetActive(false);
            }

            d++;
        }

        // A value of 1 scrolls each list back to the top.
        enemyScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        allyScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Fills the object list's slots with the objects that pass the name filter: 1 is wood, 2 is
    /// stone or castletower_, 3 is trap, all compared in lower case. Slots beyond the results stay
    /// hidden.
    /// </summary>
    private void updateObjectScrollView()
    {
        int i = 0;

        if (objectDatabase == null)
        {
            objectDatabase = (ObjectDatabase)Resources.Load("CustomAssets/ObjectDatabase");
        }

        ObjectDatabase.CustomObject[] objects = objectDatabase.objects;

        switch (objectFilterDropdown.value)
        {
            case 0:
                //entire list
                break;
            case 1:
                objects = objects.Where(n => n.prefab.name.ToLower().Contains("wood")).ToArray();
                break;
            case 2:
                objects = objects.Where(n => n.prefab.name.ToLower().Contains("stone") || n.prefab.name.ToLower().Contains("castletower_")).ToArray();
                break;
            case 3:
                objects = objects.Where(n => n.prefab.name.ToLower().Contains("trap")).ToArray();
                break;
        }

        foreach (ObjectSelectionImage a in objectsScrollView.content.GetComponentsInChildren<ObjectSelectionImage>(true))
        {
            // Each slot is hidden first and made active again only if it receives an object.
            a.gameObject.SetActive(false);

            if (i < objects.Length)
            {
                a.GetComponent<Image>().sprite = objects[i].icon;
                a.prefab = objects[i].prefab;
                a.objectId = objects[i].id;
                a.GetComponent<TextTooltip>().text = objects[i].description;
                a.gameObject.SetActive(true);

                // Removing the handler before adding it keeps repeated refreshes from stacking
                // duplicate click handlers on a slot.
                a.onClick.RemoveListener(placeObjectSelectionChanged);
                a.onClick.AddListener(placeObjectSelectionChanged);
            }

            i++;
        }

        // A value of 0 scrolls back to the left end.
        objectsScrollView.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Asks every active building part to refresh itself. This is called after building pieces are
    /// removed, swapped or loaded, and when a preview is dropped.
    /// </summary>
    private void requestBuildUpdate()
    {
        BuildingPart[] b = FindObjectsOfType<BuildingPart>();

        for (int i = 0; i < b.Length; i++)
        {
            b[i].BuildUpdate();
        }
    }

    /// <summary>
    /// Shows the snap colliders on every active building part. This is called while a building
    /// piece is being prepared as a preview.
    /// </summary>
    private void requestShowBuildColliders()
    {
        BuildingPart[] b = FindObjectsOfType<BuildingPart>();

        for (int i = 0; i < b.Length; i++)
        {
            b[i].showColliders();
        }
    }

    /// <summary>
    /// Hides the snap colliders on every active building part.
    /// </summary>
    private void requestHideBuildColliders()
    {
        BuildingPart[] b = FindObjectsOfType<BuildingPart>();

        for (int i = 0; i < b.Length; i++)
        {
            b[i].hideColliders();
        }
    }

    /// <summary>
    /// Never ends. Each pass finds the units, waits one frame, counts them by team and writes both
    /// totals, so the counts lag the scene by one frame. Units whose type is neither Blue nor Red
    /// are not counted.
    /// </summary>
    private IEnumerator countUnits()
    {
        while (true)
        {
            var units = FindObjectsOfType<CustomBattleEditorUnit>();

            int blueCount = 0;
            int redCount = 0;

            yield return null;

            for (int i = 0; i < units.Length; i++)
            {
                if (units[i].unitType == Unit.UnitType.Blue)
                {
                    blueCount++;
                }
                else if (units[i].unitType == Unit.UnitType.Red)
                {
                    redCount++;
                }
            }

            blueUnitsText.text = blueCount.ToString();
            redUnitsText.text = redCount.ToString();
        }
    }

    /// <summary>
    /// Sets a position after a delay. The swap faction button uses it for swapped catapults.
    /// </summary>
    private IEnumerator setPositionDelayed(GameObject targetObject, Vector3 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        targetObject.transform.position = position;
    }

    /// <summary>
    /// Invoked by name 0.05 s after the player's catapult is built. It drops the catapult onto the
    /// terrain again and raises it by the correction height, and does nothing if the weapon is gone
    /// or is no longer a catapult.
    /// </summary>
    private void setPlayerCatapultHeight()
    {
        if (sWeapon != null && sWeapon.GetComponent<Catapult_AI>() != null)
        {
            Vector3 pos = placeOnTerrain(sWeapon);
            pos.y += catapultCorrectionHeight;
            sWeapon.transform.position = pos;
        }
    }

    /// <summary>
    /// Moves the preview to the cursor point. A single object sits there directly, and several
    /// objects are laid out in the selected formation around it, each dropped onto the ground by
    /// its own downward ray. If the first preview object was destroyed elsewhere, for example a
    /// target marker removed by a gamemode change, the preview is cleared.
    /// </summary>
    private void setPreviewPosition(Vector3 midPoint)
    {
        if (preview == null) return;
        if (preview[0] == null)
        {
            preview = null;
            return;
        }

        //1 unit
        if (preview.Length == 1)
        {
            // A single object goes straight to the hit point, and a catapult is raised by the
            // correction height.
            preview[0].transform.position = midPoint;

            if (preview[0].GetComponent<Catapult_AI>() != null)
            {
                preview[0].transform.position = new Vector3(preview[0].transform.position.x, preview[0].transform.position.y + catapultCorrectionHeight, preview[0].transform.position.z);
            }

            return;
        }

        // Formation axes come from the first preview's forward and right vectors, so turning it
        // turns the whole formation. The step between objects is troopDistanceSlider + 1.
        switch (selectedPlacementShape)
        {
            case PlacementShape.Rectangle:
                {
                    // Rectangle: k = round(sqrt(amount)) objects per column, alternating ahead of
                    // and behind the middle. After k objects the next column starts 2 + distance
                    // further sideways. With 9 objects and distance 0, k is 3: the columns sit 0,
                    // 2 and 4 units to the side, at offsets 0, -2, +2, then -1, +1, -3, then 0,
                    // -2, +2.
                    int k = Mathf.RoundToInt(Mathf.Sqrt((int)troopAmountSlider.value));
                    float offsetRight = 0;
                    for (int i = 0, c = 0; i < preview.Length; i++)
                    {
                        //calc pos
                        Vector3 pos = midPoint;

                        if (i != 0)
                        {
                            if (i % 2 == 0)
                            {
                                if (placeForwardDirection)
                                {
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * c;
                                    pos += preview[0].transform.right * offsetRight;
                                }
                                else
                                {
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * c;
                                    pos += preview[0].transform.forward * offsetRight;
                                }
                            }
                            else
                            {
                                if (placeForwardDirection)
                                {
                                    pos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (c + 1);
                                    pos += preview[0].transform.right * offsetRight;
                                }
                                else
                                {
                                    pos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (c + 1);
                                    pos += preview[0].transform.forward * offsetRight;
                                }
                            }

                        }

                        //get height
                        RaycastHit posHit;
                        // Height: a ray cast down from 2 units above the first preview's height
                        // finds the ground under this spot. If it hits nothing, the spot keeps the
                        // cursor point's height.
                        Vector3 newPos = pos;
                        newPos.y = preview[0].transform.position.y + 2;
                        Ray ray = new Ray(newPos, Vector3.down);
                        if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                        {
                            pos.y = posHit.point.y;
                        }



                        //set pos
                        preview[i].transform.position = pos;

                        c++;

                        // After k objects the column counter wraps to 0 and the sideways offset
                        // grows by 2 + distance.
                        if (c == k)
                        {
                            c = 0;
                            offsetRight += 2 + troopDistanceSlider.value;
                        }
                    }
                }
                break;
            case PlacementShape.Circle:
                {
                    // Circle: objects are spread evenly over 360 degrees on a radius of sqrt(n) ×
                    // 1.5 + distance. For example, 16 objects at distance 0 give 22.5 degree steps
                    // on a radius of 6. Angles use world axes, with the first object straight
                    // along +z from the point, so the circle ignores the preview's rotation.
                    float rotDistance = 360.0f / preview.Length;
                    float circleRadius = Mathf.Sqrt(preview.Length) * 1.5f + troopDistanceSlider.value;

                    for (int i = 0; i < preview.Length; i++)
                    {
                        //calc pos
                        Vector3 pos = midPoint;
                        pos.x = midPoint.x + circleRadius * Mathf.Sin(rotDistance * i * Mathf.Deg2Rad);
                        pos.z = midPoint.z + circleRadius * Mathf.Cos(rotDistance * i * Mathf.Deg2Rad);

                        //get height
                        RaycastHit posHit;
                        Vector3 newPos = pos;
                        newPos.y = preview[0].transform.position.y + 2;
                        Ray ray = new Ray(newPos, Vector3.down);
                        if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                        {
                            pos.y = posHit.point.y;
                        }

                        //set pos
                        preview[i].transform.position = pos;
                    }
                }
                break;
            case PlacementShape.Triangle:
                {
                    // Triangle: the first object is the tip, followed by rows of 2, 4, 6 and so
                    // on. vSize marks where a row ends, and each new row sits 2 + distance further
                    // sideways. With 7 objects the tip is index 0, the first row is indices 1 and
                    // 2, and the second row is indices 3 to 6.
                    int k = 0;
                    int vSize = 3;
                    float offsetRight = 2;

                    for (int i = 0; i < preview.Length; i++)
                    {
                        if (i == 0)
                        {
                            preview[i].transform.position = midPoint;
                        }
                        else if (k == 1)
                        {
                            //second one
                            Vector3 pos = midPoint;

                            if (placeForwardDirection)
                            {
                                pos += preview[0].transform.right * offsetRight;
                            }
                            else
                            {
                                pos += preview[0].transform.forward * offsetRight;
                            }

                            RaycastHit posHit;
                            Vector3 newPos = pos;
                            newPos.y = preview[0].transform.position.y + 2;
                            Ray ray = new Ray(newPos, Vector3.down);
                            if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                            {
                                pos.y = posHit.point.y;
                            }

                            //set pos
                            preview[i].transform.position = pos;
                        }
                        else
                        {
                            Vector3 pos = midPoint;

                            if (k % 2 == 0)
                            {
                                if (placeForwardDirection)
                                {
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * k;
                                    pos += preview[0].transform.right * offsetRight;
                                }
                                else
                                {
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * k;
                                    pos += preview[0].transform.forward * offsetRight;
                                }
                            }
                            else
                            {
                                if (placeForwardDirection)
                                {
                                    pos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (k - 1);
                                    pos += preview[0].transform.right * (offsetRight - 2);
                                }
                                else
                                {
                                    pos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (k - 1);
                                    pos += preview[0].transform.forward * (offsetRight - 2);
                                }


                                //set pos
                                preview[i].transform.position = pos;
                            }

                            RaycastHit posHit;
                            Vector3 newPos = pos;
                            newPos.y = preview[0].transform.position.y + 2;
                            Ray ray = new Ray(newPos, Vector3.down);
                            if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                            {
                                pos.y = posHit.point.y;
                            }

                            //set pos
                            preview[i].transform.position = pos;
                        }

                        k++;

                        // At a row end k returns to 1, the next row is two objects longer, and it
                        // moves 2 + distance further sideways.
                        if (k == vSize)
                        {
                            k = 1;
                            vSize += 2;
                            offsetRight += 2 + troopDistanceSlider.value;
                        }
                    }
                }
                break;
            case PlacementShape.VShape:
                {
                    // V shape: even indices go ahead of the point and odd indices behind it, each
                    // also stepped sideways by the same amount, so both arms trail to one side.
                    // With step 1, index 1 is at (-2 along, 2 across), index 2 at (2, 2), index 3
                    // at (-4, 4) and index 4 at (4, 4).
                    for (int i = 0; i < preview.Length; i++)
                    {
                        //calc pos
                        if (i == 0)
                        {
                            preview[i].transform.position = midPoint;
                        }
                        else
                        {
                            Vector3 pos = midPoint;

                            if (i % 2 == 0)
                            {
                                if (placeForwardDirection)
                                {
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                }
                                else
                                {
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                }
                            }
                            else
                            {
                                if (placeForwardDirection)
                                {
                                    pos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (i + 1);
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * (i + 1);
                                }
                                else
                                {
                                    pos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (i + 1);
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * (i + 1);
                                }
                            }

                            //set pos
                            RaycastHit posHit;
                            Vector3 newPos = pos;
                            newPos.y = preview[0].transform.position.y + 2;
                            Ray ray = new Ray(newPos, Vector3.down);
                            if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                            {
                                pos.y = posHit.point.y;
                            }

                            preview[i].transform.position = pos;
                        }
                    }
                }
                break;
            case PlacementShape.Line:
                {
                    // Line: even indices go ahead of the point and odd indices behind it, with no
                    // sideways step. With step 1, index 1 is at -2, index 2 at +2, index 3 at -4
                    // and index 4 at +4.
                    for (int i = 0; i < preview.Length; i++)
                    {
                        //calc pos
                        if (i == 0)
                        {
                            preview[i].transform.position = midPoint;
                        }
                        else
                        {
                            Vector3 pos = midPoint;

                            if (i % 2 == 0)
                            {
                                if (placeForwardDirection)
                                {
                                    pos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                }
                                else
                                {
                                    pos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                }
                            }
                            else
                            {
                                if (placeForwardDirection)
                                {
                                    pos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (i + 1);
                                }
                                else
                                {
                                    pos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (i + 1);
                                }

                                preview[i].transform.position = pos;
                            }

                            //set pos
                            RaycastHit posHit;
                            Vector3 newPos = pos;
                            newPos.y = preview[0].transform.position.y + 2;
                            Ray ray = new Ray(newPos, Vector3.down);
                            if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                            {
                                pos.y = posHit.point.y;
                            }

                            //set pos
                            preview[i].transform.position = pos;
                        }
                    }
                }
                break;
            case PlacementShape.HalfCircle:
                {
                    // Half circle: like the circle, but over 180 degrees, so n objects are 180 / n
                    // degrees apart and the last one stops one step short of the far end. For
                    // example, 6 objects sit at 0, 30, 60, 90, 120 and 150 degrees.
                    float rotDistance = 180.0f / preview.Length;
                    float circleRadius = Mathf.Sqrt(preview.Length) * 1.5f + troopDistanceSlider.value;

                    for (int i = 0; i < preview.Length; i++)
                    {
                        //calc pos
                        Vector3 pos = midPoint;
                        pos.x = midPoint.x + circleRadius * Mathf.Sin(rotDistance * i * Mathf.Deg2Rad);
                        pos.z = midPoint.z + circleRadius * Mathf.Cos(rotDistance * i * Mathf.Deg2Rad);

                        //get height
                        RaycastHit posHit;
                        Vector3 newPos = pos;
                        newPos.y = preview[0].transform.position.y + 2;
                        Ray ray = new Ray(newPos, Vector3.down);
                        if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
                        {
                            pos.y = posHit.point.y;
                        }

                        //set pos
                        preview[i].transform.position = pos;
                    }
                }
                break;
        }

        // Catapults in any formation are raised by the correction height after the layout.
        if (preview[0].GetComponent<Catapult_AI>() != null)
        {
            for (int i = 0; i < preview.Length; i++)
            {
                preview[i].transform.position = new Vector3(preview[i].transform.position.x, preview[i].transform.position.y + catapultCorrectionHeight, preview[i].transform.position.z);
            }
        }
    }

    /// <summary>
    /// First restores the saved materials of the previous selection and removes its range circles.
    /// Then it selects each unit and custom object whose screen position lies inside the drag
    /// rectangle or that is in ignoreCheckList, highlights it and saves its materials. Passing the
    /// current selection keeps it, and a call with no arguments selects only what the rectangle
    /// covers.
    /// </summary>
    private void selectUnits(params GameObject[] ignoreCheckList)
    {
        if (selectedUnits != null && selectedUnits.Length > 0)
        {
            // Failures while removing the old circles or gizmos are ignored.
            try
            {
                for (int i = 0; i < unitRangeCircles.Count; i++)
                {
                    Destroy(unitRangeCircles[i]);
                }
            }
            catch
            {
            }

            try
            {
                if (moveGizmos != null)
                {
                    Destroy(moveGizmos);
                }
            }
            catch
            {
            }

            // selectedUnitsIndex walks the material rows in the order they were stored: a unit's
            // own row, then a horse rider row, an elephant rider row and a control unit row when
            // those exist, or a single row for a custom object.
            int selectedUnitsIndex = 0;
            int materialIndex = 0;

            foreach (GameObject unit in selectedUnits)
            {
                if (unit.GetComponent<CustomBattleEditorUnit>() != null)
                {
                    materialIndex = 0;

                    foreach (SkinnedMeshRenderer a in unit.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        if (unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red)
                        {
                            try
                            {
                                // A missing entry or an index out of range falls back to the
                                // team's default material.
                                a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                            }
                            catch
                            {
                                a.sharedMaterial = defaultEnemyMaterial;
                            }
                        }
                        else
                        {
                            try
                            {
                                a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                            }
                            catch
                            {
                                a.sharedMaterial = defaultAlliedMaterial;
                            }
                        }

                        materialIndex++;
                    }

                    materialIndex = 0;
                    selectedUnitsIndex++;

                    if (unit.GetComponent<Horse_AI>() != null)
                    {
                        foreach (SkinnedMeshRenderer a in unit.GetComponent<Horse_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            if (unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red)
                            {
                                try
                                {
                                    a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                }
                                catch
                                {
                                    a.sharedMaterial = defaultEnemyMaterial;
                                }
                            }
                            else
                            {
                                try
                                {
                                    a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                }
                                catch
                                {
                                    a.sharedMaterial = defaultAlliedMaterial;
                                }
                            }

                            materialIndex++;
                        }

                        selectedUnitsIndex++;
                    }

                    if (unit.GetComponent<Elephant_AI>() != null)
                    {
                        foreach (SkinnedMeshRenderer a in unit.GetComponent<Elephant_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            if (unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red)
                            {
                                try
                                {
                                    a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                }
                                catch
                                {
                                    a.sharedMaterial = defaultEnemyMaterial;
                                }
                            }
                            else
                            {
                                try
                                {
                                    a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                }
                                catch
                                {
                                    a.sharedMaterial = defaultAlliedMaterial;
                                }
                            }

                            materialIndex++;
                        }

                        selectedUnitsIndex++;
                    }

                    // controlUnit is read by reflection as a public instance field of the AI's
                    // runtime type. AI types without such a field are skipped, just as when the
                    // materials were stored.
                    if (unit.GetComponent<AI>() != null)
                    {
                        FieldInfo field = (unit.GetComponent<AI>()).GetType().GetField("controlUnit");
                        if (field != null)
                        {
                            Unit controlUnit = (Unit)field.GetValue(unit.GetComponent<AI>());

                            foreach (SkinnedMeshRenderer a in controlUnit.GetComponentsInChildren<SkinnedMeshRenderer>())
                            {
                                if (unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red)
                                {
                                    try
                                    {
                                        a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                    }
                                    catch
                                    {
                                        a.sharedMaterial = defaultEnemyMaterial;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        a.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                                    }
                                    catch
                                    {
                                        a.sharedMaterial = defaultAlliedMaterial;
                                    }
                                }

                                materialIndex++;
                            }

                            selectedUnitsIndex++;
                        }
                    }
                }
                else if (unit.GetComponent<CustomBattleCustomObject>() != null)
                {
                    materialIndex = 0;

                    // A custom object's root renderer gets all of its slots back at once, and each
                    // child renderer gets one material back.
                    if (unit.GetComponent<Renderer>() != null)
                    {
                        Material[] originMats = new Material[unit.GetComponent<Renderer>().sharedMaterials.Length];

                        for (int i = 0; i < originMats.Length; i++)
                        {
                            originMats[i] = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                            materialIndex++;
                        }

                        unit.GetComponent<Renderer>().sharedMaterials = originMats;
                    }

                    foreach (Renderer renderers in unit.GetComponentsInChildren<Renderer>(false).Where(r => r.gameObject != unit))
                    {
                        try
                        {
                            renderers.sharedMaterial = selectedUnitsOriginalMaterials[selectedUnitsIndex, materialIndex];
                        }
                        catch
                        {
                            // Children of a custom object fall back to the enemy default material.
                            renderers.sharedMaterial = defaultEnemyMaterial;
                        }

                        materialIndex++;
                    }

                    selectedUnitsIndex++;
                }
            }
        }

        List<GameObject> newSelectedUnits = new List<GameObject>();
        List<Material[]> originMaterials = new List<Material[]>();
        // A fresh list replaces the old circle list, whose circles were destroyed above.
        unitRangeCircles = new List<GameObject>();

        foreach (CustomBattleEditorUnit customUnit in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(customUnit.transform.position);
            screenPos.z = 0;
            // Contains with allowInverse set to true accepts rectangles dragged in any direction.
            // z is set to zero because only screen x and y take part in the test.
            if (selectionRect.Contains(screenPos, true) || (ignoreCheckList != null && Array.IndexOf(ignoreCheckList, customUnit.gameObject) != -1))
            {
                List<Material> unitOriginMaterials = new List<Material>();

                // Each skinned renderer's shared material is saved, then replaced with the team's
                // highlight material.
                foreach (SkinnedMeshRenderer unitMeshRenderers in customUnit.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    if (customUnit.unitType == Unit.UnitType.Red)
                    {
                        unitOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                        unitMeshRenderers.sharedMaterial = highlightedRedMaterial;
                    }
                    else
                    {
                        unitOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                        unitMeshRenderers.sharedMaterial = highlightedBlueMaterial;
                    }
                }

                if (customUnit.GetComponent<AI>() != null)
                {
                    // Units with an AI get a range circle at their position, scaled by their
                    // follow distance.
                    GameObject unitRangeCircle = Instantiate(this.unitRangeCircle);
                    unitRangeCircle.transform.position = customUnit.transform.position;
                    float rangeMultiplier = customUnit.GetComponent<AI>().followDistance;

                    // Guard mode modifiers change the circle only for units without Distance_AI,
                    // and the first flag that is set wins: double gives ×2, half ×0.5, quarter
                    // ×0.25. For example, a follow distance of 10 with half range gives a scale of
                    // 500 × 500 × 100.
                    if (customUnit.guardMode && customUnit.GetComponent<Distance_AI>() == null)
                    {
                        if (customUnit.doubleRange)
                        {
                            rangeMultiplier *= 2;
                        }
                        else if (customUnit.halfRange)
                        {
                            rangeMultiplier *= .5f;
                        }
                        else if (customUnit.quaterRange)
                        {
                            rangeMultiplier *= .25f;
                        }
                    }

                    unitRangeCircle.transform.localScale = new Vector3(100 * rangeMultiplier, 100 * rangeMultiplier, 100);

                    if (customUnit.unitType == Unit.UnitType.Red)
                    {
                        unitRangeCircle.GetComponent<MeshRenderer>().sharedMaterial = redUnitRangeCircle;
                    }
                    else
                    {
                        unitRangeCircle.GetComponent<MeshRenderer>().sharedMaterial = blueUnitRangeCircle;
                    }

                    unitRangeCircles.Add(unitRangeCircle);
                }

                newSelectedUnits.Add(customUnit.gameObject);
                // A row is stored for every selected unit even when it has no skinned renderers,
                // which keeps the rows in step with selectedUnits.
                originMaterials.Add(unitOriginMaterials.ToArray());

                // Horse and elephant riders are highlighted too, and their rows follow straight
                // after their unit's row.
                if (customUnit.GetComponent<Horse_AI>() != null)
                {
                    List<Material> horseOriginMaterials = new List<Material>();

                    foreach (SkinnedMeshRenderer unitMeshRenderers in customUnit.GetComponent<Horse_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        if (customUnit.unitType == Unit.UnitType.Red)
                        {
                            horseOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                            unitMeshRenderers.sharedMaterial = highlightedRedMaterial;
                        }
                        else
                        {
                            horseOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                            unitMeshRenderers.sharedMaterial = highlightedBlueMaterial;
                        }
                    }

                    originMaterials.Add(horseOriginMaterials.ToArray());
                }

                if (customUnit.GetComponent<Elephant_AI>() != null)
                {
                    List<Material> elephantOriginMaterials = new List<Material>();

                    foreach (SkinnedMeshRenderer unitMeshRenderers in customUnit.GetComponent<Elephant_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        if (customUnit.unitType == Unit.UnitType.Red)
                        {
                            elephantOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                            unitMeshRenderers.sharedMaterial = highlightedRedMaterial;
                        }
                        else
                        {
                            elephantOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                            unitMeshRenderers.sharedMaterial = highlightedBlueMaterial;
                        }
                    }

                    originMaterials.Add(elephantOriginMaterials.ToArray());
                }

                // A control unit found by reflection is highlighted, and its row comes after any
                // rider rows.
                if (customUnit.GetComponent<AI>() != null)
                {
                    FieldInfo field = (customUnit.GetComponent<AI>()).GetType().GetField("controlUnit");
                    if (field != null)
                    {
                        Unit controlUnit = (Unit)field.GetValue(customUnit.GetComponent<AI>());

                        List<Material> controlOriginMaterials = new List<Material>();

                        foreach (SkinnedMeshRenderer unitMeshRenderers in controlUnit.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            if (customUnit.unitType == Unit.UnitType.Red)
                            {
                                controlOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                                unitMeshRenderers.sharedMaterial = highlightedRedMaterial;
                            }
                            else
                            {
                                controlOriginMaterials.Add(unitMeshRenderers.sharedMaterial);
                                unitMeshRenderers.sharedMaterial = highlightedBlueMaterial;
                            }
                        }

                        originMaterials.Add(controlOriginMaterials.ToArray());
                    }
                }
            }
        }

        foreach (CustomBattleCustomObject customObject in FindObjectsOfType<CustomBattleCustomObject>())
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(customObject.transform.position);
            screenPos.z = 0;
            if (selectionRect.Contains(screenPos, true) || (ignoreCheckList != null && Array.IndexOf(ignoreCheckList, customObject.gameObject) != -1))
            {
                newSelectedUnits.Add(customObject.gameObject);

                List<Material> objectOriginMaterials = new List<Material>();

                // The root renderer is highlighted on every sub-material slot. The child loop that
                // follows skips the root, which GetComponentsInChildren includes, so that its
                // rows hold only the children's materials.
                if (customObject.GetComponent<Renderer>() != null)
                {
                    Material[] originMats = new Material[customObject.GetComponent<Renderer>().sharedMaterials.Length];

                    for (int i = 0; i < customObject.GetComponent<Renderer>().sharedMaterials.Length; i++)
                    {
                        objectOriginMaterials.Add(customObject.GetComponent<Renderer>().sharedMaterials[i]);
                        originMats[i] = highlightedObjectMaterial;
                    }

                    customObject.GetComponent<Renderer>().sharedMaterials = originMats;
                }

                foreach (Renderer renderers in customObject.GetComponentsInChildren<Renderer>(false).Where(r => r.gameObject != customObject.gameObject))
                {
                    objectOriginMaterials.Add(renderers.sharedMaterial);
                    renderers.sharedMaterial = highlightedObjectMaterial;
                }

                originMaterials.Add(objectOriginMaterials.ToArray());
            }
        }

        // The rows are copied into a rectangular array. Entries past a row's length stay null.
        selectedUnitsOriginalMaterials = new Material[originMaterials.Count, 10000];
        for (int i = 0; i < selectedUnitsOriginalMaterials.GetLength(0); i++)
        {
            for (int j = 0; j < originMaterials[i].Length; j++)
            {
                selectedUnitsOriginalMaterials[i, j] = originMaterials[i][j];
            }
        }

        selectedUnits = newSelectedUnits.ToArray();
        selectionImageRect.gameObject.SetActive(false);

        // The drag rectangle is reset so that the next mouse up does not select again.
        if (selectionRect.min != Vector2.zero || selectionRect.max != Vector2.zero)
        {
            selectionRect.min = Vector2.zero;
            selectionRect.max = Vector2.zero;
        }

        // The behaviour panel receives one entry per selected object. Objects without
        // CustomBattleEditorUnit give null entries.
        if (newSelectedUnits == null || newSelectedUnits.Count == 0)
        {
            unitBehaviourPanel.Init(null);
            unitBehaviourPanel.gameObject.SetActive(false);
        }
        else
        {
            unitBehaviourPanel.gameObject.SetActive(true);
            unitBehaviourPanel.Init(newSelectedUnits.Select(n => n.GetComponent<CustomBattleEditorUnit>()).ToArray());
        }
    }

    /// <summary>
    /// Only keeps the UI selection image hidden. The visible drag box comes from OnGUI.
    /// </summary>
    private void drawSelectionRect()
    {
        selectionImageRect.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Style of the box that OnGUI draws for the drag.
    /// </summary>
    [Header("SelectionRect")]
    [SerializeField]
    private GUIStyle selectionRectStyle;

    /// <summary>
    /// Draws the drag box while the button is held and both corners are set. GUI coordinates grow
    /// downward while mouse coordinates grow upward, so y is flipped and the height works out to
    /// min.y - max.y. On a 1080 pixel screen, min (100, 800) and max (300, 500) give a box at x
    /// 100, y 280, 200 wide and 300 high.
    /// </summary>
    private void OnGUI()
    {
        if (selectionRect.min != Vector2.zero && selectionRect.max != Vector2.zero && Input.GetKey(KeyCode.Mouse0))
        {
            GUI.Box(new Rect(selectionRect.min.x, Screen.height - selectionRect.min.y, selectionRect.max.x - selectionRect.min.x, -1 * (Screen.height - selectionRect.min.y - (Screen.height - selectionRect.max.y))), string.Empty, selectionRectStyle);
        }
    }


    /// <summary>
    /// Destroys and regenerates the terrain from the current controls and seed, collects its trees
    /// and runs clearTrees. Optional flags: [0] drops all troops onto the new terrain again after
    /// 0.5 s, [1] hides every tree, [2] skips clearTrees. Loading passes false, true, true, so the
    /// trees stay hidden until the loader shows them itself.
    /// </summary>
    private void requestTerrainRebuild(params bool[] customSettings)
    {
        //destroy terrain

        if (currentTerrain != null)
        {
            Destroy(currentTerrain);
        }

        //create new terrain
        currentTerrain = environmentGenerator.createEnvironment(flatTerrainToggle.isOn, grassToggle.isOn, rocksToggle.isOn, treesToggle.isOn, (CustomBattleData.CustomTerrainData.TerrainType)terrainTypeDropdown.value, currentSeed, weatherToggle.isOn, nightToggle.isOn, cloudsAmountDropdown.GetComponent<EnumDropdown>().getEnumValue<CustomBattleData.CustomTerrainData.CloudAmount>());

        // Flag 0 is read only when at least one flag is passed. Missing flags count as false.
        if (customSettings != null && customSettings.Length > 0)
        {
            if (customSettings[0] == true)
            {
                Invoke("replaceAllTroops", 0.5f);
            }
        }

        //collect trees

        List<GameObject> trees = new List<GameObject>();

        // Trees are found by the Tree tag among all children of the terrain, inactive ones
        // included.
        foreach (Transform a in currentTerrain.GetComponentsInChildren<Transform>(true))
        {
            if (a.gameObject.tag == "Tree")
            {
                trees.Add(a.gameObject);
            }
        }

        this.trees = trees.ToArray();

        // Flag 1 deactivates every collected tree.
        if (customSettings != null && customSettings.Length > 1)
        {
            if (customSettings[1] == true)
            {
                for (int i = 0; i < this.trees.Length; i++)
                {
                    this.trees[i].SetActive(false);
                }
            }
        }

        // Flag 2 returns before clearTrees, so hidden trees stay hidden.
        if (customSettings != null && customSettings.Length > 2)
        {
            if (customSettings[2] == true)
            {
                return;
            }
        }

        clearTrees();
    }

    /// <summary>
    /// Parameterless wrapper, so clearTrees can be called by name through Invoke.
    /// </summary>
    private void internal_InvokeClearTrees()
    {
        clearTrees();
    }

    /// <summary>
    /// Hides trees within 75 units of a castle or 20 units of a building part, and shows all the
    /// others. Only trees in the wrong state are touched, so trees that stay visible are not grown
    /// again. Flags: [0] skips the GrowLerp added to trees shown again, [1] disables the renderer
    /// of trees shown again.
    /// </summary>
    private void clearTrees(params bool[] customSettings)
    {
        //get references
        Castle[] castles = FindObjectsOfType<Castle>();
        BuildingPart[] buildingParts = FindObjectsOfType<BuildingPart>();

        bool nearBuilding = false;

        bool lerpTrees = true;
        bool hideLoadedTrees = false;

        if (customSettings != null && customSettings.Length > 0)
        {
            if (customSettings[0] == true)
            {
                lerpTrees = false;
            }
        }

        if (customSettings != null && customSettings.Length > 1)
        {
            if (customSettings[1] == true)
            {
                hideLoadedTrees = true;
            }
        }

        //filter trees
        for (int i = 0; i < trees.Length; i++)
        {
            // Destroyed trees are skipped.
            if (trees[i] != null)
            {
                nearBuilding = false;

                foreach (Castle a in castles)
                {
                    if (Vector3.Distance(a.transform.position, trees[i].transform.position) < 75)
                    {
                        nearBuilding = true;
                        break;
                    }
                }

                foreach (BuildingPart a in buildingParts)
                {
                    if (Vector3.Distance(a.transform.position, trees[i].transform.position) < 20)
                    {
                        nearBuilding = true;
                        break;
                    }
                }

                // A tree is in the wrong state when it is active near a building, or inactive and
                // clear of all buildings, and only then is it toggled. For example, an active tree
                // 50 units from a castle is hidden, and the same tree, inactive and 80 units away,
                // is shown again.
                if (trees[i].activeInHierarchy == nearBuilding)
                {
                    trees[i].SetActive(!nearBuilding);

                    if (trees[i].activeInHierarchy)
                    {
                        // A tree shown again normally grows in through GrowLerp.
                        if (lerpTrees)
                        {
                            trees[i].AddComponent<GrowLerp>();
                        }

                        if (hideLoadedTrees)
                        {
                            if (trees[i].GetComponent<Renderer>() != null)
                            {
                                trees[i].GetComponent<Renderer>().enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops every unit, the player and the target marker onto the terrain, raising catapults by
    /// the correction height. It is invoked by name after terrain or object changes.
    /// </summary>
    private void replaceAllTroops()
    {
        foreach (var a in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            a.transform.position = placeOnTerrain(a.gameObject);

            if (a.GetComponent<Catapult_AI>() != null)
            {
                a.transform.position = new Vector3(a.transform.position.x, a.transform.position.y + catapultCorrectionHeight, a.transform.position.z);
            }
        }

        if (player != null)
        {
            player.transform.position = placeOnTerrain(player);
        }

        if (targetMarker != null)
        {
            targetMarker.transform.position = placeOnTerrain(targetMarker);
        }
    }

    /// <summary>
    /// Returns the object's position with y moved to the first terrain or placement-layer surface
    /// below a point 1 unit above it. For example, an object at y 5 over ground at y 3 gets y 3.
    /// With no hit the position comes back unchanged, and ground more than 1 unit above the object
    /// lies behind the ray's start, so it cannot be hit.
    /// </summary>
    private Vector3 placeOnTerrain(GameObject o)
    {
        Vector3 pos = o.transform.position;

        //place unit
        RaycastHit posHit;
        Vector3 newPos = pos;
        newPos.y += 1;
        Ray ray = new Ray(newPos, Vector3.down);
        if (Physics.Raycast(ray, out posHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer")))
        {
            pos.y = posHit.point.y;
        }

        return pos;
    }

    /// <summary>
    /// A shape change keeps the preview's yaw. With no preview, it builds one from the current id.
    /// </summary>
    private void placementShapeChanged(PlacementShape shape)
    {
        selectedPlacementShape = shape;

        if (preview != null && preview.Length > 0)
        {
            preparePreview(currentId, preview[0].transform.rotation.eulerAngles);
        }
        else
        {
            preparePreview(currentId);
        }
    }

    /// <summary>
    /// A list click switches to the Place tool and rebuilds the preview for the chosen prefab,
    /// keeping the old preview's yaw.
    /// </summary>
    private void placeTroopSelectionChanged(GameObject prefab, int id, bool placeForwardDirection)
    {
        selectedTool = CustomBattleEditorTool.Place;
        currentPlacementPrefab = prefab;

        this.placeForwardDirection = placeForwardDirection;

        if (preview != null && preview.Length > 0)
        {
            preparePreview(id, preview[0].transform.rotation.eulerAngles);
        }
        else
        {
            preparePreview(id);
        }
    }

    /// <summary>
    /// Clicks in the object list use the same path, with forward-direction placement.
    /// </summary>
    private void placeObjectSelectionChanged(GameObject prefab, int id)
    {
        placeTroopSelectionChanged(prefab, id, true);
    }

    /// <summary>
    /// Builds or resizes the preview for an id. A troop preview with the same id is resized in
    /// place, and any other preview is destroyed first. Ids -1 to -5, and ids of 100000 or more,
    /// get a single object; other ids get as many copies as troopAmountSlider shows. An optional
    /// rotation sets the yaw, and pitch and roll come from the prefab.
    /// </summary>
    private void preparePreview(int id, params Vector3[] rotation)
    {
        bool dynamicPreview = false;

        // Nothing can be previewed until a prefab has been picked.
        if (currentPlacementPrefab == null)
        {
            return;
        }

        if (preview != null)
        {
            if (preview[0].GetComponent<CustomBattleEditorUnit>() != null)
            {
                // Special ids are never resized, so picking the same special piece again starts
                // over with a new object.
                if (preview[0].GetComponent<CustomBattleEditorUnit>().id != id || (id == -1 || id == -2 || id == -3 || id == -4 || id == -5))
                {
                    destroyPreview();
                }
                else
                {
                    dynamicPreview = true;
                }
            }
            else
            {
                destroyPreview();
            }
        }

        currentId = id;

        if (id == -1 || id == -2 || id == -3 || id == -4 || id == -5)
        {
            preview = new GameObject[1];
            preview[0] = Instantiate(currentPlacementPrefab);

            preparePreviewObject(preview[0], id);

            return;
        }

        // Ids of 100000 or more are placed one at a time. Castle previews have their trigger box
        // colliders switched off.
        if (id >= 100000)
        {
            preview = new GameObject[1];
            preview[0] = Instantiate(currentPlacementPrefab);

            if (preview[0].GetComponent<Castle>() != null)
            {
                preview[0].GetComponentsInChildren<BoxCollider>().ToList().Where(n => n.isTrigger == true).ToList().ForEach(n =>
                {
                    n.enabled = false;
                });
            }

            preparePreviewObject(preview[0], id);

            if (rotation != null && rotation.Length > 0)
            {
                for (int i = 0; i < preview.Length; i++)
                {
                    preview[i].transform.rotation = Quaternion.Euler(currentPlacementPrefab.transform.rotation.eulerAngles.x, rotation[0].y, currentPlacementPrefab.transform.rotation.eulerAngles.z);
                }
            }

            return;
        }

        if (!dynamicPreview)
        {
            // A new troop preview instantiates and converts one copy for each step of the slider.
            preview = new GameObject[(int)troopAmountSlider.value];
            for (int i = 0; i < (int)troopAmountSlider.value; i++)
            {
                preview[i] = Instantiate(currentPlacementPrefab);

                preparePreviewObject(preview[i], id);
            }
        }
        else
        {
            // Resizing keeps the existing copies and their positions. Growing adds copies at the
            // end, and shrinking destroys the tail together with its riders and control units. For
            // example, 10 copies and a slider of 6 keep indices 0 to 5 and destroy 6 to 9, while a
            // slider of 14 adds 4.
            if (preview.Length < (int)troopAmountSlider.value)
            {
                int n = Mathf.Abs(preview.Length - (int)troopAmountSlider.value);
                GameObject[] newObjects = new GameObject[n];

                for (int i = 0; i < newObjects.Length; i++)
                {
                    newObjects[i] = Instantiate(currentPlacementPrefab);

                    preparePreviewObject(newObjects[i], id);
                }

                preview = preview.Concat(newObjects).ToArray();
            }
            else if (preview.Length > (int)troopAmountSlider.value)
            {
                GameObject[] oldPreview = preview;
                int c = oldPreview.Length;
                preview = new GameObject[(int)troopAmountSlider.value];

                for (int i = 0; i < c; i++)
                {
                    if (i < preview.Length)
                    {
                        preview[i] = oldPreview[i];
                    }
                    else
                    {
                        if (oldPreview[i].GetComponent<Horse_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Horse_AI>().rider);
                        }

                        if (oldPreview[i].GetComponent<Elephant_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Elephant_AI>().rider);
                        }

                        if (oldPreview[i].GetComponent<Catapult_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
                        }

                        if (oldPreview[i].GetComponent<Ballista_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
                        }

                        if (oldPreview[i].GetComponent<Hwacha_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
                        }

                        if (oldPreview[i].GetComponent<Mortar_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
                        }

                        if (oldPreview[i].GetComponent<Cannon_AI>() != null)
                        {
                            Destroy(oldPreview[i].GetComponent<Cannon_AI>().controlUnit.gameObject);
                        }

                        Destroy(oldPreview[i]);
                    }
                }
            }
        }

        // Copies, new or kept, all take the passed yaw, with pitch and roll from the prefab.
        if (rotation != null && rotation.Length > 0)
        {
            for (int i = 0; i < preview.Length; i++)
            {
                preview[i].transform.rotation = Quaternion.Euler(currentPlacementPrefab.transform.rotation.eulerAngles.x, rotation[0].y, currentPlacementPrefab.transform.rotation.eulerAngles.z);
            }
        }


    }

    /// <summary>
    /// Turns a freshly instantiated prefab into an inert editor object. It removes movement,
    /// health, body parts and weapon behaviour, replaces Unit with CustomBattleEditorUnit carrying
    /// the id, team, player flag and any saved behaviour, or tags objects without a Unit with
    /// CustomBattleCustomObject, and sets up riders. Previews, loading, swaps and undo all pass
    /// objects through here.
    /// </summary>
    public void preparePreviewObject(GameObject p, int id, CustomBattleData.CustomBattleObject data = null)
    {
        // Any existing selection is reset through selectUnits first, which restores its original
        // materials.
        if (selectedUnits != null)
        {
            selectUnits();
        }

        //disable camera
        if (p.GetComponentInChildren<Camera>() != null)
        {
            p.GetComponentInChildren<Camera>().gameObject.SetActive(false);
        }

        //disable unit ai
        if (p.GetComponent<CharacterMovementController>() != null)
        {
            // For prefabs with CharacterMovementController, equipmentPanel's
            // invokeEventFromOutside is invoked by name 0.5 s later.
            Destroy(p.GetComponent<CharacterMovementController>());
            equipmentPanel.Invoke("invokeEventFromOutside", 0.5f);
        }

        if (p.GetComponent<AI>() != null)
        {
            p.GetComponent<AI>().ignoreCharacterController = true;
        }

        if (p.GetComponent<HealthComponent>() != null)
        {
            Destroy(p.GetComponent<HealthComponent>());
        }

        if (p.GetComponent<CharacterBodyParts>() != null)
        {
            Destroy(p.GetComponent<CharacterBodyParts>());
        }

        foreach (Weapon w in p.GetComponentsInChildren<Weapon>())
        {
            // Each weapon's Start is run once by hand before the component is removed. The weapon
            // object stays attached without its behaviour.
            w.Start();
            Destroy(w);
        }

        //convert unit
        if (p.GetComponent<CharacterController>() != null)
        {
            Destroy(p.GetComponent<CharacterController>());
        }

        // The Unit's team and player flag are read before it is destroyed. Destroy is deferred, so
        // both values are still there to read.
        if (p.GetComponent<Unit>() != null)
        {
            Unit.UnitType type = p.GetComponent<Unit>().unitType;
            bool isplayer = p.GetComponent<Unit>().isPlayer;
            Destroy(p.GetComponent<Unit>());
            p.AddComponent<CustomBattleEditorUnit>().id = id;
            p.GetComponent<CustomBattleEditorUnit>().unitType = type;
            p.GetComponent<CustomBattleEditorUnit>().isPlayer = isplayer;

            // Saved behaviour is applied only when data is passed, which the loader does. Guard
            // mode copies the three range flags, and otherwise default behaviour is set. Without
            // data the new component keeps its own defaults.
            if (data != null)
            {
                if (data.guardMode)
                {
                    p.GetComponent<CustomBattleEditorUnit>().defaultBehaviour = false;
                    p.GetComponent<CustomBattleEditorUnit>().guardMode = true;
                    p.GetComponent<CustomBattleEditorUnit>().doubleRange = data.doubleDistance;
                    p.GetComponent<CustomBattleEditorUnit>().halfRange = data.halfDistance;
                    p.GetComponent<CustomBattleEditorUnit>().quaterRange = data.quarterDistance;
                }
                else
                {
                    p.GetComponent<CustomBattleEditorUnit>().defaultBehaviour = true;
                }
            }
        }
        else
        {
            // Every object without a Unit becomes a custom object with the given id.
            p.AddComponent<CustomBattleCustomObject>().id = id;
        }

        //horse management
        if (p.GetComponent<Horse_AI>() != null)
        {
            // A horse that already has a rider only loses the rider's weapon behaviour. Otherwise
            // a rider is spawned at the rider spot, its weapon is set to the hold pose, and the
            // weapon behaviour is then removed.
            if (p.GetComponent<Horse_AI>().rider != null)
            {
                Destroy(p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>());
            }
            else
            {
                p.GetComponent<Horse_AI>().rider = Instantiate(p.GetComponent<Horse_AI>().riderPrefab, p.GetComponent<Horse_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero), Quaternion.Euler(p.GetComponent<Horse_AI>().riderRotation));
                p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().transform.localPosition = p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().defaultHoldPosition;
                p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().transform.localRotation = Quaternion.Euler(p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().defaultHoldRotation);
                Destroy(p.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>());
            }
        }

        //elephant management
        if (p.GetComponent<Elephant_AI>() != null)
        {
            // Elephants keep their weapons but deactivated, and lose their body parts, joints,
            // rigidbodies and every collider. After this, ray clicks pass through them and only
            // the drag rectangle selects them.
            foreach (Weapon w in p.GetComponentsInChildren<Weapon>())
            {
                w.deactivated = true;
            }

            foreach (ElephantBodyPart b in p.GetComponentsInChildren<ElephantBodyPart>())
            {
                Destroy(b);
            }

            foreach (Collider c in p.GetComponentsInChildren<Collider>())
            {
                if (c.GetComponent<Joint>() != null)
                {
                    Destroy(c.GetComponent<Joint>());
                }

                if (c.GetComponent<Rigidbody>() != null)
                {
                    Destroy(c.GetComponent<Rigidbody>());
                }

                Destroy(c);
            }

            // The elephant's rider, existing or newly spawned, loses its body parts, health and
            // weapon behaviour.
            if (p.GetComponent<Elephant_AI>().rider != null)
            {
                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponent<CharacterBodyParts>());
                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponent<HealthComponent>());
                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponentInChildren<Weapon>());
            }
            else
            {
                p.GetComponent<Elephant_AI>().rider = Instantiate(p.GetComponent<Elephant_AI>().riderPrefab, p.GetComponent<Elephant_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero), Quaternion.Euler(p.GetComponent<Elephant_AI>().riderRotation));

                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponent<CharacterBodyParts>());
                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponent<HealthComponent>());
                Destroy(p.GetComponent<Elephant_AI>().rider.GetComponentInChildren<Weapon>());
            }
        }

        // Snap colliders are shown while a building part is being prepared, and hidden for
        // anything else.
        if (p.GetComponent<BuildingPart>() != null)
        {
            requestShowBuildColliders();
        }
        else
        {
            requestHideBuildColliders();
        }
    }

    /// <summary>
    /// Destroys every preview object together with its riders and control units, clears preview,
    /// then refreshes the buildings and hides their snap colliders.
    /// </summary>
    private void destroyPreview()
    {
        if (preview == null) { return; }

        for (int i = 0; i < preview.Length; i++)
        {
            if (preview[i].GetComponent<Horse_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Horse_AI>().rider);
            }

            if (preview[i].GetComponent<Elephant_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Elephant_AI>().rider);
            }

            if (preview[i].GetComponent<Catapult_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
            }

            if (preview[i].GetComponent<Ballista_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
            }

            if (preview[i].GetComponent<Hwacha_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
            }

            if (preview[i].GetComponent<Mortar_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
            }

            if (preview[i].GetComponent<Cannon_AI>() != null)
            {
                Destroy(preview[i].GetComponent<Cannon_AI>().controlUnit.gameObject);
            }

            Destroy(preview[i]);
        }

        preview = null;

        requestBuildUpdate();
        requestHideBuildColliders();
    }

    /// <summary>
    /// The left position shows the red list and the right position shows the blue list.
    /// </summary>
    private void unitTypeSwitchChanged(bool isLeft)
    {
        if (isLeft)
        {
            enemyScrollView.SetActive(true);
            allyScrollView.SetActive(false);
        }
        else
        {
            enemyScrollView.SetActive(false);
            allyScrollView.SetActive(true);
        }
    }

    /// <summary>
    /// One undo step. Place entries keep the placed objects and their poses. Removed entries keep
    /// ids and poses so revertStep can respawn from prefabs, and their troops array stays null.
    /// </summary>
    public class TroopPlacementUndoData
    {
        public GameObject[] troops;
        public Vector3[] positions;
        public Quaternion[] rotations;
        public TroopPlacementAction action;
        public int[] ids;


        public enum TroopPlacementAction : int
        {
            Place,
            Move,
            Rotated,
            Removed
        }

        /// <summary>
        /// Used for Place entries. The three arrays are parallel, one slot per placed object.
        /// </summary>
        public TroopPlacementUndoData(GameObject[] troops, Vector3[] positions, Quaternion[] rotations, TroopPlacementAction action)
        {
            this.troops = troops;
            this.positions = positions;
            this.rotations = rotations;
            this.action = action;
        }

        /// <summary>
        /// Used for Removed entries. ids, positions and rotations are parallel, one slot per
        /// deleted object.
        /// </summary>
        public TroopPlacementUndoData(Vector3[] positions, Quaternion[] rotations, TroopPlacementAction action, int[] ids)
        {
            this.positions = positions;
            this.rotations = rotations;
            this.action = action;
            this.ids = ids;
        }

        public TroopPlacementUndoData()
        {

        }
    }

    /// <summary>
    /// Pops the newest undo entry. A Place entry destroys those objects, and a Removed entry
    /// respawns each id found in the troop dictionary at its saved pose. Snap colliders are then
    /// hidden unless the current preview is a building part, and trees are reconsidered after 0.15
    /// s. An empty stack does nothing.
    /// </summary>
    private void revertStep()
    {
        if (undoData.Count > 0)
        {
            var d = undoData[undoData.Count - 1];
            undoData.RemoveAt(undoData.Count - 1);

            if (d.action == TroopPlacementUndoData.TroopPlacementAction.Place)
            {
                // Undoing a placement destroys the objects that were placed, with the riders and
                // control units that belong to them as separate objects.
                for (int i = 0; i < d.troops.Length; i++)
                {
                    if (d.troops[i] != null)
                    {
                        if (d.troops[i].GetComponent<Horse_AI>() != null && d.troops[i].GetComponent<Horse_AI>().rider != null)
                        {
                            Destroy(d.troops[i].GetComponent<Horse_AI>().rider);
                        }

                        if (d.troops[i].GetComponent<Elephant_AI>() != null && d.troops[i].GetComponent<Elephant_AI>().rider != null)
                        {
                            Destroy(d.troops[i].GetComponent<Elephant_AI>().rider);
                        }

                        // Every siege weapon hands out its control unit, or null when it has none.
                        if (d.troops[i].GetComponent<ISiegeWeapon>() != null && d.troops[i].GetComponent<ISiegeWeapon>().getControlUnit() != null)
                        {
                            Destroy(d.troops[i].GetComponent<ISiegeWeapon>().getControlUnit());
                        }
                    }

                    Destroy(d.troops[i]);
                }
            }

            // Respawned objects get no saved guard behaviour, since no data is passed. Ids missing
            // from the dictionary are skipped.
            if (d.action == TroopPlacementUndoData.TroopPlacementAction.Removed)
            {
                var dic = getTroopDictionary();

                for (int i = 0; i < d.ids.Length; i++)
                {
                    GameObject currentPrefab = null;
                    if (dic.TryGetValue(d.ids[i], out currentPrefab))
                    {
                        GameObject spawnedUnit = Instantiate(currentPrefab, d.positions[i], d.rotations[i]);
                        preparePreviewObject(spawnedUnit, d.ids[i]);
                    }
                }
            }

            // Snap colliders stay visible only while the live preview is a building part.
            if (preview == null)
            {
                requestHideBuildColliders();
            }
            else if (preview.Length > 0)
            {
                if (preview[0] != null)
                {
                    if (preview[0].GetComponent<BuildingPart>() == null)
                    {
                        requestHideBuildColliders();
                    }
                }
                else
                {
                    requestHideBuildColliders();
                }
            }
            else
            {
                requestHideBuildColliders();
            }

            Invoke("internal_InvokeClearTrees", 0.15f);
        }
    }

    /// <summary>
    /// Tool modes. Update places only while the tool is Place, which is the field's default value
    /// and which a troop or object click sets.
    /// </summary>
    public enum CustomBattleEditorTool
    {
        Place,
        Remove,
        Move,
        Rotate
    }

    /// <summary>
    /// Opens the browser in open mode. The chosen path arrives at doLoadCustomBattle.
    /// </summary>
    public void loadCustomBattle()
    {
        fileBrowser.gameObject.SetActive(true);
        fileBrowser.Init(true);
    }

    /// <summary>
    /// Opens the browser in create mode. The chosen path arrives at doSaveCurrentGame.
    /// </summary>
    public void saveCurrentGame()
    {
        fileBrowser.gameObject.SetActive(true);
        fileBrowser.Init(false);
    }

    /// <summary>
    /// Reads a CustomBattleData XML file. On success it clears the scene, starts the load
    /// coroutine, closes the browser and remembers the path. On a wrong root element, or any
    /// exception while reading, it shows a message and leaves the browser open. Errors raised later
    /// inside the load coroutine are outside this try block.
    /// </summary>
    public void doLoadCustomBattle(string path)
    {
        try
        {
            // DTDs are rejected and no external resources are resolved while the file is read.
            using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // The nested object and terrain types are passed as extra types, matching the
                // serializer that saving builds.
                var s = new System.Xml.Serialization.XmlSerializer(typeof(CustomBattleData), new System.Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });

                // CanDeserialize checks only that the root element matches CustomBattleData.
                if (!s.CanDeserialize(reader))
                {
                    messageSystem.showMessage("The selected file is not valid!", 3.0f);
                    return;
                }

                CustomBattleData data = (CustomBattleData)s.Deserialize(reader);

                // The scene is cleared only after the file has been parsed successfully.
                deleteAllUnits();

                loadFromData(data);
            }
        }
        catch
        {
            messageSystem.showMessage("An error occured!\nPlease check the selected file", 3.0f);
            return;
        }

        fileBrowser.gameObject.SetActive(false);
        currentSavePath = path;
    }

    /// <summary>
    /// Clears every editor unit with its riders and control units, every custom object, and the
    /// player, target marker and both kings.
    /// </summary>
    private void deleteAllUnits()
    {
        foreach (var a in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            if (a.GetComponent<Horse_AI>() != null)
            {
                Destroy(a.GetComponent<Horse_AI>().rider);
            }

            if (a.GetComponent<Elephant_AI>() != null)
            {
                Destroy(a.GetComponent<Elephant_AI>().rider);
            }

            if (a.GetComponent<Catapult_AI>() != null)
            {
                Destroy(a.GetComponent<Catapult_AI>().controlUnit.gameObject);
            }

            if (a.GetComponent<Ballista_AI>() != null)
            {
                Destroy(a.GetComponent<Ballista_AI>().controlUnit.gameObject);
            }

            if (a.GetComponent<Hwacha_AI>() != null)
            {
                Destroy(a.GetComponent<Hwacha_AI>().controlUnit.gameObject);
            }

            if (a.GetComponent<Mortar_AI>() != null)
            {
                Destroy(a.GetComponent<Mortar_AI>().controlUnit.gameObject);
            }

            if (a.GetComponent<Cannon_AI>() != null)
            {
                Destroy(a.GetComponent<Cannon_AI>().controlUnit.gameObject);
            }

            Destroy(a.gameObject);
        }

        foreach (var a in FindObjectsOfType<CustomBattleCustomObject>())
        {
            Destroy(a.gameObject);
        }

        if (player != null)
        {
            Destroy(player);
        }

        if (targetMarker != null)
        {
            Destroy(targetMarker);
        }

        if (king != null)
        {
            Destroy(king);
        }

        if (blueKing != null)
        {
            Destroy(blueKing);
        }
    }
    
    /// <summary>
    /// Writes the current battle as XML to path, overwriting any existing file, then closes the
    /// browser and reports the path. That path also becomes the target of later plain saves.
    /// </summary>
    private void doSaveCurrentGame(string path)
    {
        currentSavePath = path;

        CustomBattleData data = getCurrentBattleData(path);

        using (var writer = new StreamWriter(path))
        {
            var s = new System.Xml.Serialization.XmlSerializer(typeof(CustomBattleData), new System.Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });

            s.Serialize(writer, data);
        }

        fileBrowser.gameObject.SetActive(false);
        messageSystem.showMessage("Game saved at:\n" + path, 3.0f);
    }

    /// <summary>
    /// Snapshots the editor into CustomBattleData: the name from the file name, today's date, the
    /// play settings, one entry per unit with its guard flags, one per custom object with its
    /// scale, the target marker as id -1, the terrain settings with the seed, and the equipment,
    /// camera pose, armor and animal choices. Save and the play button both use it.
    /// </summary>
    private CustomBattleData getCurrentBattleData(string path)
    {
        // initial
        CustomBattleData data = new CustomBattleData();

        string name = Path.GetFileNameWithoutExtension(path);
        DateTime dateCreated = DateTime.Now.Date;
        bool spectateOnly = spectateOnlyToggle.isOn;
        bool teamkillEnabled = teamkillEnabledToggle.isOn;
        int gamemodeIndex = gamemodeDropdown.value;

        List<CustomBattleData.CustomBattleObject> tempObjects = new List<CustomBattleData.CustomBattleObject>();

        foreach (var a in FindObjectsOfType<CustomBattleEditorUnit>())
        {
            Vector3 posToUse = a.transform.position;

            // For the player (id -2) with a mount, the mount's position is saved.
            if (a.id == -2 && pAnimal != null)
            {
                posToUse = pAnimal.transform.position;
            }

            tempObjects.Add(new CustomBattleData.CustomBattleObject(a.id, new SerializableVector3(posToUse), new SerializableVector3(a.transform.rotation.eulerAngles), a.guardMode, a.doubleRange, a.halfRange, a.quaterRange));
        }

        // The marker is written separately as id -1 below, so it is left out here to avoid a
        // second entry.
        foreach (var a in FindObjectsOfType<CustomBattleCustomObject>().Where(n => n.gameObject != targetMarker))
        {
            tempObjects.Add(new CustomBattleData.CustomBattleObject(a.id, (SerializableVector3)a.transform.position, (SerializableVector3)a.transform.rotation.eulerAngles, (SerializableVector3)a.transform.localScale));
        }

        if (targetMarker != null)
        {
            tempObjects.Add(new CustomBattleData.CustomBattleObject(-1, new SerializableVector3(targetMarker.transform.position), new SerializableVector3(targetMarker.transform.rotation.eulerAngles)));
        }

        CustomBattleData.CustomTerrainData.TerrainType tType = (CustomBattleData.CustomTerrainData.TerrainType)terrainTypeDropdown.value;
        CustomBattleData.CustomTerrainData.CloudAmount cType = cloudsAmountDropdown.GetComponent<EnumDropdown>().getEnumValue<CustomBattleData.CustomTerrainData.CloudAmount>();
        CustomBattleData.CustomTerrainData terrainData = new CustomBattleData.CustomTerrainData(flatTerrainToggle.isOn, grassToggle.isOn, rocksToggle.isOn, treesToggle.isOn, currentSeed, tType, weatherToggle.isOn, nightToggle.isOn, cType);

        return new CustomBattleData(name, path, dateCreated, spectateOnly, teamkillEnabled, gamemodeIndex, tempObjects.ToArray(), terrainData)
        {
            //equipment
            weaponPrefabIndex = equipmentPanel.w_Index,
            shieldPrefabIndex = equipmentPanel.s_Index,

            //player camera
            cameraPosition = Camera.main.transform.position,
            cameraRotation = Camera.main.transform.rotation,

            //armor
            useHelmet = equipmentPanel.useHelmet,
            useChestPlate = equipmentPanel.useChestPlate,
            useHeavyChestPlate = equipmentPanel.useHeavyChestPlate,
            useArmPlate = equipmentPanel.useArmPlate,
            useLegPlate = equipmentPanel.useLegPlate,

            //animal
            useHorse = equipmentPanel.useHorseToggle.isOn,
            armoredHorse = equipmentPanel.armoredHorseToggle.isOn,
            useElephant = equipmentPanel.useElephantToggle.isOn
        };
    }

    /// <summary>
    /// Maps ids to prefabs from the enemy and object databases, skipping entries without a prefab.
    /// Ids must be unique across both databases, because Dictionary.Add throws ArgumentException on
    /// a repeated id.
    /// </summary>
    public static Dictionary<int, GameObject> getTroopDictionary()
    {
        var dic = new Dictionary<int, GameObject>();

        foreach (EnemyDatabase.EnemyDatabaseEnemy e in ((EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase")).enemies)
        {
            if (e.prefab != null)
            {
                dic.Add(e.id, e.prefab);
            }
        }

        foreach (ObjectDatabase.CustomObject o in ((ObjectDatabase)Resources.Load("CustomAssets/ObjectDatabase")).objects)
        {
            if (o.prefab != null)
            {
                dic.Add(o.id, o.prefab);
            }
        }

        return dic;
    }

    /// <summary>
    /// Loading runs as a coroutine, so this returns before the data is applied.
    /// </summary>
    public void loadFromData(CustomBattleData data)
    {
        StartCoroutine(internal_LoadFromDataAsync(data));
    }

    /// <summary>
    /// Applies save data over several frames: settings and terrain first, then one object per
    /// frame, then the terrain controls, trees and equipment, with the status panel up throughout.
    /// </summary>
    private IEnumerator internal_LoadFromDataAsync(CustomBattleData data)
    {
        showAsyncOperation("Loading", "Please wait, while the save file is loading!");
        if (!string.IsNullOrEmpty(data.path))
        {
            currentSavePath = data.path;
        }

        //unit dictionary
        var unitDictionary = getTroopDictionary();

        //board settings
        if (data.spectateOnly)
        {
            // Assigning isOn or a dropdown value fires the listeners wired in Start when the value
            // changes. For example, the gamemode listener can remove a target marker.
            spectateOnlyToggle.isOn = true;
        }
        else
        {
            spectateOnlyToggle.isOn = false;
        }

        if (data.teamkillEnabled)
        {
            teamkillEnabledToggle.isOn = true;
        }
        else
        {
            teamkillEnabledToggle.isOn = false;
        }

        gamemodeDropdown.value = data.gamemodeIndex;
        terrainTypeDropdown.value = (int)data.terrainData.terrainType;
        currentSeed = data.terrainData.seed;
        // Rebuilds with the loaded seed and type. Troops are not dropped again, every tree is
        // hidden, and clearTrees is skipped until the objects exist.
        requestTerrainRebuild(false, true, true);

        yield return null;

        //objects
        data.objects = data.objects.OrderByDescending(n => n.id >= 100000).ThenBy(n => n.pos.x).ToArray();
        // Objects are sorted with ids of 100000 or more first, then by x, and spawned one per
        // frame.
        for (int i = 0; i < data.objects.Length; i++)
        {
            // Ids -1, -2, -4 and -5 use the special prefabs and set their fields. Other ids come
            // from the dictionary and receive their saved behaviour.
            if (data.objects[i].id == -1)
            {
                //target flag
                var obj = Instantiate(targetMarkerPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(obj, data.objects[i].id);
                targetMarker = obj;
            }
            else if (data.objects[i].id == -2)
            {
                //player
                var obj = Instantiate(playerPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(obj, data.objects[i].id);
                player = obj;
            }
            else if (data.objects[i].id == -4)
            {
                //king
                var obj = Instantiate(kingPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(obj, data.objects[i].id);
                king = obj;
            }
            else if (data.objects[i].id == -5)
            {
                //blue king
                var obj = Instantiate(blueKingPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(obj, data.objects[i].id);
                blueKing = obj;
            }
            else
            {
                GameObject currentPrefab = null;
                if (unitDictionary.TryGetValue(data.objects[i].id, out currentPrefab))
                {
                    GameObject spawnedUnit = Instantiate(currentPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));

                    preparePreviewObject(spawnedUnit, data.objects[i].id, data.objects[i]);

                    // A loaded building part makes all parts update at once and hides their snap
                    // colliders.
                    if (spawnedUnit.GetComponent<BuildingPart>() != null)
                    {
                        requestBuildUpdate();
                        requestHideBuildColliders();
                    }
                }
                else
                {
                    // Unknown ids are logged and skipped.
                    print("Error at Id: " + data.objects[i].id);
                }
            }

            yield return null;
        }

        //terrain
        if (data.terrainData.flat)
        {
            // Each terrain toggle set here rebuilds the terrain through its listener from Start
            // whenever its value changes, so the final terrain follows the loaded settings even
            // though the objects are already placed.
            flatTerrainToggle.isOn = true;
        }
        else
        {
            flatTerrainToggle.isOn = false;
        }

        if (data.terrainData.placeGrass)
        {
            grassToggle.isOn = true;
        }
        else
        {
            grassToggle.isOn = false;
        }

        if (data.terrainData.placeRocks)
        {
            rocksToggle.isOn = true;
        }
        else
        {
            rocksToggle.isOn = false;
        }

        if (data.terrainData.placeTrees)
        {
            treesToggle.isOn = true;
        }
        else
        {
            treesToggle.isOn = false;
        }

        if (data.terrainData.flat)
        {
            flatTerrainToggle.isOn = true;
        }
        else
        {
            flatTerrainToggle.isOn = false;
        }

        if (data.terrainData.weather)
        {
            weatherToggle.isOn = true;
        }
        else
        {
            weatherToggle.isOn = false;
        }

        if (data.terrainData.night)
        {
            nightToggle.isOn = true;
        }
        else
        {
            nightToggle.isOn = false;
        }

        // The cloud amount is set by its enum name.
        cloudsAmountDropdown.GetComponent<EnumDropdown>().setDisplayValue(data.terrainData.cloudAmount.ToString());

        // Trees clear of buildings are made active again without GrowLerp and with their renderers
        // off. The loop then gives each active tree a random delay between 0 and 2.01 s before
        // adding GrowLerp.
        clearTrees(true, true);

        for (int i = 0; i < trees.Length; i++)
        {
            if (trees[i].activeInHierarchy)
            {
                GameObject tree = trees[i];
                tree.GetComponent<Renderer>().enabled = false;

                StartCoroutine(delayAction(() =>
                {
                    tree.AddComponent<GrowLerp>();
                }, UnityEngine.Random.Range(0f, 2.01f)));
            }
        }

        //equipment
        WeaponDatabase.Weapon.WType wType = EquipmentPanel.getWeaponTypeFromIndex(data.weaponPrefabIndex);

        // The weapon type picks the equipment switch position: 0 for melee, 1 for distance, 2 for
        // siege.
        if (wType == WeaponDatabase.Weapon.WType.Melee)
        {
            equipmentPanel.uiSwitch.setValue(0);
        }
        else if (wType == WeaponDatabase.Weapon.WType.Distance)
        {
            equipmentPanel.uiSwitch.setValue(1);
        }
        else if (wType == WeaponDatabase.Weapon.WType.Siege)
        {
            equipmentPanel.uiSwitch.setValue(2);
        }

        // Weapon and shield are selected again by prefab name, or set to none when the index gives
        // no prefab.
        GameObject wp = EquipmentPanel.getWeaponFromIndex(data.weaponPrefabIndex);

        if (wp != null)
        {
            equipmentPanel.trySelectWeaponByName(wp.name);
        }
        else
        {
            equipmentPanel.trySelectNoneWeapon();
        }

        GameObject sp = EquipmentPanel.getShieldFromIndex(data.shieldPrefabIndex);

        if (sp != null)
        {
            equipmentPanel.trySelectShieldByName(sp.name);
        }
        else
        {
            equipmentPanel.trySelectNoneShield();
        }

        // The armor and animal toggles are copied straight from the save.
        equipmentPanel.helmetToggle.isOn = data.useHelmet;
        equipmentPanel.chestPlateToggle.isOn = data.useChestPlate;
        equipmentPanel.heavyChestPlateToggle.isOn = data.useHeavyChestPlate;
        equipmentPanel.armPlateToggle.isOn = data.useArmPlate;
        equipmentPanel.legPlateToggle.isOn = data.useLegPlate;
        equipmentPanel.useHorseToggle.isOn = data.useHorse;
        equipmentPanel.armoredHorseToggle.isOn = data.armoredHorse;
        equipmentPanel.useElephantToggle.isOn = data.useElephant;

        // The panel redraws after all of its values are set.
        equipmentPanel.UpdateVisuals();

        // The status panel slides away only after everything is applied.
        hideAsyncOperation();
    }

    /// <summary>
    /// Shows the status panel with a large bold title above the content, tells FlyCamera a loading
    /// process is running, and slides the panel to y 30, replacing any slide already in progress.
    /// </summary>
    public void showAsyncOperation(string title, string content)
    {
        asyncOperationPanel.SetActive(true);
        asyncOperationPanel.GetComponentInChildren<Text>().text = "<size=50><b>" + title + "|</b></size>" + content;

        FindObjectOfType<FlyCamera>().AsyncLoadingProcess = true;

        if (asyncOperationMoveRoutine != null)
        {
            StopCoroutine(asyncOperationMoveRoutine);
        }
        asyncOperationMoveRoutine = StartCoroutine(moveAsyncOperationToPosition(30, true));
    }

    /// <summary>
    /// Clears the FlyCamera flag and slides the panel to y -31.5, deactivating it when the slide
    /// ends.
    /// </summary>
    public void hideAsyncOperation()
    {
        FindObjectOfType<FlyCamera>().AsyncLoadingProcess = false;

        if (asyncOperationMoveRoutine != null)
        {
            StopCoroutine(asyncOperationMoveRoutine);
        }
        asyncOperationMoveRoutine = StartCoroutine(moveAsyncOperationToPosition(-31.5f, false));
    }

    /// <summary>
    /// Eases the panel's anchored y toward the target, covering deltaTime × 5 of the remaining gap
    /// each frame until it is within 0.5, then sets the active state. At 60 fps that is about 8% of
    /// the gap per frame, so the 61.5 unit slide from -31.5 to 30 takes about 55 frames, close to
    /// 0.9 s.
    /// </summary>
    private IEnumerator moveAsyncOperationToPosition(float yPos, bool setActive)
    {
        while (Mathf.Abs(asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition.y - yPos) > 0.5f)
        {
            Vector2 pos = asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition;
            asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(pos, new Vector2(pos.x, yPos), Time.deltaTime * 5);
            yield return null;
        }

        asyncOperationPanel.SetActive(setActive);
    }

    /// <summary>
    /// Waits the given seconds, then runs the action. The loader uses it to start each tree's
    /// growth at a random time.
    /// </summary>
    private IEnumerator delayAction(Action action, float time)
    {
        yield return new WaitForSeconds(time);
        action();
    }
}
