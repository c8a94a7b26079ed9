/*
 * Loads a saved custom battle, or a random battle when none is stored, into the scene while time
 * is stopped, then waits for the player to press a start button that restores normal time. Start
 * launches a coroutine that reads the shared editor data, sorts the placed objects, builds the
 * terrain, and spawns one object per frame. The player character is spawned with its equipment,
 * armour, siege weapon and mount. The coroutine then sets up the camera, the game mode and the end
 * panel. A progress panel shows each phase, and real-time delayed calls hide it and reveal the
 * start button once the unit manager has started.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CustomBattleStartCanvas : MonoBehaviour {
	[Header("Scene Objects")]
	public RandomEnvironmentGenerator environmentGenerator;
	public TimeController timeController;
	public PauseMenu pauseMenu;
	public EndGamePanel endGamePanel;
	/// <summary>
	/// Destroyed when a player character is spawned; otherwise it becomes the spectator camera.
	/// </summary>
	public Camera sceneCamera;
	public UnitManager unitManager;
	/// <summary>
	/// Hidden in Start and shown only by showStartButton, two real seconds after preparation ends.
	/// </summary>
	public Button startButton;
	/// <summary>
	/// Must have a Text child and a RectTransform; the show, hide and move methods all depend on
	/// both.
	/// </summary>
	public GameObject asyncOperationPanel;

	/// <summary>
	/// The coroutine runs up to its first yield inside prepareGame, so time is already stopped and
	/// the panel is visible before the listener is attached and the button is hidden.
	/// </summary>
	private void Start() {
		prepareGame();
        startButton.onClick.AddListener(() => {
            startGame();
        });
        startButton.gameObject.SetActive(false);
    }

	private void prepareGame() {
		StartCoroutine(internal_PrepareGameAsync());
	}

	/// <summary>
	/// Does the whole load: loading message, stop time, spawn everything from
	/// CustomBattleEditorRuntimeData.currentBattleData, then configure camera, game mode and
	/// restart button. The three GameObject locals collect the target and kings as they spawn so
	/// the end panel can be given them after the loop.
	/// </summary>
	private IEnumerator internal_PrepareGameAsync() {
        showAsyncOperation("Preparing", "Please wait a few seconds, while the battlefield is being prepared", false);
        timeController.stopTime();
		bool playerPlaced = false;
		GameObject targetObject = null;
		GameObject kingObject = null;
		GameObject blueKingObject = null;
		CustomBattleData data = CustomBattleEditorRuntimeData.currentBattleData;

        //Create a random battle if there is no battle data found
        if(data == null) {
			// The random path ends here with yield break; the camera and start-button steps run
			// later in prepareRandomBattle's callback.
			endGamePanel.setupRandomBattleRuntime();

			showAsyncOperation("Creating battle", "Please wait while a random battle is being created", false);
            // Lets one frame render with the new message before the generator runs.
            yield return null;

            prepareRandomBattle();
			yield break;
        }

        //Unit Dictionary
        Dictionary<int, GameObject> units = CustomBattleEditorRuntimeData.unitDictionary;

        //Weapons
        GameObject weaponPrefab = EquipmentPanel.getWeaponFromIndex(data.weaponPrefabIndex);
        GameObject shieldPrefab = EquipmentPanel.getShieldFromIndex(data.shieldPrefabIndex);

        //Order object placement priority
        System.Random random = new System.Random();
        // false sorts before true, so ids below 100000 come first, then, within each group, the
        // character (-2) after all others, and the rest in random order. Example: ids [100001, -2,
        // 5, -1] give [5, -1, -2, 100001] or [-1, 5, -2, 100001]. The sorted array replaces
        // data.objects in the shared battle data.
        data.objects = data.objects.OrderBy(n => n.id >= 100000)
            .ThenBy(n => n.id == -2)
            .ThenBy(n => random.Next()).ToArray();

        //Environment
        Camera.main.transform.position = data.cameraPosition;
        Camera.main.transform.rotation = data.cameraRotation;

        yield return null;

        // Built without trees and with no clouds; it is destroyed after spawning and rebuilt from
        // the same seed with the saved tree and cloud settings.
        GameObject firstTerrain = environmentGenerator.createEnvironment(data.terrainData.flat, data.terrainData.placeGrass, data.terrainData.placeRocks, false,
			data.terrainData.terrainType, data.terrainData.seed, data.terrainData.weather, data.terrainData.night, CustomBattleData.CustomTerrainData.CloudAmount.None);

        yield return null;

        //Create every placeable object
        for (int i = 0; i < data.objects.Length; i++) {
            //Target
            if (data.objects[i].id == -1) {
                // Kept so the kill-target game mode can be handed this object; if several targets
                // exist, the last one spawned wins.
                targetObject = Instantiate(CustomBattleEditorRuntimeData.targetPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
            }
            //Character
            else if (data.objects[i].id == -2) {
                GameObject character = Instantiate(CustomBattleEditorRuntimeData.characterPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));

                // Decides later whether the scene camera is destroyed or turned into the spectator
                // camera.
                playerPlaced = true;
                CharacterBodyParts parts = character.GetComponent<CharacterBodyParts>();

                //Disable default weapon in hand
                if (parts.rightHand.transform.childCount > 0 && weaponPrefab != null && parts.rightHand.transform.GetChild(0).gameObject.GetComponent<Weapon>() != null) {
                    // Weapons flagged ignoreOtherWeaponHit are only deactivated, not destroyed;
                    // any other weapon is destroyed.
                    if (parts.rightHand.transform.GetChild(0).gameObject.GetComponent<Weapon>().ignoreOtherWeaponHit) {
                        parts.rightHand.transform.GetChild(0).gameObject.SetActive(false);
                    }
                    else {
                        Destroy(parts.rightHand.transform.GetChild(0).gameObject);
                    }
                }

                //Destroy default shield in hand
                if (parts.leftHand.transform.childCount > 0) {
                    // Any left-hand child is destroyed whether or not a shield is configured, so
                    // the character may end up with no shield.
                    Destroy(parts.leftHand.transform.GetChild(0).gameObject);
                }

                //Equip default weapon in hand and spawn siege weapon
                if (weaponPrefab != null) {
                    // Siege weapons are spawned as separate objects that the character operates;
                    // ordinary weapons are picked up into the hand in the else branch.
                    if(weaponPrefab.GetComponent<ISiegeWeapon>() != null) {
                        GameObject weaponObj = Instantiate(weaponPrefab);

                        //Set Ballista Target
                        if(weaponObj.GetComponent<Ballista_AI>() != null) {
                            // Each siege block follows the same steps. It places the weapon on the
                            // character with a fixed yaw offset, then parents the character to
                            // unitTargetPos to take the seat's pose. After a fixed extra turn it
                            // unparents the character, keeping its world pose. Finally it removes
                            // the weapon's own Unit so the character is its controlling unit, and
                            // deactivates the AI.
                            weaponObj.GetComponent<Ballista_AI>().dontSpawnUnit = true;

                            weaponObj.transform.position = character.transform.position;
                            weaponObj.transform.rotation = Quaternion.Euler(0, character.transform.rotation.eulerAngles.y + 90, 0);
                            character.transform.SetParent(weaponObj.GetComponent<Ballista_AI>().unitTargetPos.transform);
                            character.transform.localPosition = Vector3.zero;
                            character.transform.localRotation = weaponObj.GetComponent<Ballista_AI>().unitTargetPos.transform.rotation;
                            character.transform.Rotate(0, 90, 0);
                            character.transform.SetParent(null);
                            Destroy(weaponObj.GetComponent<Unit>());

                            weaponObj.GetComponent<Ballista_AI>().controlUnit = character.GetComponent<Unit>();
                            weaponObj.GetComponent<Ballista_AI>().deactivated = true;
                        }
                        //Set Catapult Target
                        if (weaponObj.GetComponent<Catapult_AI>() != null) {
                            weaponObj.GetComponent<Catapult_AI>().dontSpawnUnit = true;

                            weaponObj.transform.position = character.transform.position;
                            // The catapult uses its own yaw offset, copies the seat's local rather
                            // than world rotation, and also turns unitTargetPos itself after the
                            // character has been placed.
                            weaponObj.transform.rotation = Quaternion.Euler(0, character.transform.rotation.eulerAngles.y - 105.64f, 0);
                            character.transform.SetParent(weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform);
                            character.transform.localPosition = Vector3.zero;
                            character.transform.localRotation = weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;
                            character.transform.Rotate(0, -210, 0);
                            character.transform.SetParent(null);
                            Destroy(weaponObj.GetComponent<Unit>());

                            weaponObj.GetComponent<Catapult_AI>().controlUnit = character.GetComponent<Unit>();
                            weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform.Rotate(0, -25, 0);
                            weaponObj.GetComponent<Catapult_AI>().deactivated = true;
                        }
                        //Set Hwacha Target
                        if (weaponObj.GetComponent<Hwacha_AI>() != null) {
                            weaponObj.GetComponent<Hwacha_AI>().dontSpawnUnit = true;

                            weaponObj.transform.position = character.transform.position;
                            weaponObj.transform.rotation = Quaternion.Euler(0, character.transform.rotation.eulerAngles.y - 90, 0);
                            character.transform.SetParent(weaponObj.GetComponent<Hwacha_AI>().unitTargetPos.transform);
                            character.transform.localPosition = Vector3.zero;
                            character.transform.localRotation = weaponObj.GetComponent<Hwacha_AI>().unitTargetPos.transform.rotation;
                            character.transform.Rotate(0, -90, 0);
                            character.transform.SetParent(null);
                            Destroy(weaponObj.GetComponent<Unit>());

                            weaponObj.GetComponent<Hwacha_AI>().controlUnit = character.GetComponent<Unit>();
                            weaponObj.GetComponent<Hwacha_AI>().deactivated = true;
                        }
                        //Set Mortar Target
                        if (weaponObj.GetComponent<Mortar_AI>() != null) {
                            weaponObj.GetComponent<Mortar_AI>().dontSpawnUnit = true;

                            weaponObj.transform.position = character.transform.position;
                            // The mortar is also pitched by -90 on X, unlike the other siege
                            // weapons.
                            weaponObj.transform.rotation = Quaternion.Euler(-90, character.transform.rotation.eulerAngles.y - 90, 0);
                            character.transform.SetParent(weaponObj.GetComponent<Mortar_AI>().unitTargetPos.transform);
                            character.transform.localPosition = Vector3.zero;
                            character.transform.localRotation = weaponObj.GetComponent<Mortar_AI>().unitTargetPos.transform.rotation;
                            character.transform.Rotate(0, -90, 0);
                            character.transform.SetParent(null);
                            Destroy(weaponObj.GetComponent<Unit>());

                            weaponObj.GetComponent<Mortar_AI>().controlUnit = character.GetComponent<Unit>();
                            weaponObj.GetComponent<Mortar_AI>().deactivated = true;
                        }
                        //Set Cannon Target
                        if (weaponObj.GetComponent<Cannon_AI>() != null) {
                            weaponObj.GetComponent<Cannon_AI>().dontSpawnUnit = true;

                            weaponObj.transform.position = character.transform.position;
                            weaponObj.transform.rotation = Quaternion.Euler(0, character.transform.rotation.eulerAngles.y - 90, 0);
                            character.transform.SetParent(weaponObj.GetComponent<Cannon_AI>().unitTargetPos.transform);
                            character.transform.localPosition = Vector3.zero;
                            character.transform.localRotation = weaponObj.GetComponent<Cannon_AI>().unitTargetPos.transform.rotation;
                            character.transform.Rotate(0, -90, 0);
                            character.transform.SetParent(null);
                            Destroy(weaponObj.GetComponent<Unit>());

                            weaponObj.GetComponent<Cannon_AI>().controlUnit = character.GetComponent<Unit>();
                            weaponObj.GetComponent<Cannon_AI>().deactivated = true;
                        }

                        //Let unit use siege-weapon
                        character.GetComponent<CharacterMovementController>().useSiegeWeapon = true;
                        character.GetComponent<CharacterMovementController>().siegeWeapon = weaponObj;
                    }
                    else {
                        GameObject weaponObj = Instantiate(weaponPrefab);
                        // The fresh instance is handed straight to the movement controller, which
                        // takes over equipping it.
                        character.GetComponent<CharacterMovementController>().pickupWeapon(weaponObj.GetComponent<Weapon>());
                    }
                }

                //Equip default shield in hand
                if (shieldPrefab != null) {
                    GameObject shieldObj = Instantiate(shieldPrefab);
                    character.GetComponent<CharacterMovementController>().pickupShield(shieldObj.GetComponent<Shield>());
                }

                // The armour database is indexed by fixed slots. 0 is the helmet, 1 the light
                // chest, 2 the heavy chest, 3 and 4 the right and left arms, and 5 and 6 the right
                // and left legs, so arm or leg options need at least seven entries. It is loaded
                // once per character.
                GameObject[] armorFiles = Resources.Load<GameObjectDatabase>("CustomAssets/ArmorDatabase").objects;

                //Helmet
                if (data.useHelmet) {
                    GameObject armorObj = Instantiate(armorFiles[0]);
                    armorObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().head_end.transform);
                    // Each armour piece is parented to its bone first, so its default position,
                    // rotation and unit scale are applied in the bone's local space.
                    armorObj.transform.localPosition = armorObj.GetComponent<Armor>().defaultPosition;
                    armorObj.transform.localRotation = Quaternion.Euler(armorObj.GetComponent<Armor>().defaultRotation);
                    armorObj.transform.localScale = new Vector3(1, 1, 1);
                }

                //Chest (light)
                if (data.useChestPlate) {
                    // The light and heavy chest flags are independent; if both are set, both
                    // pieces are attached to the same bone.
                    GameObject armorObj = Instantiate(armorFiles[1]);
                    armorObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().middle.transform);
                    armorObj.transform.localPosition = armorObj.GetComponent<Armor>().defaultPosition;
                    armorObj.transform.localRotation = Quaternion.Euler(armorObj.GetComponent<Armor>().defaultRotation);
                    armorObj.transform.localScale = new Vector3(1, 1, 1);
                }

                //Chest (heavy)
                if (data.useHeavyChestPlate) {
                    GameObject armorObj = Instantiate(armorFiles[2]);
                    armorObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().middle.transform);
                    armorObj.transform.localPosition = armorObj.GetComponent<Armor>().defaultPosition;
                    armorObj.transform.localRotation = Quaternion.Euler(armorObj.GetComponent<Armor>().defaultRotation);
                    armorObj.transform.localScale = new Vector3(1, 1, 1);
                }

                //Arms
                if (data.useArmPlate) {
                    GameObject rightObj = Instantiate(armorFiles[3]);
                    rightObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().rightArm.transform);
                    rightObj.transform.localPosition = rightObj.GetComponent<Armor>().defaultPosition;
                    rightObj.transform.localRotation = Quaternion.Euler(rightObj.GetComponent<Armor>().defaultRotation);
                    rightObj.transform.localScale = new Vector3(1, 1, 1);

                    GameObject leftObj = Instantiate(armorFiles[4]);
                    leftObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().leftArm.transform);
                    leftObj.transform.localPosition = leftObj.GetComponent<Armor>().defaultPosition;
                    leftObj.transform.localRotation = Quaternion.Euler(leftObj.GetComponent<Armor>().defaultRotation);
                    leftObj.transform.localScale = new Vector3(1, 1, 1);
                }

                //Legs
                if (data.useLegPlate) {
                    GameObject rightObj = Instantiate(armorFiles[5]);
                    rightObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().rightLeg.transform);
                    rightObj.transform.localPosition = rightObj.GetComponent<Armor>().defaultPosition;
                    rightObj.transform.localRotation = Quaternion.Euler(rightObj.GetComponent<Armor>().defaultRotation);
                    rightObj.transform.localScale = new Vector3(1, 1, 1);

                    GameObject leftObj = Instantiate(armorFiles[6]);
                    leftObj.transform.SetParent(character.GetComponent<CharacterArmorBones>().leftLeg.transform);
                    leftObj.transform.localPosition = leftObj.GetComponent<Armor>().defaultPosition;
                    leftObj.transform.localRotation = Quaternion.Euler(leftObj.GetComponent<Armor>().defaultRotation);
                    leftObj.transform.localScale = new Vector3(1, 1, 1);
                }

                //Horse
                if (data.useHorse) {
                    // Mounts face 90 degrees left of the character. Example: a character yaw of
                    // 180 gives a horse yaw of 90.
                    Vector3 horseRot = character.transform.rotation.eulerAngles;
                    horseRot.y -= 90;
                    GameObject horseObj = null;
                    if (!data.armoredHorse)
                    {
                        horseObj = Instantiate(Resources.Load<GameObject>("Prefabs/Horse"), character.transform.position,
                        Quaternion.Euler(horseRot));
                    }
                    else
                    {
                        horseObj = Instantiate(Resources.Load<GameObject>("Prefabs/Horse_Armored"), character.transform.position,
                            Quaternion.Euler(horseRot));
                    }
                    // Links both ways: the horse gets its rider and the controller gets the
                    // animal.
                    horseObj.GetComponent<Horse_AI>().rider = character;
                    character.GetComponent<CharacterMovementController>().Animal = horseObj;
                    character.GetComponent<CharacterMovementController>().useAnimal = true;
                }

				//Elephant
				if (data.useElephant) {
					Vector3 elephantRot = character.transform.rotation.eulerAngles;
					elephantRot.y -= 90;
					GameObject elephantObj = Instantiate(Resources.Load<GameObject>("Prefabs/Elephant"), character.transform.position,
						Quaternion.Euler(elephantRot));
					// If both horse and elephant are enabled, both spawn, but Animal ends up
					// pointing at the elephant because it is assigned last.
					elephantObj.GetComponent<Elephant_AI>().rider = character;
					character.GetComponent<CharacterMovementController>().Animal = elephantObj;
					character.GetComponent<CharacterMovementController>().useAnimal = true;
				}
            }
            //Castle
            else if (data.objects[i].id == -3) {
				GameObject castle = Instantiate(CustomBattleEditorRuntimeData.castlePrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
            }
            //King
            else if (data.objects[i].id == -4) {
				// Kept for the kill-king and kill-both game modes; a later king overwrites an
				// earlier one.
				kingObject = Instantiate(CustomBattleEditorRuntimeData.kingPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
            }
			//BlueKing
			else if (data.objects[i].id == -5) {
				blueKingObject = Instantiate(CustomBattleEditorRuntimeData.blueKingPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
			}
			//Other Units
			else {
                GameObject prefab;

                // Ids missing from the unit dictionary are skipped without spawning anything.
                if (units.TryGetValue(data.objects[i].id, out prefab)) {
                    GameObject obj = Instantiate(prefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));

                    //Set object scale, if its a castle
                    if (data.objects[i].id >= 10000) {
                        obj.transform.localScale = data.objects[i].scale.UnityVector3;

                        //Destroy trees near castle
                        if (obj.GetComponent<Castle>() != null) {
                            // Only objects already tagged Tree at this point are found; each
                            // within 75 units of the castle's pivot is destroyed.
                            GameObject[] trees = GameObject.FindGameObjectsWithTag("Tree");

                            for(int t = 0; t < trees.Length; t++) {
                                if (Vector3.Distance(obj.transform.position, trees[t].transform.position) < 75) {
                                    Destroy(trees[t]);
                                }
                            }
                        }
                    }

                    //Guard
                    if (data.objects[i].guardMode) {
                        // Guard units stop drifting slowly towards distant targets. Units without
                        // Distance_AI get at most one multiplier, checked in the order double,
                        // half, quarter. Example: followDistance 10 becomes 20, 5 or 2.5.
                        obj.GetComponent<AI>().moveSlowlyTowardsFarTargets = false;
                        if (obj.GetComponent<Distance_AI>() == null) {
                            if (data.objects[i].doubleDistance) {
                                obj.GetComponent<AI>().followDistance *= 2;
                            }
                            else if (data.objects[i].halfDistance) {
                                obj.GetComponent<AI>().followDistance *= .5f;
                            }
                            else if (data.objects[i].quarterDistance) {
                                obj.GetComponent<AI>().followDistance *= .25f;
                            }
                        }
                    }
                }
            }

            // Yields after every object, so a battle with N objects takes N frames to place.
            yield return null;
        }

        // The final terrain reuses the same seed and settings as the first, adding the saved trees
        // and cloud amount.
        Destroy(firstTerrain);
        environmentGenerator.createEnvironment(data.terrainData.flat, data.terrainData.placeGrass, data.terrainData.placeRocks, data.terrainData.placeTrees,
			data.terrainData.terrainType, data.terrainData.seed, data.terrainData.weather, data.terrainData.night, data.terrainData.cloudAmount);

        //Disable default camera controller
        if (playerPlaced) {
            // With a player present the scene camera is removed entirely.
            Destroy(sceneCamera.gameObject);
        }
        else {
			// Without a player the first pause menu child is hidden and spectate mode starts from
			// the editor's saved camera pose.
			pauseMenu.transform.GetChild(0).gameObject.SetActive(false);
			pauseMenu.SpectateButtonClicked();
			sceneCamera.transform.position = data.cameraPosition;
            try {
				// FlyCamera takes the negated pitch as rotY and the yaw as rotX. Example: euler
				// (30, 45, 0) gives rotY -30 and rotX 45. The catch swallows the
				// NullReferenceException thrown when the camera has no FlyCamera, so loading
				// continues.
				sceneCamera.GetComponent<FlyCamera>().rotY = -data.cameraRotation.eulerAngles.x;
				sceneCamera.GetComponent<FlyCamera>().rotX = data.cameraRotation.eulerAngles.y;
			}
            catch {

            }
        }

        //Start as spectator only
        if (data.spectateOnly) {
			// Spectator setup is applied again when spectateOnly is set, even if a player
			// character was spawned.
			pauseMenu.transform.GetChild(0).gameObject.SetActive(false);
			pauseMenu.SpectateButtonClicked();
			sceneCamera.transform.position = data.cameraPosition;
			try {
				sceneCamera.GetComponent<FlyCamera>().rotY = -data.cameraRotation.eulerAngles.x;
				sceneCamera.GetComponent<FlyCamera>().rotX = data.cameraRotation.eulerAngles.y;
			}
			catch {

			}
		}

        //Set gamemode
        if(data.gamemodeIndex == 0) {
            // Index 0 to 3 maps to survival, kill target, kill king and kill both; any other index
            // leaves the end panel's mode unchanged.
            endGamePanel.gameModeIndex = EndGamePanel.GAMEMODE.SURVIVAL;
        }
        else if(data.gamemodeIndex == 1) {
            endGamePanel.gameModeIndex = EndGamePanel.GAMEMODE.KILLTARGET;

			// Null if no target object was placed.
			endGamePanel.targetObject = targetObject;

            if(FindObjectOfType<CharacterMovementController>() != null) {
				// FindObjectOfType returns the first active movement controller found, so with one
				// spawned character this is the player.
				endGamePanel.player = FindObjectOfType<CharacterMovementController>().gameObject;
            }
        }
        else if(data.gamemodeIndex == 2) {
			// In the kill-king and kill-both modes, kings that were not placed are passed as null.
			endGamePanel.gameModeIndex = EndGamePanel.GAMEMODE.KILLKING;

			endGamePanel.king = kingObject;

			if (FindObjectOfType<CharacterMovementController>() != null) {
				endGamePanel.player = FindObjectOfType<CharacterMovementController>().gameObject;
			}
		}
		else if (data.gamemodeIndex == 3)
		{
			endGamePanel.gameModeIndex = EndGamePanel.GAMEMODE.KILLBOTH;

			endGamePanel.king = kingObject;
			endGamePanel.blueKing = blueKingObject;

			if (FindObjectOfType<CharacterMovementController>() != null)
			{
				endGamePanel.player = FindObjectOfType<CharacterMovementController>().gameObject;
			}
		}

        //Disable Restart Button if in read only mode
        if (CustomBattleEditorRuntimeData.readOnlyMode) {
			// The second child of the background pause menu is treated as the restart button,
			// interactable unless in read-only mode.
			endGamePanel.backgroundPauseMenu.transform.GetChild(1).GetComponent<Button>().interactable = false;
        }
        else {
			endGamePanel.backgroundPauseMenu.transform.GetChild(1).GetComponent<Button>().interactable = true;
        }

        //time for optimization
        unitManager.StartWork();
        showAsyncOperation("Optimizing", "Be prepared! The battle will start soon", false);
        // The two calls are scheduled separately with the same two-second delay.
        InvokeRealtime("hideAsyncOperation", 2);
        InvokeRealtime("showStartButton", 2);

        yield return null;
    }

	/// <summary>
	/// Creates a generator object that builds a 300 by 300 battle from the origin on the terrain
	/// and placement layers. The callback is subscribed before createRandomBattle so the finish
	/// steps run once creation completes.
	/// </summary>
	private void prepareRandomBattle() {
		GameObject randomBattleCreator = new GameObject("RandomBattleCreator");
        randomBattleCreator.AddComponent<RandomBattleGenerator>();
        randomBattleCreator.GetComponent<RandomBattleGenerator>().environmentGenerator = environmentGenerator;
        randomBattleCreator.GetComponent<RandomBattleGenerator>().onBattleCreated += new RandomBattleGenerator.BattleCreated(() => {
            //Disable default camera controller
            if (endGamePanel.player != null) {
                Destroy(sceneCamera.gameObject);
            }

            //time for optimization
            unitManager.StartWork();
            showAsyncOperation("Optimizing", "Be prepared! The battle will start soon", false);
            InvokeRealtime("hideAsyncOperation", 2);
            InvokeRealtime("showStartButton", 2);
        });
        randomBattleCreator.GetComponent<RandomBattleGenerator>().createRandomBattle(new Rect(Vector2.zero, new Vector2(300, 300)), LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
    }

	/// <summary>
	/// Reached only by name through InvokeRealtime's SendMessage.
	/// </summary>
	private void showStartButton() {
		startButton.gameObject.SetActive(true);
    }

	/// <summary>
	/// Restores time scale 1 and destroys this GameObject, which also ends its running coroutines
	/// and pending delayed calls.
	/// </summary>
	public void startGame() {
        timeController.setTimeScale(1);
        Destroy(gameObject);
    }

    /// <summary>
    /// Shows the panel with the title large and bold, followed by the content. With flyIn set it
    /// slides to y = 30; otherwise it jumps there, keeping x.
    /// </summary>
    public void showAsyncOperation(string title, string content, bool flyIn) {
        asyncOperationPanel.SetActive(true);
        // The rich-text tags format the title; the content follows directly after the closing
        // tags.
        asyncOperationPanel.GetComponentInChildren<Text>().text = "<size=50><b>" + title + "|</b></size>" + content;
        StopCoroutine("moveAsyncOperationToPosition");
        if (flyIn) {
            StartCoroutine(moveAsyncOperationToPosition(30, true));
        }
        else {
            asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition.x, 30);
        }
    }
    /// <summary>
    /// Hides the panel at once without sliding.
    /// </summary>
    public void hideAsyncOperation() {
        StopCoroutine("moveAsyncOperationToPosition");
        asyncOperationPanel.SetActive(false);
    }

    /// <summary>
    /// Each frame moves the panel a fraction of the remaining gap, Time.deltaTime times 5, until it
    /// is within 0.5 of yPos, then sets its active state. Example: from y -100 to 30 with deltaTime
    /// 0.02, the first step covers 10 percent of the gap, reaching -87.
    /// </summary>
    private IEnumerator moveAsyncOperationToPosition(float yPos, bool setActive) {
        while (Mathf.Abs(asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition.y - yPos) > .5f) {
            Vector2 pos = asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition;
            asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition = 
                Vector2.Lerp(pos, new Vector2(pos.x, yPos), Time.deltaTime * 5);
            yield return null;
        }
        asyncOperationPanel.SetActive(setActive);
    }

    /// <summary>
    /// Delays a call by name using unscaled time, so the delay still elapses when the time scale is
    /// zero, unlike Unity's Invoke.
    /// </summary>
    private void InvokeRealtime(string methodName, float time) {
        StartCoroutine(internal_InvokeRealtime(methodName, time));
    }
    private IEnumerator internal_InvokeRealtime(string methodName, float time) {
        float t = 0;
        while (t < time) {
            // Sums real frame time. Example: at 60 fps a delay of 2 ends after about 120 frames.
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        // SendMessage calls the named method on every component of this GameObject, private
        // methods included, and logs an error if none has it.
        SendMessage(methodName);
    }

    /// <summary>
    /// Resets the end panel's start timer to 3 seconds; private, so reachable from outside only by
    /// name, for example through SendMessage.
    /// </summary>
    private void setStartTimerToDefault() {
        endGamePanel.startTimer = 3;
    }
}
