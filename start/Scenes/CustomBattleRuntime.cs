using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The battle scene of the custom battle editor: CustomBattleStartCanvas spawns the battle data
    /// (or a random battle) behind its preparing panel; the unit manager, the HUD with its pause
    /// menu, the state panel with both counts and the end panel play it out.
    /// </summary>
    static void CustomBattleRuntime()
    {
        Camera camera = Ui.MainCamera(new Vector3(150, 50, 0), new Vector3(45, 0, 0));
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();

        RandomEnvironmentGenerator environment = EnvironmentGenerator();
        TimeController time = Ui.Obj<TimeController>("TimeController");
        HighPerformanceUnitManager unitManager = Ui.Obj<HighPerformanceUnitManager>("UnitManager");

        PauseMenu pauseMenu = PauseHud();
        pauseMenu.spectateButton = Ui.Button("SpectateButton", pauseMenu.backGroundPanel.transform, "Spectate");
        pauseMenu.SpectateHUDPrefab = Resources.Load<GameObject>("UI/SpectateHUD");

        Transform statePanel = Ui.Canvas("GameStatePanel");
        GameStatePanel state = statePanel.gameObject.AddComponent<GameStatePanel>();
        state.blueAmountText = Ui.Text("BlueAmountText", statePanel);
        state.redAmountText = Ui.Text("RedAmountText", statePanel);

        // Built before the start canvas: its Start adds the editor listener, which a random battle
        // then replaces.
        EndGamePanel endGamePanel = EndPanel<EndGamePanel>(unitManager, time, pauseMenu);
        Transform endMenu = endGamePanel.backgroundPauseMenu.transform;
        endGamePanel.customBattleEditorButton = Ui.Button("EditorButton", endMenu, "Back to Editor");
        LoadButton(endMenu, "EndRetryButton", "Retry", "CustomBattleRuntime");
        LoadButton(endMenu, "EndMenuButton", "Back to Menu", "MainMenu");
        endGamePanel.redWinColor = new Color(0.8f, 0.1f, 0.1f, 0.5f);
        endGamePanel.blueWinColor = new Color(0.1f, 0.2f, 0.8f, 0.5f);
        endGamePanel.goodColor = new Color(0.1f, 0.7f, 0.2f, 0.5f);

        Transform startCanvas = Ui.Canvas("CustomBattleStartCanvas");
        CustomBattleStartCanvas start = startCanvas.gameObject.AddComponent<CustomBattleStartCanvas>();
        start.environmentGenerator = environment;
        start.timeController = time;
        start.pauseMenu = pauseMenu;
        start.endGamePanel = endGamePanel;
        start.sceneCamera = camera;
        start.unitManager = unitManager;
        start.startButton = Ui.Button("StartButton", startCanvas, "Start Battle");
        start.asyncOperationPanel = Ui.Image("AsyncOperationPanel", startCanvas).gameObject;
        Ui.Text("AsyncOperationText", start.asyncOperationPanel.transform);
    }

    /// <summary>The player's HUD on the object named "HUD": crosshairs, notices, reload and health bars.</summary>
    static void Hud(Transform parent)
    {
        HUD hud = parent.gameObject.AddComponent<HUD>();
        hud.crosshair = Ui.Image("Crosshair", parent);
        hud.crosshairDefaultColor = Color.white;
        hud.crosshairAimColor = Color.red;
        hud.pickUpNotice = Ui.Image("PickUpNotice", parent);
        hud.pickUpText = Ui.Text("PickUpText", hud.pickUpNotice.transform);
        hud.pickUpShieldNotice = Ui.Image("PickUpShieldNotice", parent);
        hud.pickUpShieldText = Ui.Text("PickUpShieldText", hud.pickUpShieldNotice.transform);
        hud.bowCrosshair = Ui.Image("BowCrosshair", parent);
        hud.keyNotice = Ui.Text("KeyNotice", parent, "Key").gameObject;
        hud.reloadBackground = Ui.Rect("ReloadBackground", parent);
        hud.reloadProgress = Ui.Image("ReloadProgress", hud.reloadBackground.transform);
        hud.siegeNoticeBackground = Ui.Rect("SiegeNotice", parent);
        hud.siegeNoticeText = Ui.Text("SiegeNoticeText", hud.siegeNoticeBackground.transform);
        hud.animalNoticeBackground = Ui.Rect("AnimalNotice", parent);
        hud.animalNoticeText = Ui.Text("AnimalNoticeText", hud.animalNoticeBackground.transform);
        hud.healthProgress = Ui.Image("HealthBar", parent);
        hud.animalHealthProgress = Ui.Image("AnimalHealthBar", Ui.Rect("AnimalHealth", parent).transform);
    }

    /// <summary>The end panel ("EndGamePanel") with its background, result text and the menu its
    /// buttons go in (backgroundPauseMenu); the caller adds the buttons in the order it needs.</summary>
    static T EndPanel<T>(UnitManager unitManager, TimeController time, PauseMenu pauseMenu) where T : EndGamePanel
    {
        Transform end = Ui.Canvas("EndGamePanel");
        T panel = end.gameObject.AddComponent<T>();
        panel.unitManager = unitManager;
        panel.timeController = time;
        panel.pauseMenu = pauseMenu;
        panel.background = Ui.Image("EndBackground", end);
        panel.resultText = Ui.Text("ResultText", panel.background.transform);
        panel.backgroundPauseMenu = Ui.Image("EndMenu", end);
        return panel;
    }
}
