/*
 * Exercises the main menu and the custom battle editor through Play's click, key, mouse and set
 * commands, then reads the editor's state from its components and from Play.Show. The helpers wrap
 * that traffic. Do fails on any output of a command. ScreenAt and MouseAt turn world points into
 * mouse positions through the main camera, and Place and Drag combine those into placing and
 * box-selecting. Battle reduces placed units and objects to a sorted text so two states can be
 * compared. BattleFolder points the file browser at a new temp folder before any save or load.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 1-9: the main menu and the battle editor as the start program builds them.</summary>
public class CustomBattleEditorTests
{
    /// <summary>
    /// Looked up on each read, so it finds the editor of whatever scene is loaded.
    /// </summary>
    static CustomBattleEditor Editor { get { return Object.FindObjectOfType<CustomBattleEditor>(); } }

    /// <summary>
    /// Also looked up on each read; the array holds the units placed at that moment.
    /// </summary>
    static CustomBattleEditorUnit[] Units { get { return Object.FindObjectsOfType<CustomBattleEditorUnit>(); } }

    /// <summary>The screen point "X Y" of a world point.</summary>
    static string ScreenAt(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        // Invariant culture keeps the decimal point a dot with one decimal, for example "960.0
        // 540.0", whatever the machine's locale.
        return FormattableString.Invariant($"{p.x:F1} {p.y:F1}");
    }

    static string MouseAt(Vector3 world) { return "mouse " + ScreenAt(world); }

    static void Do(params string[] lines)
    {
        // Each command must return an empty result; anything else fails the test at that command.
        foreach (string line in lines) Assert.Empty(Play.Do(line));
    }

    /// <summary>
    /// Picks a list entry or special button, points at the world point and clicks; a list entry's
    /// follow-up preview is then dropped (Escape).
    /// </summary>
    static void Place(string entry, Vector3 at)
    {
        Do("click " + entry, MouseAt(at), "tap Mouse0");
        // Special buttons named Place... leave no preview to drop, so they get no Escape.
        if (!entry.StartsWith("Place")) Do("tap Escape");
        Do("frames 2");
    }

    static void Drag(string from, string to)
    {
        // Presses at one screen point, moves to the other and releases there, then runs two
        // frames.
        Do("mouse " + from, "key Mouse0 down", "mouse " + to, "key Mouse0 up", "frames 2");
    }

    [Fact]
    public void MenuButtonsLoadTheirScenesAndBackButtonsReturn()
    {
        Play.Scene("MainMenu");
        Do("click CustomBattleButton", "frames 2");
        string[] editor = Play.Show();
        Assert.Equal("scene CustomBattleEditor", editor[0]);
        Assert.Contains("text RedUnitsText: 0", editor);
        Assert.Contains("text BlueUnitsText: 0", editor);
        Assert.Contains("button PlayButton", editor);
        Assert.Contains("toggle FlatTerrainToggle on", editor);
        // The dropdown line gives the chosen index and the options in order.
        Assert.Contains("dropdown GamemodeDropdown = 0 (Versus|Reach the target|Kill the king|Kill both kings)", editor);

        // Each pair is a menu button and the scene it must open; the menu is loaded again for each
        // pair.
        foreach (string[] b in new[] { new[] { "CampaignButton", "CampaignLevelSelection" }, new[] { "GladiatorArenaButton", "GladiatorArena" }, new[] { "CameraSettingsButton", "CameraSettings" }, new[] { "KeySettingsButton", "KeySettings" } })
        {
            Play.Scene("MainMenu");
            Do("click " + b[0], "frames 1");
            Assert.Equal("scene " + b[1], Play.Show()[0]);
        }
        // The last pair left KeySettings loaded, whose back button must return to the menu.
        Do("click BackToMenuButton");
        Assert.Equal("scene MainMenu", Play.Show()[0]);

        Play.Scene("GladiatorArena");
        // In the arena, the back button is reached after pressing Escape.
        Do("frames 1", "tap Escape", "click BackToMenuButton");
        Assert.Equal("scene MainMenu", Play.Show()[0]);
    }

    [Fact]
    public void TerrainSettingsRebuildTheTerrain()
    {
        Play.Scene("CustomBattleEditor");
        Do("frames 1");
        GameObject terrain = GameObject.Find("Terrain");
        Assert.Equal(LayerMask.NameToLayer("TerrainPlane"), terrain.layer);
        // A flat terrain has a single distinct vertex height.
        Assert.Single(terrain.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.y).Distinct());

        foreach (string change in new[] { "set TerrainTypeDropdown Snow", "set WeatherToggle on", "set CloudsAmountDropdown Many" })
        {
            Do(change);
            // Each setting must replace the terrain with a new object, so the next change compares
            // against the rebuilt one.
            GameObject rebuilt = GameObject.Find("Terrain");
            Assert.NotSame(terrain, rebuilt);
            terrain = rebuilt;
        }
        Assert.Contains(terrain.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Snow"));
        Do("set NightToggle on");
        // Turning on night sets the directional light's intensity to 0.2.
        Assert.Equal(0.2f, GameObject.Find("Directional Light").GetComponent<Light>().intensity);

        // Heights vary only for seeds near 0: (x + seed) * 242.1 loses its fraction in a float for
        // larger ones. The seed is set as RandomBattleGenerator sets it.
        typeof(CustomBattleEditor).GetField("currentSeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Editor, 17);
        Do("set FlatTerrainToggle off");
        float[] hilly = GameObject.Find("Terrain").GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.y).ToArray();
        // Seed 17 must give more than 100 distinct heights.
        Assert.True(hilly.Distinct().Count() > 100);
        Do("click NewTerrainSeedButton");
        terrain = GameObject.Find("Terrain");
        // A new seed must change the heights.
        Assert.NotEqual(hilly, terrain.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.y).ToArray());

        // A downward ray meets the hilly terrain at the height of the grid's own triangles, and a
        // unit dropped there stands on it (seed 17 again, so that the hills are the same each run).
        typeof(CustomBattleEditor).GetField("currentSeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Editor, 17);
        Do("set GrassToggle off");
        Do("set RocksToggle off");
        Do("set TreesToggle off");
        // Found again, since the toggles above rebuild the terrain.
        terrain = GameObject.Find("Terrain");
        Vector3[] v = terrain.GetComponent<MeshFilter>().sharedMesh.vertices;
        Vector3 ground = Vector3.zero;
        // Taking v[i + 100] as the vertex one row on treats the grid as 100 vertices wide; i runs
        // from 5000 to 5098 in steps of 7, fifteen points, so i + 1 stays in the same row.
        for (int i = 5000; i < 5099; i += 7)
        {
            // The point is 0.5 v[i] + 0.25 v[i + 1] + 0.25 v[i + 100], inside the triangle of
            // those three vertices, so its height is that triangle's height at that spot.
            ground = terrain.transform.TransformPoint(v[i] + 0.25f * (v[i + 1] - v[i]) + 0.25f * (v[i + 100] - v[i]));
            // The ray starts at height 100, reaches 200 down, and hits only the TerrainPlane
            // layer.
            Assert.True(Physics.Raycast(new Vector3(ground.x, 100, ground.z), Vector3.down, out RaycastHit hit, 200, LayerMask.GetMask("TerrainPlane")));
            Assert.True(Mathf.Abs(ground.y - hit.point.y) < 0.01f, hit.collider.name + " " + hit.point + " " + ground);
        }
        // Troop 24 is dropped 3 above the last sampled point.
        GameObject unit = Object.Instantiate(CustomBattleEditor.getTroopDictionary()[24], new Vector3(ground.x, ground.y + 3, ground.z), Quaternion.identity);
        Do("frames 50");
        // Precision 1 rounds both heights to one decimal before comparing.
        Assert.Equal(ground.y, unit.transform.position.y, 1);
    }

    [Fact]
    public void EnvironmentSetOfABuiltInTypeGivesItsMaterials()
    {
        // A set may also be made for a built-in terrain type, whose terrain and grass then take
        // the set's materials.
        Play.Scene("CustomBattleEditor");
        RandomEnvironmentGenerator generator = Object.FindObjectOfType<RandomEnvironmentGenerator>();
        EnvironmentSet forest = generator.otherEnvironments.First(e => e.type == CustomBattleData.CustomTerrainData.TerrainType.Forest);
        // Snow gets a set that reuses the forest's terrain material, grass material and objects.
        generator.otherEnvironments = generator.otherEnvironments.Append(new EnvironmentSet { type = CustomBattleData.CustomTerrainData.TerrainType.Snow, terrainMaterial = forest.terrainMaterial, grassMaterial = forest.grassMaterial, objects = forest.objects }).ToArray();
        Do("set GrassToggle on", "set TerrainTypeDropdown Snow");
        GameObject terrain = GameObject.Find("Terrain");
        // The terrain has exactly one MeshRenderer, and it carries the set's terrain material.
        Assert.Same(forest.terrainMaterial, Assert.Single(terrain.GetComponents<MeshRenderer>()).sharedMaterial);
        Transform[] grass = terrain.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("CombinedGrassMesh")).ToArray();
        Assert.NotEmpty(grass);
        Assert.All(grass, g => Assert.Same(forest.grassMaterial, Assert.Single(g.GetComponents<MeshRenderer>()).sharedMaterial));
    }

    [Fact]
    public void CombinedMeshesKeepTheVertexLimitAndTheirMaterials()
    {
        // Cubes of 24 vertices: 5500 of one material take three batches, 2800 of another two.
        Play.Scene("CustomBattleEditor");
        GameObject parent = new GameObject("Combined");
        Material[] materials = { Resources.Load<Material>("Materials/CastleWood"), Resources.Load<Material>("Materials/CastleStone") };
        GameObject[] cubes = Enumerable.Range(0, 8300).Select(i =>
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The first 5500 cubes take the first material, the other 2800 the second.
            cube.GetComponent<MeshRenderer>().sharedMaterial = materials[i < 5500 ? 0 : 1];
            // Each cube gets a MeshCollider with its own mesh, so collider meshes are combined
            // too.
            cube.AddComponent<MeshCollider>().sharedMesh = cube.GetComponent<MeshFilter>().sharedMesh;
            return cube;
        }).ToArray();

        // At 24 vertices a cube, at most 2708 cubes fit under 64999 vertices, so 5500 cubes need
        // three batches and 2800 need two: five meshes in material order.
        GameObject[] combined = DynamicMeshCombiner.combineObjects(cubes, parent, false, false, false, false, true);
        Assert.Equal(new[] { 0, 0, 0, 1, 1 }.Select(i => materials[i]), combined.Select(g => g.GetComponent<MeshRenderer>().sharedMaterial));
        Assert.All(combined, g => Assert.InRange(g.GetComponent<MeshFilter>().sharedMesh.vertexCount, 1, 64999));
        // Each combined object's collider mesh has as many vertices as its render mesh.
        Assert.All(combined, g => Assert.Equal(g.GetComponent<MeshFilter>().sharedMesh.vertexCount, g.GetComponent<MeshCollider>().sharedMesh.vertexCount));
        GameObject[] colliders = DynamicMeshCombiner.combineMeshCollidersComplex(cubes, parent);
        // Colliders ignore materials: 8300 cubes are 199200 vertices, which need four meshes of at
        // most 64999 each.
        Assert.Equal(4, colliders.Length);
        Assert.All(colliders, g => Assert.InRange(g.GetComponent<MeshCollider>().sharedMesh.vertexCount, 1, 64999));
    }

    [Fact]
    public void FormationsPlacedByMouseStandThereAndAreCounted()
    {
        Play.Scene("MainMenu");
        // Ten swordsmen in a rectangle are put into preview at the middle of the screen.
        Do("click CustomBattleButton", "set TroopAmountSlider 10", "click RectangleShape", "click Enemy_Swordsman", "mouse 960 540");
        // Holding the rotate key turns the preview (30 degrees a second) before it is placed.
        Do("key E down", "frames 50", "key E up", "tap Mouse0", "tap Escape", "frames 2");
        Assert.Contains("text RedUnitsText: 10", Play.Show());
        Assert.Equal(10, Play.Show().Count(l => l.StartsWith("unit Enemy_Swordsman(Clone) red")));
        // Holding E for 50 frames is expected to turn each unit by 29 to 32 degrees.
        Assert.All(Units, u => Assert.InRange(u.transform.eulerAngles.y, 29f, 32f));
        // One unit stands at (150, 0, 150), the world point under the middle of the screen.
        Assert.Contains(Units, u => Vector3.Distance(u.transform.position, new Vector3(150, 0, 150)) < 0.01f);

        // UnitTypeSwitch moves placement to the blue side; six archers go in a circle.
        Do("click UnitTypeSwitch", "set TroopAmountSlider 6", "click CircleShape", "click Ally_Archer", "mouse 960 540", "tap Mouse0", "tap Escape", "frames 2");
        Assert.Contains("text BlueUnitsText: 6", Play.Show());
        // The circle's radius is sqrt(6) * 1.5 plus the troop distance slider; with the slider at
        // 1 it would be about 3.67 + 1 = 4.67.
        float radius = Mathf.Sqrt(6) * 1.5f + Editor.troopDistanceSlider.value;
        // All six blue units must lie on that circle within 0.01.
        Assert.Equal(6, Units.Count(u => u.unitType == Unit.UnitType.Blue && Mathf.Abs(Vector3.Distance(u.transform.position, new Vector3(150, 0, 150)) - radius) < 0.01f));
    }

    [Fact]
    public void EveryOfferedShapeSpreadsItsUnits()
    {
        Play.Scene("CustomBattleEditor");
        Do("set TroopAmountSlider 7");
        // Runs for every shape sprite in the scene, so a new shape is tested without any change
        // here.
        foreach (PlacementShapeSprite shape in Object.FindObjectsOfType<PlacementShapeSprite>())
        {
            // A fresh preview each time: a kept one would keep the last shape's spots.
            Do("click " + shape.name, "click Enemy_Swordsman", "mouse 960 540");
            Vector3[] spots = Units.Select(u => u.transform.position).ToArray();
            Assert.Equal(7, spots.Length);
            // Each spot may have only itself within 1, so no two units are closer than 1.
            Assert.True(spots.All(a => spots.Count(b => Vector3.Distance(a, b) < 1) == 1), shape.name + " stacks units");
            // No unit may be 20 or more from the middle point.
            Assert.All(spots, p => Assert.True(Vector3.Distance(p, new Vector3(150, 0, 150)) < 20, shape.name + " strays"));
            Do("tap Escape", "frames 1");
        }
    }

    [Fact]
    public void WallsSnapAndClearTreesAndSpecialsFollowTheGameMode()
    {
        Play.Scene("CustomBattleEditor");
        // Takes the tree nearest the middle, so the wall is placed at its foot.
        Transform tree = GameObject.Find("Terrain").GetComponentsInChildren<Transform>().Where(t => t.tag == "Tree")
            .OrderBy(t => Vector3.Distance(t.position, new Vector3(150, 0, 150))).First();
        Vector3 ground = new Vector3(tree.position.x, 0, tree.position.z);
        Vector3 size = tree.localScale, at = tree.position;
        Place("WoodWall", ground);
        // A wall placed on the tree deactivates it.
        Assert.False(tree.gameObject.activeInHierarchy);
        // Undone, the wall gives the tree back, which grows back to its size.
        Do("click UndoButton", "frames 300");
        Assert.True(tree.gameObject.activeInHierarchy);
        Assert.Equal(size.y, tree.localScale.y, 0.02f);
        Assert.Equal(at.y, tree.position.y, 0.02f);
        Place("WoodWall", ground);
        Place("WoodWall", ground + new Vector3(7, 0, 0));
        BuildingPart[] walls = Object.FindObjectsOfType<BuildingPart>().OrderBy(b => b.transform.position.x).ToArray();
        Assert.Equal(2, walls.Length);
        // The second wall, placed 7 to the right, snaps to 6 from the first.
        Assert.Equal(6f, walls[1].transform.position.x - walls[0].transform.position.x, 3);
        // The first wall records the second as its part at index 1.
        Assert.Same(walls[1].gameObject, walls[0].parts[1]);
        Place("WoodTower", new Vector3(100, 0, 150));
        Place("FireTrap", new Vector3(200, 0, 150));
        // The walls carry id 100000, the tower 100001 and the fire trap 100005.
        Assert.Equal(new[] { 100000, 100000, 100001, 100005 }, Object.FindObjectsOfType<CustomBattleCustomObject>().Select(o => o.id).OrderBy(i => i));

        Do("click PlaceTargetButton");
        // Versus, the default mode, refuses a target and leaves no marker.
        Assert.Contains("text MessageText: You cannot place a target object in this gamemode!", Play.Show());
        Assert.Null(Editor.targetMarker);
        Place("PlaceRedKingButton", new Vector3(150, 0, 120));
        // A king may be placed outside the king modes, with a warning.
        Assert.Contains("text MessageText: Warning! You are placing a king without king vs. king mode. The king will act like a normal unit", Play.Show());
        Do("set GamemodeDropdown Reach the target");
        Place("PlaceTargetButton", new Vector3(150, 0, 200));
        Place("PlacePlayerButton", new Vector3(150, 0, 100));
        // The target lands within 0.1 of the clicked point.
        Assert.True(Vector3.Distance(new Vector3(150, 0, 200), Editor.targetMarker.transform.position) < 0.1f);
        // The target is the only object with id -1.
        Assert.Single(Object.FindObjectsOfType<CustomBattleCustomObject>(), o => o.id == -1);
        // The king and the player are the only editor units, with ids -4 and -2.
        Assert.Equal(new[] { -4, -2 }, Units.Select(u => u.id).OrderBy(i => i));
    }

    [Fact]
    public void EquipmentDressesThePlacedPlayer()
    {
        Play.Scene("CustomBattleEditor");
        Place("PlacePlayerButton", new Vector3(150, 0, 150));
        // Thirty frames pass before the equipment panel is opened.
        Do("frames 30", "click EquipmentButton");
        GameObject player = Editor.player;
        Assert.Contains("text WeaponText: Weapon\\n(Sword)", Play.Show());
        // The sword is held under the RightHand_end bone.
        Assert.Equal("RightHand_end", player.GetComponentInChildren<Weapon>().transform.parent.name);
        // Two steps up reach Shield3, and the helmet and leg plates are put on.
        Do("click ShieldUpButton", "click ShieldUpButton", "set HelmetToggle on", "set LegPlateToggle on", "frames 1");
        Assert.Contains("text ShieldText: Shield\\n(Shield3)", Play.Show());
        Assert.Equal("Shield3(Clone)", player.GetComponentInChildren<Shield>().name);
        Assert.Equal("LeftHand_end", player.GetComponentInChildren<Shield>().transform.parent.name);
        // The helmet hangs under Head_end and one plate under each leg.
        Assert.Equal(new[] { "Head_end", "LeftLeg", "RightLeg" }, player.GetComponentsInChildren<Armor>().Select(a => a.transform.parent.name).OrderBy(n => n));

        // The middle weapon side gives the bow, and an armored horse is requested.
        Do("click MiddleSideOption", "set HorseToggle on", "set ArmoredHorseToggle on", "frames 1");
        Assert.Contains("text WeaponText: Weapon\\n(Bow)", Play.Show());
        Assert.Equal("Bow(Clone)", player.GetComponentInChildren<Weapon>().name);
        // Unity's == treats a destroyed component as null, which Assert.Null would not do.
        Assert.True(player.GetComponentInChildren<Shield>() == null);
        Assert.Equal("Horse_Armored(Clone)", Editor.pAnimal.name);
        // The horse takes the player as its rider.
        Assert.Same(player, Editor.pAnimal.GetComponent<Horse_AI>().rider);

        Do("set HorseToggle off", "set ElephantToggle on", "frames 1");
        // With the horse off and the elephant on, the elephant carries the player.
        Assert.Same(player, Editor.pAnimal.GetComponent<Elephant_AI>().rider);
        Do("set ElephantToggle off", "click RightSideOption", "click WeaponDownButton", "frames 10");
        Assert.Contains("text WeaponText: Weapon\\n(Ballista)", Play.Show());
        Ballista_AI ballista = Editor.sWeapon.GetComponent<Ballista_AI>();
        // The editor's ballista spawns no unit of its own; the player takes its place.
        Assert.True(ballista.dontSpawnUnit);
        // No animal remains, and the player stands at the ballista's unit position.
        Assert.True(Editor.pAnimal == null);
        Assert.True(Vector3.Distance(player.transform.position, ballista.unitTargetPos.transform.position) < 0.01f);
    }

    [Fact]
    public void EachSwitchTakesTheClicksOfItsOwnOptionsAndTellsTheSideItShows()
    {
        Play.Scene("CustomBattleEditor");
        Do("click EquipmentButton");
        UI_SwitchThree weaponType = Object.FindObjectOfType<EquipmentPanel>().uiSwitch;
        // A copy of the weapon type switch shows whether a click reaches only the switch it
        // belongs to.
        UI_SwitchThree other = Object.Instantiate(weaponType.gameObject).GetComponent<UI_SwitchThree>();
        // The click command hits the first switch's option, so only that switch's Value becomes 1.
        Do("click MiddleSideOption");
        Assert.Equal(new[] { 1, 0 }, new[] { weaponType.Value, other.Value });
        // Calling the copy's option directly sets the copy to 1 as well.
        other.transform.Find("MiddleSideOption").GetComponent<UI_SwitchThreeItem>().OnPointerClick(null);
        Assert.Equal(new[] { 1, 1 }, new[] { weaponType.Value, other.Value });

        // The two-option switch: a click flips it to its right option (allies), and only isRight says so.
        UI_Switch unitType = Editor.unitTypeSwitch;
        Assert.True(unitType.isLeft && !unitType.isRight);
        Do("click UnitTypeSwitch");
        Assert.True(unitType.isRight && !unitType.isLeft);
    }

    [Fact]
    public void SelectionTakesOrdersAndUndoBringsItBack()
    {
        Play.Scene("CustomBattleEditor");
        Do("set TroopAmountSlider 4");
        // Four swordsmen placed in one go are removed by a single undo.
        Place("Enemy_Swordsman", new Vector3(150, 0, 150));
        Do("click UndoButton", "frames 1");
        Assert.Empty(Units);
        // A siege weapon's crew and a horse's rider go with it.
        Do("set TroopAmountSlider 1");
        // A ballista brings its crew and a horseman its rider; each is undone as one step.
        Place("Enemy_Ballista", new Vector3(165, 0, 150));
        Place("Enemy_Horseman", new Vector3(135, 0, 150));
        GameObject rider = Object.FindObjectOfType<Horse_AI>().rider;
        Do("click UndoButton", "click UndoButton", "frames 1");
        Assert.Empty(Object.FindObjectsOfType<Unit>());
        // == is used because the rider is destroyed, which only Unity's == reports as null.
        Assert.True(rider == null);
        Do("set TroopAmountSlider 4");
        Place("Enemy_Swordsman", new Vector3(150, 0, 150));
        Do("set TroopAmountSlider 1");
        Place("Enemy_Ballista", new Vector3(165, 0, 150));
        Place("Enemy_Ballista", new Vector3(135, 0, 150));
        Ballista_AI[] ballistas = Object.FindObjectsOfType<Ballista_AI>();

        // A click on one unit selects it alone; Shift adds the next.
        Do(MouseAt(ballistas[0].ballistaMechanics.transform.position), "tap Mouse0", "key LeftShift down", MouseAt(ballistas[1].ballistaMechanics.transform.position), "tap Mouse0", "key LeftShift up");
        Assert.Equal(2, Editor.selectedUnits.Length);
        // A drag across the whole 1920 by 1080 screen selects all six: four swordsmen and two
        // ballistas.
        Drag("1 1", "1919 1079");
        Assert.Equal(6, Editor.selectedUnits.Length);
        // Each selected unit has its own range circle.
        Assert.Equal(6, Editor.unitRangeCircles.Count);
        Assert.Contains("button DeleteUnitsButton", Play.Show());

        Do("set DefaultBehaviourToggle off", "set GuardModeToggle on", "set DoubleRangeToggle on");
        // Siege weapons are left out, as they keep no behaviour settings.
        Assert.All(Units.Where(u => u.GetComponent<ISiegeWeapon>() == null), u => Assert.True(u.guardMode && u.doubleRange && !u.defaultBehaviour));
        // One circle is 6000 wide in local scale, 100 × 30 × 2 with the range doubled.
        Assert.Contains(Editor.unitRangeCircles, c => c.transform.localScale.x == 100 * 30 * 2);

        Do("click Rotate90Button", "click Rotate45Button");
        // 90 and 45 add up to a yaw of 135 for every unit.
        Assert.All(Units, u => Assert.Equal(135f, u.transform.eulerAngles.y, 2));
        Do("click SwapFactionButton", "frames 2");
        Assert.All(Units, u => Assert.Equal(Unit.UnitType.Blue, u.unitType));
        // The crews are not editor units but are swapped with their weapons, becoming Ally_Crew.
        Assert.Equal(new[] { "Ally_Crew(Clone)", "Ally_Crew(Clone)" }, Object.FindObjectsOfType<Unit>().Where(u => !(u is CustomBattleEditorUnit)).Select(u => u.name));
        Drag("1 1", "1919 1079");
        Do("click SwapFactionButton", "frames 2");
        // Swapping back puts all six on the red count.
        Assert.Contains("text RedUnitsText: 6", Play.Show());

        Drag("1 1", "1919 1079");
        // Delete removes every unit, crews included.
        Do("tap Delete", "frames 10");
        Assert.Empty(Object.FindObjectsOfType<Unit>());
        // One undo restores the six units and both enemy crews.
        Do("click UndoButton", "frames 2");
        Assert.Equal(6, Units.Length);
        Assert.Equal(2, Object.FindObjectsOfType<Unit>().Count(u => u.name == "Enemy_Crew(Clone)"));

        // After a delete nothing is selected, and Shift adds the clicked unit to that.
        ballistas = Object.FindObjectsOfType<Ballista_AI>();
        Do(MouseAt(ballistas[0].ballistaMechanics.transform.position), "tap Mouse0", "tap Delete", "frames 10");
        Do("key LeftShift down", MouseAt(ballistas[1].ballistaMechanics.transform.position), "tap Mouse0", "key LeftShift up");
        // Only the shift-clicked ballista is selected.
        Assert.Equal(new[] { ballistas[1].gameObject }, Editor.selectedUnits);
    }

    [Fact]
    public void DeselectedObjectGetsItsMaterialsBack()
    {
        Play.Scene("CustomBattleEditor");
        Place("WoodWall", new Vector3(150, 0, 150));
        GameObject wall = Object.FindObjectOfType<BuildingPart>().gameObject;
        // The wall's Wall child renders the part.
        Renderer block = wall.transform.Find("Wall").GetComponent<Renderer>();
        Material blockMaterial = block.sharedMaterial;
        // A renderer of two materials on the object's root, besides the one on its part.
        Material[] own = { Resources.Load<Material>("Materials/CastleWood"), Resources.Load<Material>("Materials/CastleStone") };
        wall.AddComponent<MeshRenderer>().sharedMaterials = own;

        // Clicking the part selects the whole wall.
        Do(MouseAt(block.transform.position), "tap Mouse0");
        Assert.Equal(new[] { wall }, Editor.selectedUnits);
        // Selection swaps the materials on both renderers.
        Assert.DoesNotContain(wall.GetComponent<MeshRenderer>().sharedMaterials, m => own.Contains(m));
        Assert.NotSame(blockMaterial, block.sharedMaterial);
        // A drag across an empty corner clears the selection.
        Drag("1 1", "2 2");
        Assert.Empty(Editor.selectedUnits);
        // Deselecting restores the root's two materials in order, and the part's material too.
        Assert.Equal(own, wall.GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Same(blockMaterial, block.sharedMaterial);
    }

    [Fact]
    public void MixedSelectionLocksTheBehaviourPanel()
    {
        Play.Scene("CustomBattleEditor");
        // The siege weapon, selected first, keeps no settings and is left out of the comparison.
        Do("set TroopAmountSlider 1");
        Place("Enemy_Ballista", new Vector3(120, 0, 170));
        // Two swordsmen are placed at each of two places.
        Do("set TroopAmountSlider 2");
        Place("Enemy_Swordsman", new Vector3(150, 0, 150));
        Place("Enemy_Swordsman", new Vector3(150, 0, 190));
        // The box from (140, 0, 140) to (160, 0, 160) takes only the pair at z 150.
        Drag(ScreenAt(new Vector3(140, 0, 140)), ScreenAt(new Vector3(160, 0, 160)));
        Do("set DefaultBehaviourToggle off", "set GuardModeToggle on");
        // Selecting everything mixes the guarded pair with the unchanged pair.
        Drag("1 1", "1919 1079");
        string[] show = Play.Show();
        Assert.Contains("text BehaviourErrorText: The selected units have different settings", show);
        Assert.Contains("toggle GuardModeToggle on [disabled]", show);
        Assert.Contains("toggle DefaultBehaviourToggle off [disabled]", show);
        // The locked panel must not have changed any unit.
        Assert.Equal(2, Units.Count(u => u.guardMode));

        // The box around z 190 selects only the unchanged pair, so the panel opens again with
        // their settings.
        Drag(ScreenAt(new Vector3(140, 0, 180)), ScreenAt(new Vector3(160, 0, 200)));
        show = Play.Show();
        Assert.DoesNotContain(show, l => l.StartsWith("text BehaviourErrorText"));
        Assert.Contains("toggle GuardModeToggle off", show);
        Assert.Contains("toggle DefaultBehaviourToggle on", show);
    }

    static string BattleFolder()
    {
        // A Guid name gives each test its own folder.
        string folder = Path.Combine(Path.GetTempPath(), "battles-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        // The file browser reads and writes in this folder.
        UI_FileBrowser.battleFolder = folder;
        return folder;
    }

    static string Battle()
    {
        // Sorted "id@position" entries of all editor units and custom objects, so two states
        // compare as strings whatever order the objects are found in.
        return string.Join(";", Object.FindObjectsOfType<CustomBattleEditorUnit>().Select(u => u.id + "@" + u.transform.position).Concat(Object.FindObjectsOfType<CustomBattleCustomObject>().Select(o => o.id + "@" + o.transform.position)).OrderBy(s => s));
    }

    [Fact]
    public void SavedBattleLoadsBackAsItWas()
    {
        string folder = BattleFolder();
        Play.Scene("CustomBattleEditor");
        // Reach the target with Desert terrain and three archers per placement.
        Do("set GamemodeDropdown Reach the target", "set TerrainTypeDropdown Desert", "set TroopAmountSlider 3");
        Place("Enemy_Archer", new Vector3(150, 0, 160));
        Place("WoodWall", new Vector3(120, 0, 150));
        Place("PlaceTargetButton", new Vector3(150, 0, 200));
        Place("PlacePlayerButton", new Vector3(150, 0, 120));
        Do("frames 30", "click EquipmentButton", "click MiddleSideOption", "set HelmetToggle on", "click EquipmentCloseButton");
        // Save As writes first.xml in the battle folder.
        Do("click SaveAsButton", "set FileNameInput first", "click FileConfirmButton");
        Do("click UnitTypeSwitch", "set TroopAmountSlider 1");
        Place("Ally_Swordsman", new Vector3(180, 0, 150));
        // Save writes the same file again, now with the ally swordsman.
        Do("click SaveButton");
        string saved = Battle();
        string file = Path.Combine(folder, "first.xml");
        // Splitting on a tag gives one more piece than there are tags, so Length - 1 counts them:
        // exactly one target id and one id 101.
        Assert.Equal(1, File.ReadAllText(file).Split("<id>-1</id>").Length - 1);
        Assert.Equal(1, File.ReadAllText(file).Split("<id>101</id>").Length - 1);

        // The editor is changed after saving: a new seed, Snow, Versus and two undos.
        Do("click NewTerrainSeedButton", "set TerrainTypeDropdown Snow", "set GamemodeDropdown Versus", "click UndoButton", "click UndoButton", "frames 5");
        Do("click LoadButton", "set FileDropdown first", "click FileConfirmButton", "frames 100");
        // Loading must restore the saved fingerprint.
        Assert.Equal(saved, Battle());
        CustomBattleData data;
        // Read back with a serializer given no extra types.
        using (FileStream f = File.OpenRead(file)) data = (CustomBattleData)new System.Xml.Serialization.XmlSerializer(typeof(CustomBattleData)).Deserialize(f);
        // The loaded seed becomes the editor's private current seed.
        Assert.Equal(data.terrainData.seed, typeof(CustomBattleEditor).GetField("currentSeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Editor));
        // Desert is index 1 of the terrain dropdown.
        Assert.Contains("dropdown TerrainTypeDropdown = 1 (Grassland|Desert|Snow|RedKingdom|Christmasland|Forest|Savanna)", Play.Show());
        Assert.Equal(1, Editor.gamemodeDropdown.value);
        // The player comes back with the helmet and the bow.
        Assert.True(Editor.equipmentPanel.useHelmet);
        Assert.Equal("Bow(Clone)", Editor.player.GetComponentInChildren<Weapon>().name);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void FileThatIsNotABattleLeavesTheEditorAsItIs()
    {
        string folder = BattleFolder();
        File.WriteAllText(Path.Combine(folder, "notes.xml"), "<notes>not a battle</notes>");
        Play.Scene("CustomBattleEditor");
        Place("Enemy_Swordsman", new Vector3(150, 0, 150));
        // The load is confirmed with the file dropdown as it stands, on notes.xml.
        Do("click LoadButton", "click FileConfirmButton", "frames 5");
        string[] show = Play.Show();
        Assert.Contains("text MessageText: The selected file is not valid!", show);
        // The browser stays open on its Load title, and the one placed unit remains.
        Assert.Contains("text FileBrowserTitle: Load battle", show);
        Assert.Single(Units);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RandomBattleIsAReachTheTargetBattleRepeatedByItsSeed()
    {
        Play.Scene("CustomBattleEditor");
        Do("click RandomBattleButton", "frames 200");
        // The random battle's seed is kept in the runtime data.
        int seed = CustomBattleEditorRuntimeData.lastRandomBattleSeed;
        Assert.Equal(1, Editor.gamemodeDropdown.value);
        Assert.NotNull(Editor.targetMarker);
        // The random battle is in mode 1 and has a target, 10 to 49 red units and an armed player.
        Assert.InRange(Units.Count(u => u.unitType == Unit.UnitType.Red), 10, 49);
        Assert.NotNull(Editor.player.GetComponentInChildren<Weapon>());
        string battle = Battle();

        Play.Scene("CustomBattleEditor");
        Do("frames 1");
        // The kept seed is set back before generating in the freshly loaded scene.
        CustomBattleEditorRuntimeData.lastRandomBattleSeed = seed;
        Collider terrain = GameObject.Find("Terrain").GetComponent<Collider>();
        // The area starts at the origin and is as wide and deep as the terrain collider's bounds.
        Editor.battleGenerator.createRandomBattle(new Rect(0, 0, terrain.bounds.size.x, terrain.bounds.size.z), LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
        Do("frames 200");
        // The same seed must give the same battle.
        Assert.Equal(battle, Battle());
    }

    [Fact]
    public void PlayChecksEachGameModeThenCarriesTheBattleToTheRuntime()
    {
        Play.Scene("CustomBattleEditor");
        // Each missing piece is reported in turn: target, spectate-only conflict, player, king,
        // then both kings.
        Do("set GamemodeDropdown Reach the target", "click PlayButton");
        Assert.Contains("text MessageText: You have to place a target object in settings flyout to play this gamemode", Play.Show());
        Place("PlaceTargetButton", new Vector3(150, 0, 200));
        Do("set SpectateOnlyToggle on", "click PlayButton");
        Assert.Contains("text MessageText: You cannot play this gamemode in spectate only mode", Play.Show());
        Do("set SpectateOnlyToggle off", "click PlayButton");
        Assert.Contains("text MessageText: You have to place a player to play this gamemode", Play.Show());
        Do("set GamemodeDropdown Kill the king", "click PlayButton");
        Assert.Contains("text MessageText: You have to place a king in settings flyout to play this gamemode", Play.Show());
        Place("PlaceRedKingButton", new Vector3(150, 0, 170));
        Do("set GamemodeDropdown Kill both kings", "click PlayButton");
        Assert.Contains("text MessageText: You have to place a red king and a blue king in settings flyout to play this gamemode", Play.Show());
        // No failed check leaves the editor.
        Assert.Equal("scene CustomBattleEditor", Play.Show()[0]);

        Do("set GamemodeDropdown Reach the target");
        Place("PlaceTargetButton", new Vector3(150, 0, 200));
        Place("PlacePlayerButton", new Vector3(150, 0, 120));
        Place("Enemy_Swordsman", new Vector3(150, 0, 150));
        Do("click PlayButton");
        // With a target, a player and units placed, Play loads the runtime scene.
        Assert.Equal("scene CustomBattleRuntime", Play.Show()[0]);
        CustomBattleData data = CustomBattleEditorRuntimeData.currentBattleData;
        Assert.Equal(1, data.gamemodeIndex);
        // The runtime data carries mode 1 and the ids of the placed objects.
        Assert.Equal(new[] { -4, -2, -1, 1 }, data.objects.Select(o => o.id).OrderBy(i => i));
    }
}
