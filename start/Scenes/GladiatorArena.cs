using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The arena: the player with a sword in the middle, the Arena spawning red units at
    /// its spawn points (no fans, flags or confetti: their point meshes are empty), the unit
    /// manager, the crowd ambience, the HUD with its pause menu and the arena screen (kills,
    /// score, highscore).</summary>
    static void GladiatorArena()
    {
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();
        Ground("ArenaGround", 100);
        TimeController time = Ui.Obj<TimeController>("TimeController");
        CursorController cursor = Ui.Obj<CursorController>("CursorController");
        Ui.Obj<UnitManager>("UnitManager");
        GameObject player = SpawnPlayer(Vector3.zero);
        // The gladiator fights with a sword (the screen takes any shield away).
        WeaponDatabase weapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase");
        GameObject sword = Object.Instantiate(weapons.weapons.First(w => w.name == "Sword").prefab);
        player.GetComponent<CharacterMovementController>().pickupWeapon(sword.GetComponent<Weapon>());
        PauseHud();

        Arena arena = Ui.Obj<Arena>("Arena");
        arena.possibleUnitPointsMeshFilter = Ui.Obj<MeshFilter>("FanPoints", arena.transform);
        arena.possibleUnitPointsMeshFilter.mesh = new Mesh();
        arena.possibleFlagPointsMeshFilter = Ui.Obj<MeshFilter>("FlagPoints", arena.transform);
        arena.possibleFlagPointsMeshFilter.mesh = new Mesh();
        arena.confettiAmount = 0;
        arena.spawnPoints = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            arena.spawnPoints[i] = Ui.Obj("SpawnPoint" + (i + 1), arena.transform);
            arena.spawnPoints[i].transform.position = Quaternion.Euler(0, 90 * i, 0) * new Vector3(20, 0, 0);
        }

        GladiatorArenaAmbience ambience = Ui.Obj<GladiatorArenaAmbience>("ArenaAmbience");
        AudioSource crowd = ambience.GetComponent<AudioSource>();
        crowd.clip = Resources.Load<AudioClip>("Sounds/ArenaCrowd");
        crowd.loop = true;
        crowd.Play();

        Transform canvas = Ui.Canvas("ArenaScreen");
        GladiatorArenaScreen screen = canvas.gameObject.AddComponent<GladiatorArenaScreen>();
        screen.player = player;
        screen.timeController = time;
        screen.cursorController = cursor;
        screen.killCountText = Ui.Text("KillCountText", canvas);
        screen.backgroundImage = Ui.Image("ScoreBackground", canvas);
        screen.scoreText = Ui.Text("ScoreText", screen.backgroundImage.transform);
        screen.newHighscoreImage = Ui.Image("NewHighscoreImage", canvas);
        Ui.Text("NewHighscoreText", screen.newHighscoreImage.transform, "New highscore!");
        screen.dedicatedPauseMenu = Ui.Image("ArenaMenu", canvas);
        LoadButton(screen.dedicatedPauseMenu.transform, "EndRetryButton", "Retry", "GladiatorArena");
        LoadButton(screen.dedicatedPauseMenu.transform, "EndMenuButton", "Back to Menu", "MainMenu");
        screen.badColor = new Color(0.8f, 0.1f, 0.1f, 0.5f);
        screen.goodColor = new Color(0.1f, 0.7f, 0.2f, 0.5f);
    }

    /// <summary>A flat ground of size × size at height 0 on layer TerrainPlane (a box collider).</summary>
    static GameObject Ground(string name, float size)
    {
        GameObject ground = Ui.Obj(name);
        ground.layer = LayerMask.NameToLayer("TerrainPlane");
        ground.AddComponent<MeshFilter>().mesh = new Mesh();
        ground.AddComponent<MeshRenderer>();
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(size, 1, size);
        box.center = new Vector3(0, -0.5f, 0);
        return ground;
    }

    /// <summary>The player (Prefabs/Character, bringing its camera) at a point.</summary>
    static GameObject SpawnPlayer(Vector3 position)
    {
        GameObject player = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Character"), position, Quaternion.identity);
        player.name = "Character";
        return player;
    }

    /// <summary>The player's HUD on the object "HUD", carrying the pause menu (no spectating here);
    /// its first child is the menu's backdrop.</summary>
    static PauseMenu PauseHud()
    {
        Transform hud = Ui.Canvas("HUD");
        PauseMenu pauseMenu = hud.gameObject.AddComponent<PauseMenu>();
        Transform panel = Ui.Image("PauseMenuPanel", hud).transform;
        pauseMenu.backGroundPanel = panel.GetComponent<Image>();
        pauseMenu.continueButton = Ui.Button("ContinueButton", panel, "Continue");
        pauseMenu.retryButton = Ui.Button("RetryButton", panel, "Retry");
        pauseMenu.backToMenuButton = Ui.Button("BackToMenuButton", panel, "Back to Menu");
        Hud(hud);
        return pauseMenu;
    }
}
