/*
 * Checks that a rebound attack key survives a simulated restart through PlayerPrefs, and that a
 * velocity from Math3D.trajectoryVelocity carries a free Rigidbody to its target within 0.5 units.
 */
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

public class RulesTests
{
    [Fact]
    public void ControlsSavedAreReadBackOnTheNextStart()
    {
        Play.Scene("MainMenu");
        Controls.attackKey = KeyCode.K;
        Controls.saveControls();
        Assert.Equal((int)KeyCode.K, PlayerPrefs.GetInt("attackKey"));
        // Setting Mouse0 without saving shows that the restart reads K back from the stored
        // preference, not from the field.
        Controls.attackKey = KeyCode.Mouse0;
        Restart();
        Assert.Equal(KeyCode.K, Controls.attackKey);
        // Restoring defaults must also replace the stored K, so the next restart yields Mouse0
        // again.
        Controls.restoreDefaults();
        Restart();
        Assert.Equal(KeyCode.Mouse0, Controls.attackKey);
    }

    /// <summary>What the static constructor does when the class is first used after a restart.</summary>
    static void Restart()
    {
        // Invokes the non-public static setDefaults and then loadControls through reflection, in
        // that order; if either name is missing, GetMethod returns null and Invoke throws.
        foreach (string step in new[] { "setDefaults", "loadControls" })
            typeof(Controls).GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
    }

    [Fact]
    public void TrajectoryVelocityLandsOnTheTargetUnderGravity()
    {
        Play.Scene("MainMenu");
        Vector3 from = new Vector3(0, 1, 0), to = new Vector3(30, 4, 10);
        GameObject stone = new GameObject("Stone");
        stone.transform.position = from;
        Rigidbody body = stone.AddComponent<Rigidbody>();
        body.velocity = Math3D.trajectoryVelocity(from, to, 2f);
        // The 100 frames are counted as the 2 s flight time given to trajectoryVelocity.
        Engine.RunFrames(100); // 2 s
        Assert.True(Vector3.Distance(to, stone.transform.position) < 0.5f, stone.transform.position.ToString());
    }
}
