/*
 * Builds the campaign map scene. The main camera gets a CampaignLevelSelectionCamera bounded by x
 * = 0 and x = 6, which are the x positions of the two level nodes that LevelNode places 6 units
 * apart. Each node carries its level text and the weapon and shield prefabs found by name in the
 * WeaponDatabase. A CampaignLevelSelection gets the three lock-state materials and the preview
 * screen, whose parts start hidden.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The campaign map: a node per level along x (its banner, child 0, carries the
    /// renderer the lock state colours, the cloth and the collider a click hits), the camera that
    /// scrolls between them, and the preview screen (hidden but for its back button).</summary>
    static void CampaignLevelSelection()
    {
        Camera camera = Ui.MainCamera(new Vector3(0, 1.5f, -10), Vector3.zero);
        CampaignLevelSelectionCamera scroll = camera.gameObject.AddComponent<CampaignLevelSelectionCamera>();
        // minPos is the camera's starting position.
        scroll.minPos = new Vector3(0, 1.5f, -10);
        scroll.maxPos = new Vector3(6, 1.5f, -10);
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();

        WeaponDatabase weapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase");
        // First throws if the database has no weapon or shield of that name; level 2 gets a Spear
        // and no shield.
        LevelNode(0, "The Gate", "Take the key from its carrier, open the gate in the wall and reach the target behind it.",
            weapons.weapons.First(w => w.name == "Sword").prefab, weapons.shields.First(s => s.name == "Shield1").prefab);
        LevelNode(1, "The Last Stand", "Fight your way through the enemy lines to the target.",
            weapons.weapons.First(w => w.name == "Spear").prefab, null);

        Transform canvas = Ui.Canvas();
        CampaignLevelSelection selection = Ui.Obj<CampaignLevelSelection>("CampaignLevelSelection");
        selection.lockedMaterial = Resources.Load<Material>("Materials/Campaign/LockedLevel");
        selection.unlockedMaterial = Resources.Load<Material>("Materials/Campaign/UnlockedLevel");
        selection.currentMaterial = Resources.Load<Material>("Materials/Campaign/CurrentLevel");

        CampaignLevelPreviewScreen preview = Ui.Rect<CampaignLevelPreviewScreen>("PreviewScreen", canvas);
        selection.previewScreen = preview;
        preview.chapterText = Ui.Text("ChapterText", preview.transform);
        preview.levelNameText = Ui.Text("LevelNameText", preview.transform);
        preview.levelDescriptionText = Ui.Text("LevelDescriptionText", preview.transform);
        preview.playButton = Ui.Button("PlayButton", preview.transform, "Play");
        Ui.Button("ClosePreviewButton", preview.transform, "Close").onClick.AddListener(preview.Hide);
        // Hides every child made so far, the close button included; the back button is made after
        // the loop, so it alone stays active.
        for (int i = 0; i < preview.transform.childCount; i++) preview.transform.GetChild(i).gameObject.SetActive(false);
        preview.backToMenuButton = LoadButton(preview.transform, "BackToMenuButton", "Back to Menu", "MainMenu").GetComponent<Button>();
    }

    static void LevelNode(int index, string name, string description, GameObject weapon, GameObject shield)
    {
        CampaignLevelNode node = Ui.Obj<CampaignLevelNode>("CampaignLevel_" + (index + 1) + "Node");
        // Index 0 gives x = 0 and the object CampaignLevel_1Node, index 1 gives x = 6 and
        // CampaignLevel_2Node, the same numbering as the scenes CampaignLevel_1 and
        // CampaignLevel_2.
        node.transform.position = new Vector3(6 * index, 1.5f, 0);
        node.levelIndex = index;
        node.levelName = name;
        node.levelDescription = description;
        node.weaponPrefab = weapon;
        node.shieldPrefab = shield;
        GameObject banner = Ui.Obj("Banner", node.transform);
        banner.AddComponent<SkinnedMeshRenderer>();
        banner.AddComponent<Cloth>();
        banner.AddComponent<BoxCollider>().size = new Vector3(2, 3, 0.2f);
    }
}
