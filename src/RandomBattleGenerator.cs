/*
 * Builds a random reach-the-target battle. It seeds Unity's random generator from a stored or
 * clock-derived seed. It then sets up terrain either through the CustomBattleEditor controls or
 * directly through environmentGenerator. A coroutine then spawns a target marker, a block of enemy
 * units near it, and the player with any allies behind that block. The editor, the EndGamePanel
 * and the placement mask found at the start are cached in fields that the coroutine,
 * placeOnTerrain and equipPlayer read later, so createRandomBattle must run first; onBattleCreated
 * is raised once placement and equipment are done.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;


using System.Collections;

public class RandomBattleGenerator : MonoBehaviour
{
    /// <summary>
    /// Used only when no CustomBattleEditor is found in the scene; otherwise terrain is chosen
    /// through the editor's controls.
    /// </summary>
    public RandomEnvironmentGenerator environmentGenerator;
    /// <summary>
    /// Layer mask for the downward raycast in placeOnTerrain, set by createRandomBattle. Before
    /// that call it is zero, the ray hits nothing and objects end up at height 0.
    /// </summary>
    LayerMask mask;
    /// <summary>
    /// Either this or endGamePanel may be null; every use below is guarded, and each spawned object
    /// is registered with whichever of them exists.
    /// </summary>
    CustomBattleEditor editor;
    EndGamePanel endGamePanel;

    public delegate void BattleCreated();
    /// <summary>
    /// Raised at the end of createReachTarget, after every unit is placed and the player is
    /// equipped.
    /// </summary>
    public event BattleCreated onBattleCreated;


    /// <summary>
    /// Seeds the generator, randomizes the environment, then starts the spawning coroutine. The
    /// coroutine runs over the following frames, so the battle is not complete when this returns.
    /// Only placementArea's width and height are used, to find the battlefield centre;
    /// placementMask is kept for terrain raycasts.
    /// </summary>
    public void createRandomBattle(Rect placementArea, LayerMask placementMask) 
    {
        // A stored seed of -1 means none yet: one is derived from the clock and saved, so later
        // calls reproduce the same battle while the stored value stays unchanged.
        if(CustomBattleEditorRuntimeData.lastRandomBattleSeed == -1)
        {
            int seed = Mathf.Abs(DateTime.Now.Millisecond + DateTime.Now.DayOfYear + DateTime.Now.Year + DateTime.Now.Minute + DateTime.Now.Second);
            UnityEngine.Random.InitState(seed);
            CustomBattleEditorRuntimeData.lastRandomBattleSeed = seed;
        }
        else
        {
            UnityEngine.Random.InitState(CustomBattleEditorRuntimeData.lastRandomBattleSeed);
        }


        mask = placementMask;
        editor = FindObjectOfType<CustomBattleEditor>();
        endGamePanel = FindObjectOfType<EndGamePanel>();
        if (editor != null) 
        {
            // Writes the editor's non-public currentSeed field by reflection, with a value in
            // 0..99999 since the integer Range excludes its upper bound.
            typeof(CustomBattleEditor).GetField("currentSeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(editor, UnityEngine.Random.Range(0, 100_000));
            editor.terrainTypeDropdown.value = UnityEngine.Random.Range(0, editor.terrainTypeDropdown.options.Count);
            editor.nightToggle.isOn = RandomExtension.getBool();
        }
        else 
        {
            // Without an editor the environment is generated directly, with a random terrain type,
            // seed and flags and a medium cloud amount.
            environmentGenerator.createEnvironment(true, true, true, true, RandomExtension.getEnum<CustomBattleData.CustomTerrainData.TerrainType>(), UnityEngine.Random.Range(0, 100_000), RandomExtension.getBool(), RandomExtension.getBool(20f), CustomBattleData.CustomTerrainData.CloudAmount.Middle);
        }

        // Re-seeding restarts the sequence, so the mode, unit and equipment draws below match for
        // a given seed whichever environment branch ran and however many numbers it consumed.
        UnityEngine.Random.InitState(CustomBattleEditorRuntimeData.lastRandomBattleSeed);


        if (editor != null)
        {
            editor.gamemodeDropdown.value = 1; // onEdit is called automatically here
        }

        if(endGamePanel != null) 
        {
            endGamePanel.gameModeIndex = EndGamePanel.GAMEMODE.KILLTARGET; // same here
        }

        // Gives 0, 1 or 2. Mode 0 places 10–24 enemies and no allies, mode 1 places 15–34 enemies
        // and 2–4 allies, and mode 2 places 25–49 enemies and 15–29 allies.
        int randomMode = UnityEngine.Random.Range(0, 3);
        if (randomMode == 0) StartCoroutine(createReachTarget(UnityEngine.Random.Range(10, 25), 0, placementArea));
        if (randomMode == 1) StartCoroutine(createReachTarget(UnityEngine.Random.Range(15, 35), UnityEngine.Random.Range(2, 5), placementArea));
        if (randomMode == 2) StartCoroutine(createReachTarget(UnityEngine.Random.Range(25, 50), UnityEngine.Random.Range(15, 30), placementArea));
    }

    /// <summary>
    /// Waits a frame, raises onBattleCreated and waits once more; nothing is spawned here.
    /// </summary>
    IEnumerator createDeathmatch(bool player, int enemyAmount, int allyAmount, Rect placementArea) 
    {
        yield return null;

        if (onBattleCreated != null)
        {
            onBattleCreated.Invoke();
        }

        yield return null;
    }

    /// <summary>
    /// Runs as a coroutine, yielding one frame per unit so large battles are spread over many
    /// frames.
    /// </summary>
    IEnumerator createReachTarget(int enemyAmount, int allyAmount, Rect placementArea)
    {
        // The marker gets preview id -1 in the editor; the player gets -2 and units their database
        // id.
        GameObject target = Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker"));
        if (editor != null) 
        {
            editor.targetMarker = target;
            editor.preparePreviewObject(target, -1, null);
        }

        if (endGamePanel != null)
        {
            endGamePanel.targetObject = target;
        }

        Vector3 battleDirection = Vector3.zero;
        Vector3 battleOrigin = Vector3.zero;

        // Picks one of the four axis-aligned directions (+x, -x, +z, -z), pointing from the centre
        // toward the target.
        int direction = UnityEngine.Random.Range(0, 4);
        switch (direction) 
        {
            case 0:

                battleDirection = new Vector3(1, 0, 0);

                break;
            case 1:

                battleDirection = new Vector3(-1, 0, 0);

                break;
            case 2:

                battleDirection = new Vector3(0, 0, 1);

                break;
            case 3:

                battleDirection = new Vector3(0, 0, -1);

                break;
        }

        // The target sits 50–100 units from the centre along battleDirection. Example: a 400x400
        // area, direction +x and distance 70 give (270, 0, 200).
        Vector3 targetPos = (new Vector3(placementArea.width * 0.5f, 0, placementArea.height * 0.5f)) + (battleDirection * UnityEngine.Random.Range(50f, 100f));

        placeOnTerrain(target, targetPos.x, targetPos.z);


        EnemyDatabase enemyDatabase = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase");
        // Units carrying Horse_AI, Elephant_AI, ISiegeWeapon or GrenadeThrower_AI are left out of
        // the red pool.
        EnemyDatabase.EnemyDatabaseEnemy[] enemies = enemyDatabase.getRedUnits().Where(n => n.prefab.GetComponent<Horse_AI>() == null && n.prefab.GetComponent<Elephant_AI>() == null && n.prefab.GetComponent<ISiegeWeapon>() == null && n.prefab.GetComponent<GrenadeThrower_AI>() == null).ToArray();

        int enemiesToPlace = enemyAmount;


        Vector2 width = Vector2.zero, height = Vector2.zero;

        // Half-width of the formation across the battle line: 20 units, or 12.5 for 15 or fewer
        // enemies.
        float widthArea = 20f;
        if (enemiesToPlace <= 15)
        {
            widthArea = 12.5f;
        }

        // Here height holds the x range and width the z range. Depth runs from the target back
        // toward the centre at 3 units per enemy, and breadth is the target ±widthArea. Example:
        // 20 enemies, direction +x and target (270, 0, 200) give x from 270 to 210 and z from 180
        // to 220.
        if (battleDirection == new Vector3(1, 0, 0) || battleDirection == new Vector3(-1, 0, 0))
        {
            width = new Vector2(targetPos.z - widthArea, targetPos.z + widthArea);
            height = new Vector2(targetPos.x, targetPos.x - (battleDirection.x * (enemiesToPlace * 3)) );
        }
        else if (battleDirection == new Vector3(0, 0, 1) || battleDirection == new Vector3(0, 0, -1))
        {
            height = new Vector2(targetPos.x - widthArea, targetPos.x + widthArea);
            width = new Vector2(targetPos.z, targetPos.z - (battleDirection.z * (enemiesToPlace * 3)));
        }

        // Accepted positions on the ground plane (y = 0); each new unit is kept more than 2 units
        // from all of them.
        List<Vector3> usedPositions = new List<Vector3>();

        while (enemiesToPlace > 0) 
        {
            EnemyDatabase.EnemyDatabaseEnemy selected = enemies[UnityEngine.Random.Range(0, enemies.Length)];
            GameObject unit = Instantiate(selected.prefab);
            if (editor != null) 
            {
                editor.preparePreviewObject(unit, selected.id, null);
            }

            Vector2 pos = new Vector2(UnityEngine.Random.Range(height.x, height.y), UnityEngine.Random.Range(width.x, width.y));

            // Redraws at most 100 times; if no free spot turns up, the last draw is used even if
            // it lies within 2 units of another. With an empty list the check passes at once and
            // nothing is redrawn.
            int exit = 100;
            while(usedPositions.All(n => Vector3.Distance(n, new Vector3(pos.x, 0, pos.y)) > 2) == false) 
            {
                pos = new Vector2(UnityEngine.Random.Range(height.x, height.y), UnityEngine.Random.Range(width.x, width.y));
                exit--;
                if (exit == 0) break;
            }
            usedPositions.Add(new Vector3(pos.x, 0, pos.y));

            // Enemies face back toward the centre, opposite battleDirection. Units flagged
            // placeForwardDirection get 90 extra degrees of yaw, and the prefab's own x and z
            // rotation is kept.
            if (selected.placeForwardDirection)
            {
                unit.transform.rotation = Quaternion.Euler(unit.transform.rotation.eulerAngles.x, Quaternion.LookRotation(-battleDirection).eulerAngles.y + 90, unit.transform.rotation.eulerAngles.z);
            }
            else 
            {
                unit.transform.rotation = Quaternion.Euler(unit.transform.rotation.eulerAngles.x, Quaternion.LookRotation(-battleDirection).eulerAngles.y, unit.transform.rotation.eulerAngles.z);
            }
            placeOnTerrain(unit, pos.x, pos.y);


            enemiesToPlace--;
            yield return null;
        }

        // Allies are spaced only against the player and each other; their block begins where the
        // enemy block ends.
        usedPositions.Clear();
        int alliesToPlace = allyAmount;

        // Moves the reference point to the far edge of the enemy block, enemyAmount * 3 units back
        // toward the centre; in the example above, 20 enemies take x from 270 to 210.
        targetPos -= battleDirection * (enemyAmount * 3);

        width = Vector2.zero; height = Vector2.zero;
        // Ally ranges are built the same way from the new point and reuse the enemy widthArea.
        // With no allies, the depth range collapses to a single line, and the player is still
        // placed on it.
        if (battleDirection == new Vector3(1, 0, 0) || battleDirection == new Vector3(-1, 0, 0))
        {
            width = new Vector2(targetPos.z - widthArea, targetPos.z + widthArea);
            height = new Vector2(targetPos.x, targetPos.x - (battleDirection.x * (alliesToPlace * 3)));
        }
        else if (battleDirection == new Vector3(0, 0, 1) || battleDirection == new Vector3(0, 0, -1))
        {
            height = new Vector2(targetPos.x - widthArea, targetPos.x + widthArea);
            width = new Vector2(targetPos.z, targetPos.z - (battleDirection.z * (alliesToPlace * 3)));
        }

        GameObject player = Instantiate(Resources.Load<GameObject>("Prefabs/Character"));
        if (editor != null)
        {
            editor.preparePreviewObject(player, -2, null);
            editor.player = player;
        }

        if (endGamePanel != null)
        {
            endGamePanel.player = player;
        }

        // The player faces along battleDirection, toward the enemies and target, with the same
        // 90-degree yaw offset.
        player.transform.rotation = Quaternion.Euler(player.transform.rotation.eulerAngles.x, Quaternion.LookRotation(battleDirection).eulerAngles.y + 90, player.transform.rotation.eulerAngles.z);

        Vector2 playerPos = new Vector2(UnityEngine.Random.Range(height.x, height.y), UnityEngine.Random.Range(width.x, width.y));
        // Recorded so allies keep more than 2 units from the player.
        usedPositions.Add(new Vector3(playerPos.x, 0, playerPos.y));
        placeOnTerrain(player, playerPos.x, playerPos.y);



        yield return null;
        // Same exclusions as for enemies, applied to blue units.
        EnemyDatabase.EnemyDatabaseEnemy[] allies = enemyDatabase.getBlueUnits().Where(n => n.prefab.GetComponent<Horse_AI>() == null && n.prefab.GetComponent<Elephant_AI>() == null && n.prefab.GetComponent<ISiegeWeapon>() == null && n.prefab.GetComponent<GrenadeThrower_AI>() == null).ToArray();
        while (alliesToPlace > 0)
        {
            EnemyDatabase.EnemyDatabaseEnemy selected = allies[UnityEngine.Random.Range(0, allies.Length)];
            GameObject unit = Instantiate(selected.prefab);
            if (editor != null)
            {
                editor.preparePreviewObject(unit, selected.id, null);
            }

            Vector2 pos = new Vector2(UnityEngine.Random.Range(height.x, height.y), UnityEngine.Random.Range(width.x, width.y));

            int exit = 100;
            while (usedPositions.All(n => Vector3.Distance(n, new Vector3(pos.x, 0, pos.y)) > 2) == false)
            {
                pos = new Vector2(UnityEngine.Random.Range(height.x, height.y), UnityEngine.Random.Range(width.x, width.y));
                exit--;
                if (exit == 0) break;
            }
            usedPositions.Add(new Vector3(pos.x, 0, pos.y));

            if (selected.placeForwardDirection)
            {
                unit.transform.rotation = Quaternion.Euler(unit.transform.rotation.eulerAngles.x, Quaternion.LookRotation(battleDirection).eulerAngles.y + 90, unit.transform.rotation.eulerAngles.z);
            }
            else
            {
                unit.transform.rotation = Quaternion.Euler(unit.transform.rotation.eulerAngles.x, Quaternion.LookRotation(battleDirection).eulerAngles.y, unit.transform.rotation.eulerAngles.z);
            }
            placeOnTerrain(unit, pos.x, pos.y);
            


            alliesToPlace--;
            yield return null;
        }

        // Equipment is rolled after all placement, so its draws follow the unit draws in the
        // seeded sequence.
        equipPlayer(player);

        yield return null;

        // Raised one frame after equipPlayer, once every unit and the player's equipment are in
        // place.
        if (onBattleCreated != null) 
        {
            onBattleCreated.Invoke();
        }

        yield return null;
    }

    /// <summary>
    /// Casts down from y = 100 for up to 200 units, to y = -100, against mask. A hit stands the
    /// object on the hit point; a miss puts it at y = 0. Only the position changes, and the
    /// rotation set by the caller stays.
    /// </summary>
    void placeOnTerrain(GameObject source, float x, float z) 
    {
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(x, 100, z), -Vector3.up, out hit, 200, mask))
        {
            source.transform.position = new Vector3(x, hit.point.y, z);
        }
        else 
        {
            source.transform.position = new Vector3(x, 0, z);
        }
    }


    /// <summary>
    /// Rolls a weapon loadout and an armour set. Without an editor, the weapon and shield are
    /// instantiated and picked up by the player, and the armour roll has no effect. With an editor,
    /// both go through its equipment panel.
    /// </summary>
    void equipPlayer(GameObject player) 
    {
        WeaponDatabase weaponDatabase = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase");
        WeaponDatabase.Weapon weapon = null;
        WeaponDatabase.Shield shield = null;

        // Melee means a prefab with Weapon but no DistanceWeapon; ranged means any prefab with
        // DistanceWeapon.
        WeaponDatabase.Weapon[] meleeWeapons = weaponDatabase.weapons.Where(n => n.prefab != null && n.prefab.GetComponent<Weapon>() != null && n.prefab.GetComponent<DistanceWeapon>() == null).ToArray();
        WeaponDatabase.Weapon[] rangedWeapons = weaponDatabase.weapons.Where(n => n.prefab != null && n.prefab.GetComponent<DistanceWeapon>() != null).ToArray();
        WeaponDatabase.Shield[] shields = weaponDatabase.shields.Where(n => n.prefab != null).ToArray();

        // Draws 0–19: 0–9 (50%) gives melee alone, 10–17 (40%) melee with a shield, and 18–19
        // (10%) a ranged weapon.
        int weaponRandom = UnityEngine.Random.Range(0, 20);
        if (weaponRandom >= 0 && weaponRandom < 10)
        {
            weapon = meleeWeapons[UnityEngine.Random.Range(0, meleeWeapons.Length)];
        }
        else if (weaponRandom >= 10 && weaponRandom < 18)
        {
            weapon = meleeWeapons[UnityEngine.Random.Range(0, meleeWeapons.Length)];
            shield = shields[UnityEngine.Random.Range(0, shields.Length)];
        }
        else if (weaponRandom >= 18)
        {

            weapon = rangedWeapons[UnityEngine.Random.Range(0, rangedWeapons.Length)];
        }

        // Draws 0–9: 0 is light, 1 medium and 2 heavy, while 3–9 (70%) leaves all armour off.
        int armorRandom = UnityEngine.Random.Range(0, 10);

        bool lightArmor = false, mediumArmor = false, heavyArmor = false;
        if (armorRandom == 0)
        {
            lightArmor = true;
        }
        else if (armorRandom == 1)
        {
            mediumArmor = true;
        }
        else if (armorRandom == 2)
        {
            heavyArmor = true;
        }


        if (editor == null)
        {
            if (weapon != null)
            {
                GameObject model = Instantiate(weapon.prefab);
                player.GetComponent<CharacterMovementController>().pickupWeapon(model.GetComponent<Weapon>());
            }
            if (shield != null)
            {
                GameObject model = Instantiate(shield.prefab);
                player.GetComponent<CharacterMovementController>().pickupShield(model.GetComponent<Shield>());
            }
        }
        else 
        {
            // The panel is switched on for the selections and toggles below and switched off again
            // at the end.
            editor.equipmentPanel.gameObject.SetActive(true);
            if (weapon != null)
            {
                editor.equipmentPanel.trySelectWeaponByName(weapon.prefab.name);
            }
            if (shield != null)
            {
                editor.equipmentPanel.trySelectShieldByName(shield.prefab.name);
            }
            else 
            {
                // Clears any earlier shield selection when this roll has none.
                editor.equipmentPanel.trySelectNoneShield();
            }

            // Light armour is the chest plate only, and medium adds the helmet. Heavy is the heavy
            // chest plate, helmet, arm and leg plates, and none turns everything off. Every toggle
            // is set in each case, so no earlier setting survives.
            if (lightArmor)
            {
                editor.equipmentPanel.chestPlateToggle.isOn = true;
                editor.equipmentPanel.heavyChestPlateToggle.isOn = false;
                editor.equipmentPanel.helmetToggle.isOn = false;
                editor.equipmentPanel.armPlateToggle.isOn = false;
                editor.equipmentPanel.legPlateToggle.isOn = false;
            }
            else if (mediumArmor)
            {
                editor.equipmentPanel.chestPlateToggle.isOn = true;
                editor.equipmentPanel.heavyChestPlateToggle.isOn = false;
                editor.equipmentPanel.helmetToggle.isOn = true;
                editor.equipmentPanel.armPlateToggle.isOn = false;
                editor.equipmentPanel.legPlateToggle.isOn = false;
            }
            else if (heavyArmor)
            {
                editor.equipmentPanel.chestPlateToggle.isOn = false;
                editor.equipmentPanel.heavyChestPlateToggle.isOn = true;
                editor.equipmentPanel.helmetToggle.isOn = true;
                editor.equipmentPanel.armPlateToggle.isOn = true;
                editor.equipmentPanel.legPlateToggle.isOn = true;
            }
            else
            {
                editor.equipmentPanel.chestPlateToggle.isOn = false;
                editor.equipmentPanel.heavyChestPlateToggle.isOn = false;
                editor.equipmentPanel.helmetToggle.isOn = false;
                editor.equipmentPanel.armPlateToggle.isOn = false;
                editor.equipmentPanel.legPlateToggle.isOn = false;
            }
            editor.equipmentPanel.gameObject.SetActive(false);
        }
    }

}
