/*
 * Plays whole battles in the CustomBattleRuntime scene. Battle builds the battle data and prepares
 * it before the scene loads. StartBattle waits out the preparation and clicks Start, and
 * RunToResult steps frames until the end panel prints a result. The tests cover the versus, target
 * and king modes, the pause menu's buttons, and the random battle played when no data is set. Time
 * scale is read throughout: 0 while a battle prepares, is paused or has ended, and 1 while it
 * runs.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static CustomBattleData;

/// <summary>The battle runtime scene: battle data handed over as the editor's Play does, then played.</summary>
public class CustomBattleRuntimeTests
{
    /// <summary>Hands the battle to the runtime as CustomBattleEditor's Play does and loads the scene.</summary>
    static void Battle(int gamemode, bool spectateOnly, params CustomBattleObject[] objects)
    {
        // Grassland terrain without clouds, and a camera pose above the field looking down 45
        // degrees, the same for every battle here.
        CustomBattleData data = new CustomBattleData("test", "", DateTime.Now, spectateOnly, false, gamemode, objects,
            new CustomTerrainData(true, false, false, false, 7, CustomTerrainData.TerrainType.Grassland, false, false, CustomTerrainData.CloudAmount.None))
        {
            cameraPosition = new Vector3(150, 30, 120),
            cameraRotation = Quaternion.Euler(45, 0, 0),
        };
        // The data is prepared before Play.Scene loads the runtime, so the scene finds this battle
        // when it starts.
        CustomBattleEditorRuntimeData.prepareBattleData(data, CustomBattleEditor.getTroopDictionary(), Resources.Load<GameObject>("Prefabs/Character"),
            Resources.Load<GameObject>("Prefabs/TargetMarker"), null, Resources.Load<GameObject>("Units/Enemy_King"), Resources.Load<GameObject>("Units/Ally_King"));
        Play.Scene("CustomBattleRuntime");
    }

    /// <summary>
    /// Builds a battle object from a unit id, a ground position (y = 0) and a yaw in degrees about
    /// Y, with all four flags off.
    /// </summary>
    static CustomBattleObject At(int id, float x, float z, float yaw = 0)
    {
        return new CustomBattleObject(id, new SerializableVector3(x, 0, z), new SerializableVector3(0, yaw, 0), false, false, false, false);
    }

    /// <summary>Runs frames until the end panel shows a result (at most the given seconds); the result.</summary>
    static string RunToResult(int seconds)
    {
        // Each pass runs 50 frames, one second at a 0.02 s step, so seconds caps the wait. Null
        // comes back when no result appears, which the callers' Contains and Equal checks then
        // reject.
        for (int i = 0; i < seconds; i++)
        {
            Play.Do("frames 50");
            string result = Play.Show().FirstOrDefault(l => l.StartsWith("text ResultText: "));
            if (result != null) return result.Substring("text ResultText: ".Length);
        }
        return null;
    }

    static void StartBattle()
    {
        // These 120 frames let the preparation finish before the Start button is looked for.
        Play.Do("frames 120");
        Assert.Contains("button StartButton", Play.Show());
        Play.Do("click StartButton");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void VersusBattleRunsToTheTeamLeftAlive()
    {
        // Two id-1 units at z 160 face 90 degrees and two id-101 units at z 150 face -90. The
        // battle is spectated, so the units alone decide the winner.
        Battle(0, true, At(1, 148, 160, 90), At(1, 152, 160, 90), At(101, 148, 150, -90), At(101, 152, 150, -90));
        // Loading leaves time stopped behind the Preparing text until Start is clicked.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains(Play.Show(), l => l.StartsWith("text AsyncOperationText: <size=50><b>Preparing"));
        StartBattle();
        string result = RunToResult(60);
        Assert.Contains(result, new[] { "Red guys won!", "Blue guys won!" });
        // The loser's count must have reached zero: a red win needs BlueAmountText at 0, and a
        // blue win needs RedAmountText at 0.
        Assert.Contains(result == "Red guys won!" ? "text BlueAmountText: 0" : "text RedAmountText: 0", Play.Show());
        // Once the battle has ended, time stops again.
        Play.Do("frames 60");
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void ReachingTheTargetWinsAndThePlayersDeathLoses()
    {
        // Target mode with the target six units from the player; holding Vertical reaches it
        // within five seconds.
        Battle(1, false, At(-2, 150, 150, 90), At(-1, 150, 156));
        StartBattle();
        Play.Do("axis Vertical 1");
        Assert.Equal("You won!", RunToResult(5));

        // The same mode with the target 40 units off and an id-4 unit two units from the player
        // must end on one of the death messages.
        Battle(1, false, At(-2, 150, 150, 90), At(-1, 150, 190), At(4, 150, 152, -90));
        StartBattle();
        Assert.Contains(RunToResult(60), EndGamePanel.deathMessages);
    }

    [Fact]
    public void KingModesAreDecidedByTheKingsDeath()
    {
        // Two facing pairs stand around the centre object. Append makes new sequences, so this
        // array is reused unchanged for both battles.
        CustomBattleObject[] macemen = { At(103, 148, 153, -90), At(103, 152, 153, -90), At(103, 148, 147, 90), At(103, 152, 147, 90) };
        Battle(2, true, macemen.Append(At(-4, 150, 150)).ToArray());
        StartBattle();
        Assert.Equal("You won!", RunToResult(60));

        // Mode 3 adds an id-5 object 50 units away, and the same fight then ends as a Blue win.
        Battle(3, true, macemen.Append(At(-4, 150, 150)).Append(At(-5, 150, 200)).ToArray());
        StartBattle();
        Assert.Equal("Blue guys won!", RunToResult(60));
    }

    [Fact]
    public void PauseStopsTimeContinueRestoresItAndSpectateGivesUpThePlayer()
    {
        // A versus battle played rather than spectated, so the pause menu offers Spectate.
        Battle(0, false, At(-2, 150, 150, 90), At(1, 150, 190));
        StartBattle();
        Play.Do("tap Escape");
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("button ContinueButton", Play.Show());
        Play.Do("click ContinueButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("button ContinueButton", Play.Show());

        Play.Do("tap Escape");
        Play.Do("click SpectateButton");
        // Spectating gives the main camera a FlyCamera and removes the HUD and the player unit.
        Assert.NotNull(Camera.main.GetComponent<FlyCamera>());
        Assert.Null(GameObject.Find("HUD"));
        Assert.DoesNotContain(Play.Show(), l => l.StartsWith("unit Character(Clone) player"));

        Play.Do("tap Escape");
        // Retry reloads the battle; after 110 frames the player is back and the battle waits for
        // Start again.
        Play.Do("click RetryButton");
        Play.Do("frames 110");
        Assert.Contains(Play.Show(), l => l.StartsWith("unit Character(Clone) player"));
        Assert.Contains("button StartButton", Play.Show());

        Play.Do("click StartButton");
        Play.Do("tap Escape");
        Play.Do("click BackToMenuButton");
        // The first line of Show names the loaded scene.
        Assert.Equal("scene MainMenu", Play.Show()[0]);
    }

    [Fact]
    public void WithoutBattleDataARandomTargetBattleIsPlayedAndTheNextOneHasANewSeed()
    {
        // With no battle data, the runtime builds a random target battle from
        // lastRandomBattleSeed.
        CustomBattleEditorRuntimeData.currentBattleData = null;
        CustomBattleEditorRuntimeData.lastRandomBattleSeed = 47; // a small battle: ten enemies, no allies
        Play.Scene("CustomBattleRuntime");
        Play.Do("frames 150");
        string[] screen = Play.Show();
        Assert.Contains("button StartButton", screen);
        Assert.Contains(screen, l => l.StartsWith("unit Character(Clone) player"));
        Assert.Contains(screen, l => l.StartsWith("unit Enemy_"));
        Assert.NotNull(GameObject.Find("TargetMarker(Clone)"));

        Play.Do("click StartButton");
        Play.Do("tap Escape");
        Play.Do("click SpectateButton");
        // Once the player spectates, this battle ends on a death message within two seconds.
        Assert.Contains(RunToResult(2), EndGamePanel.deathMessages);
        Assert.Contains("text EditorButtonText: Next Random Battle", Play.Show());
        // The end panel's editor button loads a fresh runtime scene with a seed other than 47 and
        // -1, again with a target.
        Play.Do("click EditorButton");
        Play.Do("frames 3");
        Assert.Equal("scene CustomBattleRuntime", Play.Show()[0]);
        Assert.NotEqual(47, CustomBattleEditorRuntimeData.lastRandomBattleSeed);
        Assert.NotEqual(-1, CustomBattleEditorRuntimeData.lastRandomBattleSeed);
        Assert.NotNull(GameObject.Find("TargetMarker(Clone)"));
    }
}
