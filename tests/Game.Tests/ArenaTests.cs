/*
 * Drives the GladiatorArena scene through Play's scene, command and display calls, and checks the
 * kill counter, the ambience, the score and highscore kept in PlayerPrefs, and enemy spawning.
 * Each test loads the scene first. Text and KillThePlayer are shared helpers: KillThePlayer deals
 * enough damage to the Character object and then runs two frames before the assertions read the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The gladiator arena: spawning, kills, the score and the highscore.</summary>
public class ArenaTests
{
    static string Text(string name)
    {
        // Returns the first shown line of the form "text Name: ...", or null when no such line is
        // shown, so callers compare the whole line.
        return Play.Show().FirstOrDefault(l => l.StartsWith("text " + name + ": "));
    }

    static void KillThePlayer()
    {
        GameObject.Find("Character").GetComponent<HealthComponent>().addDamage(1000);
        Play.Do("frames 2");
    }

    [Fact]
    public void KillsCountRaiseTheAmbienceAndTheDeathShowsTheNewHighscore()
    {
        Play.Scene("GladiatorArena");
        // Exactly one non-player unit is expected at the start; Single throws if there are none or
        // several.
        Unit enemy = Object.FindObjectsOfType<Unit>().Single(u => !u.isPlayer);
        // That enemy must stand within 0.1 of one of the arena's spawn points.
        Assert.Contains(Object.FindObjectOfType<Arena>().spawnPoints, p => Vector3.Distance(p.transform.position, enemy.transform.position) < 0.1f);
        // The clone is matched to its database entry by name, since Instantiate names a copy of
        // prefab X "X(Clone)"; that entry must be a red unit allowed in the arena.
        Assert.True(Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").getRedUnits().Single(e => enemy.name == e.prefab.name + "(Clone)").allowInArena);

        enemy.GetComponent<HealthComponent>().addDamage(1000);
        Play.Do("frames 3");
        Assert.Equal("text KillCountText: Kills: 1", Text("KillCountText"));
        GladiatorArenaAmbience ambience = Object.FindObjectOfType<GladiatorArenaAmbience>();
        Assert.True(ambience.mood > 0.19f && ambience.GetComponent<AudioSource>().volume > 0.29f);

        KillThePlayer();
        // The expected text holds tabs and the two characters backslash and n, not a line break.
        // With one kill and no earlier highscore, score and highscore are both 1.
        Assert.Equal("text ScoreText: Score:\t\t\t1\\nHighscore:\t1", Text("ScoreText"));
        Assert.Contains("text NewHighscoreText: New highscore!", Play.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("gladiatorArenaHighscore"));
        // Sixty frames after the death the cursor is expected to be unlocked and visible.
        Play.Do("frames 60");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void ALowerScoreLeavesTheHighscore()
    {
        Play.Scene("GladiatorArena");
        // The stored highscore is set to 5 after the scene loads and before the death, so the
        // death compares a score of 0 with it.
        PlayerPrefs.SetInt("gladiatorArenaHighscore", 5);
        KillThePlayer();
        Assert.Equal("text ScoreText: Score:\t\t\t0\\nHighscore:\t5", Text("ScoreText"));
        Assert.DoesNotContain("text NewHighscoreText: New highscore!", Play.Show());
        Assert.Equal(5, PlayerPrefs.GetInt("gladiatorArenaHighscore"));
    }

    [Fact]
    public void SpawnsNeverRepeatAPointAndStopAtFifteen()
    {
        Play.Scene("GladiatorArena");
        KillThePlayer();
        // The player's death comes first; continueTime is then called so the following frames run
        // with the TimeController continued.
        Object.FindObjectOfType<TimeController>().continueTime();
        GameObject[] spawnPoints = Object.FindObjectOfType<Arena>().spawnPoints;
        HashSet<AI> seen = new HashSet<AI>();
        List<int> points = new List<int>();
        // Each frame, every AI with followDistance 200 not seen before is recorded with the index
        // of the spawn point within 0.5 of it; FindIndex gives -1 when none is that close, which
        // the later check rejects.
        for (int i = 0; i < 3000; i++)
        {
            // Spawned units are the ones the arena sends across the whole arena.
            foreach (AI ai in Object.FindObjectsOfType<AI>())
                if (ai.followDistance == 200 && seen.Add(ai))
                    points.Add(System.Array.FindIndex(spawnPoints, p => Vector3.Distance(p.transform.position, ai.transform.position) < 0.5f));
            Play.Do("frames 1");
        }
        int red = Object.FindObjectsOfType<Unit>().Length;
        // The count takes every Unit in the scene, whatever its team, and may be 15 or 16.
        Assert.InRange(red, 15, 16);
        Play.Do("frames 300");
        // Three hundred more frames must add no unit, so spawning has stopped.
        Assert.Equal(red, Object.FindObjectsOfType<Unit>().Length);
        Assert.DoesNotContain(-1, points);
        // Neighbouring spawns must use different points: the sequence 2, 0, 2 passes, while 1, 1
        // fails.
        for (int i = 1; i < points.Count; i++) Assert.NotEqual(points[i - 1], points[i]);
    }
}
