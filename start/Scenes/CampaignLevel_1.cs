using UnityEngine;

public static partial class Scenes
{
    /// <summary>Campaign level 1: the player, a red swordsman (the one key carrier), the wall's gate
    /// with its two doors and the TargetMarker behind it.</summary>
    static void CampaignLevel_1()
    {
        CampaignController campaign = CampaignLevel("CampaignLevel_1", false, new Vector3(0, 0, -8));
        // The gate in the wall frame (Prefabs/CampaignWallFrame, which the controller places at
        // the origin).
        GameObject wall = Ui.Obj("CampaignWall");
        campaign.campaignWall = wall;
        campaign.door1Animation = Door("Door1", wall.transform, -1);
        campaign.door2Animation = Door("Door2", wall.transform, 1);
    }

    static Animation Door(string name, Transform wall, float x)
    {
        Animation door = Ui.Obj<Animation>(name, wall);
        door.transform.localPosition = new Vector3(x, 0, 0);
        door.playAutomatically = false;
        door.wrapMode = WrapMode.ClampForever;
        door.clip = Resources.Load<AnimationClip>("Animations/" + name + "_Open");
        return door;
    }

    /// <summary>What every campaign level holds: the "TerrainPlane" ground, the environment
    /// generator for its grass and stones, the unit manager and time controller, the player with
    /// the HUD and pause menu, the red units at the given points; the player starts at z = -20
    /// facing +z (its forward is local -x), the TargetMarker stands at z = 15 behind the gate's
    /// place; the controller and its end panel (retry, next level, menu).</summary>
    static CampaignController CampaignLevel(string scene, bool lastLevel, params Vector3[] redUnits)
    {
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();
        Ground("TerrainPlane", 600);
        TimeController time = Ui.Obj<TimeController>("TimeController");
        UnitManager unitManager = Ui.Obj<UnitManager>("UnitManager");
        SpawnPlayer(new Vector3(0, 0, -20)).transform.rotation = Quaternion.Euler(0, 90, 0);
        PauseMenu pauseMenu = PauseHud();
        foreach (Vector3 p in redUnits)
            Object.Instantiate(Resources.Load<GameObject>("Units/Enemy_Swordsman"), p, Quaternion.identity);
        GameObject target = Object.Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker"), new Vector3(0, 0, 15), Quaternion.identity);
        target.name = "TargetMarker";

        CampaignEndGamePanel panel = EndPanel<CampaignEndGamePanel>(unitManager, time, pauseMenu);
        Transform menu = panel.backgroundPauseMenu.transform;
        LoadButton(menu, "EndRetryButton", "Retry", scene);
        panel.nextLevelButton = Ui.Button("NextLevelButton", menu, "Next Level");
        LoadButton(menu, "EndMenuButton", "Back to Menu", "MainMenu");
        panel.redWinColor = new Color(0.8f, 0.1f, 0.1f, 0.5f);
        panel.blueWinColor = new Color(0.1f, 0.2f, 0.8f, 0.5f);
        panel.goodColor = new Color(0.1f, 0.7f, 0.2f, 0.5f);

        CampaignController campaign = Ui.Obj<CampaignController>("CampaignController");
        campaign.endGamePanel = panel;
        campaign.environmentGenerator = EnvironmentGenerator();
        campaign.terrainType = CustomBattleData.CustomTerrainData.TerrainType.Grassland;
        campaign.lastLevel = lastLevel;
        return campaign;
    }
}
