/*
 * Builds the custom battle editor scene and wires the CustomBattleEditor to everything it uses.
 * The camera, light, event system and one environment generator come first, and that generator is
 * handed to both the RandomBattleGenerator and the editor. Then a single canvas receives every
 * panel, button, list and text the editor's fields point at. Each helper builds a named UI subtree
 * and returns the component the editor stores; the names it gives are the ones the UI components
 * and the start program's click and set commands look up.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The battle editor: the CustomBattleEditor with every inspector reference it looks up — the
    /// environment and battle generators, the settings, troop and object lists, the equipment and
    /// unit behaviour panels, the file browser, the message and tooltip panels — and the fly camera
    /// over the terrain it builds. Unit types, objects, weapons and the player come from Resources.
    /// </summary>
    static void CustomBattleEditor()
    {
        // Looks down on the middle of the terrain (0..297 on x and z): the screen centre is (150, 0, 150).
        Camera camera = Ui.MainCamera(new Vector3(150, 100, 50), new Vector3(45, 0, 0));
        // FlyCamera is added to the main camera object itself, not to a separate object.
        camera.gameObject.AddComponent<FlyCamera>();
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();

        // One generator instance goes to both the battle generator and the editor, so both hold a
        // reference to the same terrain builder.
        RandomEnvironmentGenerator environment = EnvironmentGenerator();
        RandomBattleGenerator battleGenerator = Ui.Obj<RandomBattleGenerator>("RandomBattleGenerator");
        battleGenerator.environmentGenerator = environment;

        CustomBattleEditor editor = Ui.Obj<CustomBattleEditor>("CustomBattleEditor");
        editor.environmentGenerator = environment;
        editor.battleGenerator = battleGenerator;
        // Every prefab and material below is loaded by Resources path; a path with no asset leaves
        // its field null here instead of failing.
        editor.playerPrefab = Resources.Load<GameObject>("Prefabs/Character");
        editor.targetMarkerPrefab = Resources.Load<GameObject>("Prefabs/TargetMarker");
        editor.kingPrefab = Resources.Load<GameObject>("Units/Enemy_King");
        editor.blueKingPrefab = Resources.Load<GameObject>("Units/Ally_King");
        editor.unitRangeCircle = Resources.Load<GameObject>("Prefabs/UnitRangeCircle");
        editor.highlightedObjectMaterial = Resources.Load<Material>("Materials/Editor/HighlightedObject");
        editor.blueUnitRangeCircle = Resources.Load<Material>("Materials/Editor/BlueUnitRangeCircle");
        editor.redUnitRangeCircle = Resources.Load<Material>("Materials/Editor/RedUnitRangeCircle");
        editor.highlightedRedMaterial = Resources.Load<Material>("Materials/Editor/HighlightedRed");
        editor.highlightedBlueMaterial = Resources.Load<Material>("Materials/Editor/HighlightedBlue");
        editor.defaultEnemyMaterial = Resources.Load<Material>("Materials/Editor/DefaultEnemy");
        editor.defaultAlliedMaterial = Resources.Load<Material>("Materials/Editor/DefaultAllied");

        Transform canvas = Ui.Canvas();

        // The equipment panel comes first: its switch options are named LeftSideOption /
        // MiddleSideOption / RightSideOption (UI_SwitchThree finds them so), and while it is open a
        // click on one of those names reaches it before the unit type switch's options of the same name.
        editor.equipmentPanel = EquipmentPanel(canvas);
        editor.equipmentButton = Ui.Button("EquipmentButton", canvas, "Equipment");

        // File and battle buttons.
        editor.loadButton = Ui.Button("LoadButton", canvas, "Load");
        editor.saveButton = Ui.Button("SaveButton", canvas, "Save");
        editor.saveAsButton = Ui.Button("SaveAsButton", canvas, "Save As");
        editor.playButton = Ui.Button("PlayButton", canvas, "Play");
        // The editor's revert field is the button named UndoButton, which is the name a click
        // command must use.
        editor.revertButton = Ui.Button("UndoButton", canvas, "Undo");
        editor.randomBattleButton = Ui.Button("RandomBattleButton", canvas, "Random Battle");
        editor.helpButton = Ui.Button("HelpButton", canvas, "Help");
        editor.helpPanel = Ui.Rect("HelpPanel", canvas);
        Ui.Text("HelpText", editor.helpPanel.transform, "Pick a unit or object and click on the terrain to place it. Drag over units to select them.");

        // Settings.
        Transform settings = Ui.Rect("SettingsPanel", canvas).transform;
        // Options are the TerrainType names from Enum.GetNames, which lists them ordered by their
        // values, so option i is the i-th value in that order.
        editor.terrainTypeDropdown = Ui.Dropdown("TerrainTypeDropdown", settings, System.Enum.GetNames(typeof(CustomBattleData.CustomTerrainData.TerrainType)));
        // Flat terrain, grass, rocks and trees start switched on; weather and night start off, as
        // do spectate-only and teamkill below.
        editor.flatTerrainToggle = Ui.Toggle("FlatTerrainToggle", settings, true);
        editor.grassToggle = Ui.Toggle("GrassToggle", settings, true);
        editor.rocksToggle = Ui.Toggle("RocksToggle", settings, true);
        editor.treesToggle = Ui.Toggle("TreesToggle", settings, true);
        editor.weatherToggle = Ui.Toggle("WeatherToggle", settings, false);
        editor.nightToggle = Ui.Toggle("NightToggle", settings, false);
        editor.cloudsAmountDropdown = Ui.Dropdown("CloudsAmountDropdown", settings);
        // EnumDropdown receives the enum as its full type name and the starting choice as the name
        // string "Middle", not as typed values; the dropdown itself is created with no options
        // here.
        EnumDropdown clouds = editor.cloudsAmountDropdown.gameObject.AddComponent<EnumDropdown>();
        clouds.targetEnum = typeof(CustomBattleData.CustomTerrainData.CloudAmount).FullName;
        clouds.startValue = CustomBattleData.CustomTerrainData.CloudAmount.Middle.ToString();
        editor.newTerrainSeedButton = Ui.Button("NewTerrainSeedButton", settings, "New Seed");
        editor.spectateOnlyToggle = Ui.Toggle("SpectateOnlyToggle", settings, false);
        editor.teamkillEnabledToggle = Ui.Toggle("TeamkillToggle", settings, false);
        // Indices as EndGamePanel.GAMEMODE: 0 versus, 1 reach the target, 2 kill the king, 3 kill both kings.
        editor.gamemodeDropdown = Ui.Dropdown("GamemodeDropdown", settings, "Versus", "Reach the target", "Kill the king", "Kill both kings");
        editor.placePlayerButton = Ui.Button("PlacePlayerButton", settings, "Player");
        editor.placeTargetObjectButton = Ui.Button("PlaceTargetButton", settings, "Target");
        editor.placeKingButton = Ui.Button("PlaceRedKingButton", settings, "Red King");
        editor.placeBlueKingButton = Ui.Button("PlaceBlueKingButton", settings, "Blue King");

        // Objects: one ObjectSelectionImage slot per object of the database; the editor fills them.
        editor.objectFilterDropdown = Ui.Dropdown("ObjectFilterDropdown", canvas, "All", "Wood", "Stone", "Traps");
        editor.objectsScrollView = ScrollView("ObjectsScrollView", canvas);
        ObjectDatabase objects = Resources.Load<ObjectDatabase>("CustomAssets/ObjectDatabase");
        // Each slot is named after its database entry and gets an Image, an ObjectSelectionImage
        // and a TextTooltip; there is one slot per entry, in database order.
        foreach (ObjectDatabase.CustomObject o in objects.objects)
        {
            GameObject slot = Ui.Rect(o.name, editor.objectsScrollView.content);
            slot.AddComponent<Image>();
            slot.AddComponent<ObjectSelectionImage>();
            slot.AddComponent<TextTooltip>();
        }

        // Troops: the unit type switch (left = enemies, right = allies), one TroopSelectionImage slot
        // per red and per blue unit type (named after the unit the editor puts there first, in id
        // order), the formation shapes, amount and spacing.
        editor.unitTypeSwitch = Switch(canvas);
        editor.unitFilterDropdown = Ui.Dropdown("UnitFilterDropdown", canvas, "All", "Melee", "Ranged", "Siege", "Horse", "Elephant", "Armored", "Santa");
        editor.unitSearchInputField = Ui.Input("UnitSearchInput", canvas);
        EnemyDatabase units = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase");
        // Red units go to the enemy list and blue units to the ally list, the same sides as the
        // switch's left Enemies and right Allies options.
        editor.enemyScrollView = TroopList("EnemyScrollView", canvas, units.getRedUnits());
        editor.allyScrollView = TroopList("AllyScrollView", canvas, units.getBlueUnits());
        Transform shapes = Ui.Rect("PlacementShapes", canvas).transform;
        // GapLine is left out: setPreviewPosition has no layout for it (its units would stay where
        // they were spawned).
        foreach (CustomBattleEditor.PlacementShape shape in System.Enum.GetValues(typeof(CustomBattleEditor.PlacementShape)))
        {
            // The global:: prefix is needed in this expression: inside Scenes the bare name
            // CustomBattleEditor resolves to the scene-builder method, while the foreach's type
            // declaration resolves it as the type.
            if (shape == global::CustomBattleEditor.PlacementShape.GapLine) continue;
            // Shape names that already end in Shape are used as they are and any other value X is
            // named XShape, so every option object ends in Shape; each gets an Image and a
            // PlacementShapeSprite holding its shape.
            GameObject s = Ui.Rect(shape.ToString().EndsWith("Shape") ? shape.ToString() : shape + "Shape", shapes);
            s.AddComponent<Image>();
            s.AddComponent<PlacementShapeSprite>().shape = shape;
        }
        editor.troopAmountSlider = Ui.Slider("TroopAmountSlider", canvas, 1, 100, 1, true);
        editor.troopDistanceSlider = Ui.Slider("TroopDistanceSlider", canvas, 0, 10, 1);

        // Counts.
        editor.redUnitsText = Ui.Text("RedUnitsText", canvas);
        editor.blueUnitsText = Ui.Text("BlueUnitsText", canvas);

        // Selection: the drag rectangle image, the selection panel and the unit behaviour panel.
        editor.selectionImageRect = Ui.Image("SelectionRect", canvas).GetComponent<RectTransform>();
        // The delete, swap and two rotate buttons are children of SelectionPanel, so activating or
        // deactivating that panel shows or hides all four with it.
        editor.selectionPanel = Ui.Rect("SelectionPanel", canvas);
        editor.deleteUnitsButton = Ui.Button("DeleteUnitsButton", editor.selectionPanel.transform, "Delete");
        editor.swapFactionButton = Ui.Button("SwapFactionButton", editor.selectionPanel.transform, "Swap Faction");
        editor.rotate90DegreesButton = Ui.Button("Rotate90Button", editor.selectionPanel.transform, "Rotate 90°");
        editor.rotate45DegreesButton = Ui.Button("Rotate45Button", editor.selectionPanel.transform, "Rotate 45°");
        editor.unitBehaviourPanel = UnitBehaviourPanel(canvas);

        // Panels: back to menu (Escape), loading, async operation (its Text shows what runs).
        editor.backToMenuPanel = Ui.Rect("BackToMenuPanel", canvas);
        // The panel's only control is a button that loads MainMenu through LoadButton.
        LoadButton(editor.backToMenuPanel.transform, "BackToMenuButton", "Back to menu", "MainMenu");
        editor.loadingScreenPanel = Ui.Rect("LoadingScreenPanel", canvas);
        editor.loadingScreenProgressbar = Ui.Image("LoadingProgressbar", editor.loadingScreenPanel.transform);
        editor.asyncOperationPanel = Ui.Rect("AsyncOperationPanel", canvas);
        editor.asyncOperationPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -31.5f);
        Ui.Text("AsyncOperationText", editor.asyncOperationPanel.transform);

        editor.fileBrowser = FileBrowser(canvas);

        // The MessageSystem object is a child of the canvas, but its message panel is made
        // directly on the canvas as a sibling, not under the MessageSystem object.
        MessageSystem messages = Ui.Obj<MessageSystem>("MessageSystem", canvas);
        messages.messagePanel = Ui.Rect("MessagePanel", canvas);
        messages.messageText = Ui.Text("MessageText", messages.messagePanel.transform);
        editor.messageSystem = messages;

        // The tooltip follows the same layout: its panel and text sit beside the Tooltip object,
        // not inside it.
        Tooltip tooltip = Ui.Obj<Tooltip>("Tooltip", canvas);
        tooltip.tooltipPanel = Ui.Rect("TooltipPanel", canvas);
        tooltip.tooltipText = Ui.Text("TooltipText", tooltip.tooltipPanel.transform);
    }

    /// <summary>The terrain builder with its materials, environment objects and sets (Resources).</summary>
    static RandomEnvironmentGenerator EnvironmentGenerator()
    {
        // Instantiate names the copy after the prefab with a (Clone) suffix, so the name is reset;
        // the component comes from the root object, and the campaign levels build their generator
        // through this same method.
        GameObject g = Object.Instantiate(Resources.Load<GameObject>("Environment/EnvironmentGenerator"));
        g.name = "EnvironmentGenerator";
        return g.GetComponent<RandomEnvironmentGenerator>();
    }

    static ScrollRect ScrollView(string name, Transform parent)
    {
        // The content RectTransform is a child named after the view plus Content; slots are added
        // under it, not under the view itself.
        ScrollRect view = Ui.Rect<ScrollRect>(name, parent);
        view.content = Ui.Rect(name + "Content", view.transform).GetComponent<RectTransform>();
        return view;
    }

    static GameObject TroopList(string name, Transform parent, EnemyDatabase.EnemyDatabaseEnemy[] units)
    {
        ScrollRect view = ScrollView(name, parent);
        // Slots follow ascending id rather than database order, and each is named after its unit's
        // prefab, so list order and names do not depend on how the asset array is sorted.
        foreach (EnemyDatabase.EnemyDatabaseEnemy u in units.OrderBy(n => n.id))
        {
            GameObject slot = Ui.Rect(u.prefab.name, view.content);
            slot.AddComponent<Image>();
            slot.AddComponent<TroopSelectionImage>();
            slot.AddComponent<TextTooltip>();
        }
        return view.gameObject;
    }

    /// <summary>The two-option unit type switch: a click on it flips between enemies and allies.</summary>
    static UI_Switch Switch(Transform parent)
    {
        // Both option images are made before UI_Switch is added, so they already exist when the
        // component is attached; LeftSideOption holds the Enemies label and RightSideOption the
        // Allies label.
        GameObject go = Ui.Rect("UnitTypeSwitch", parent);
        Ui.Text("EnemiesLabel", Ui.Image("LeftSideOption", go.transform).transform, "Enemies");
        Ui.Text("AlliesLabel", Ui.Image("RightSideOption", go.transform).transform, "Allies");
        return go.AddComponent<UI_Switch>();
    }

    static EquipmentPanel EquipmentPanel(Transform parent)
    {
        GameObject go = Ui.Rect("EquipmentPanel", parent);
        Transform t = go.transform;

        GameObject switchObject = Ui.Rect("WeaponTypeSwitch", t);
        foreach (string[] option in new[] { new[] { "LeftSideOption", "Melee" }, new[] { "MiddleSideOption", "Ranged" }, new[] { "RightSideOption", "Siege" } })
        {
            Image image = Ui.Image(option[0], switchObject.transform);
            image.gameObject.AddComponent<UI_SwitchThreeItem>();
            Ui.Text(option[1] + "Label", image.transform, option[1]);
        }
        // UI_SwitchThree is added only after its three items exist under WeaponTypeSwitch, made in
        // left, middle, right order for Melee, Ranged and Siege.
        UI_SwitchThree weaponType = switchObject.AddComponent<UI_SwitchThree>();

        EquipmentPanel panel = go.AddComponent<EquipmentPanel>();
        panel.uiSwitch = weaponType;
        panel.weaponImage = Ui.Image("WeaponImage", t);
        panel.weaponText = Ui.Text("WeaponText", t);
        // The up buttons are labelled > and the down buttons <, for both weapon and shield.
        panel.wUpButton = Ui.Button("WeaponUpButton", t, ">");
        panel.wDownButton = Ui.Button("WeaponDownButton", t, "<");
        panel.shieldImage = Ui.Image("ShieldImage", t);
        panel.shieldText = Ui.Text("ShieldText", t);
        panel.sUpButton = Ui.Button("ShieldUpButton", t, ">");
        panel.sDownButton = Ui.Button("ShieldDownButton", t, "<");
        panel.helmetToggle = Ui.Toggle("HelmetToggle", t);
        panel.chestPlateToggle = Ui.Toggle("ChestPlateToggle", t);
        panel.heavyChestPlateToggle = Ui.Toggle("HeavyChestPlateToggle", t);
        panel.armPlateToggle = Ui.Toggle("ArmPlateToggle", t);
        panel.legPlateToggle = Ui.Toggle("LegPlateToggle", t);
        panel.useHorseToggle = Ui.Toggle("HorseToggle", t);
        panel.armoredHorseToggle = Ui.Toggle("ArmoredHorseToggle", t);
        panel.useElephantToggle = Ui.Toggle("ElephantToggle", t);
        panel.warningText = Ui.Text("EquipmentWarningText", t, "Warning: melee weapon on a mount");
        // The close button calls the panel's close method directly, wired here rather than by the
        // panel.
        Ui.Button("EquipmentCloseButton", t, "Close").onClick.AddListener(panel.close);
        return panel;
    }

    static UnitBehaviourPanel UnitBehaviourPanel(Transform parent)
    {
        GameObject go = Ui.Rect("UnitBehaviourPanel", parent);
        Transform t = go.transform;
        UnitBehaviourPanel panel = go.AddComponent<UnitBehaviourPanel>();
        // Only the default behaviour toggle starts on; guard mode and all four range toggles start
        // off.
        panel.defaultBehaviourToggle = Ui.Toggle("DefaultBehaviourToggle", t, true);
        panel.guardModeToggle = Ui.Toggle("GuardModeToggle", t);
        panel.defaultRangeToggle = Ui.Toggle("DefaultRangeToggle", t);
        panel.doubleRangeToggle = Ui.Toggle("DoubleRangeToggle", t);
        panel.halfRangeToggle = Ui.Toggle("HalfRangeToggle", t);
        panel.quarterRangeToggle = Ui.Toggle("QuarterRangeToggle", t);
        panel.errorText = Ui.Text("BehaviourErrorText", t, "The selected units have different settings");
        return panel;
    }

    /// <summary>
    /// The title, file list, name field, confirm and cancel buttons and info text are all children
    /// of one FileBrowser object that also carries the UI_FileBrowser component.
    /// </summary>
    static UI_FileBrowser FileBrowser(Transform parent)
    {
        GameObject go = Ui.Rect("FileBrowser", parent);
        Transform t = go.transform;
        UI_FileBrowser browser = go.AddComponent<UI_FileBrowser>();
        browser.titleText = Ui.Text("FileBrowserTitle", t);
        browser.fileDropdown = Ui.Dropdown("FileDropdown", t);
        browser.fileNameInputField = Ui.Input("FileNameInput", t);
        browser.confirmButton = Ui.Button("FileConfirmButton", t, "OK");
        browser.cancelButton = Ui.Button("FileCancelButton", t, "Cancel");
        browser.infoText = Ui.Text("FileBrowserInfo", t);
        return browser;
    }
}
