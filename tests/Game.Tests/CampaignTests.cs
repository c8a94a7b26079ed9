/*
 * Plays the campaign scenes as a player would and checks several things: level locking in the
 * selection, the preview of a clicked level, the key and gate of level 1, the end panel after a
 * win or a death, and the progress kept in PlayerPrefs under "CLI". Each test starts with
 * FreshStart, which resets the statics the campaign carries between scenes before loading a scene.
 * EnterLevelOne and Walk build on it to reach level 1 and to move the player forward along z. Text
 * and Material read the state back from Play.Show and from the level nodes' materials.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The campaign: level selection, its preview, the levels and their end panel.</summary>
public class CampaignTests
{
    /// <summary>A fresh game start: the campaign's statics as the program starts them.</summary>
    static void FreshStart(string scene)
    {
        // completedLevelIndex is private, so reflection sets it; static fields outlive scene loads
        // and would otherwise carry one test's progress into the next.
        typeof(CampaignLevelSelection).GetField("completedLevelIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
        CampaignEndGamePanel.lastPlayedLevelIndex = -1;
        CampaignLevelData.weaponPrefab = null;
        CampaignLevelData.shieldPrefab = null;
        Play.Scene(scene);
    }

    static string Material(int level)
    {
        // The first child's material name tells a node's state; the tests expect CurrentLevel,
        // LockedLevel or UnlockedLevel.
        return GameObject.Find("CampaignLevel_" + level + "Node").transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial.name;
    }

    static string Text(string name)
    {
        return Play.Show().FirstOrDefault(l => l.StartsWith("text " + name + ": "));
    }

    /// <summary>From the selection into level 1 as a player does: click its node, then Play.</summary>
    static GameObject EnterLevelOne()
    {
        FreshStart("CampaignLevelSelection");
        // 960 540 is the middle of a 1920 by 1080 screen, where the tests expect the level 1 node
        // after a fresh start.
        Play.Do("mouse 960 540");
        Play.Do("tap Mouse0");
        Play.Do("click PlayButton");
        Play.Do("frames 2");
        return GameObject.Find("Character");
    }

    static void Walk(GameObject player, float toZ)
    {
        Play.Do("axis Vertical 1");
        // Stops once z reaches toZ or after 600 frames, whichever comes first; it asserts nothing,
        // so a blocked player shows up only in later checks.
        for (int i = 0; i < 600 && player.transform.position.z < toZ; i++) Play.Do("frames 1");
        Play.Do("axis Vertical 0");
    }

    [Fact]
    public void SelectionLocksByProgressAndPreviewsTheClickedLevel()
    {
        FreshStart("CampaignLevelSelection");
        // The default -1 tells a missing key apart from a stored 0.
        Assert.Equal(0, PlayerPrefs.GetInt("CLI", -1));
        Assert.Equal("CurrentLevel", Material(1));
        Assert.Equal("LockedLevel", Material(2));

        // Scroll to the locked level 2 and click it: nothing opens.
        Play.Do("axis Horizontal 1");
        Play.Do("frames 8");
        Play.Do("axis Horizontal 0");
        Play.Do("mouse 960 540");
        Play.Do("tap Mouse0");
        // Clicking a locked node opens no preview, so no Play button is shown.
        Assert.DoesNotContain("button PlayButton", Play.Show());

        // Scrolling back for the same eight frames returns level 1 to the middle of the screen.
        Play.Do("axis Horizontal -1");
        Play.Do("frames 8");
        Play.Do("axis Horizontal 0");
        Play.Do("mouse 960 540");
        Play.Do("tap Mouse0");
        Assert.Equal("text ChapterText: CHAPTER 1", Text("ChapterText"));
        Assert.Equal("text LevelNameText: THE GATE", Text("LevelNameText"));
        Assert.StartsWith("text LevelDescriptionText: TAKE THE KEY", Text("LevelDescriptionText"));
        // While the preview is open the back button is hidden.
        Assert.DoesNotContain("button BackToMenuButton", Play.Show());

        Play.Do("click PlayButton");
        // The first shown line names the loaded scene.
        Assert.Equal("scene CampaignLevel_1", Play.Show()[0]);
        Play.Do("frames 2");
        CharacterMovementController player = Object.FindObjectOfType<CharacterMovementController>();
        // With the static weapon and shield prefabs cleared, level 1 equips the sword and the
        // first shield.
        Assert.Equal("Sword(Clone)", player.currentWeapon.name);
        Assert.Equal("Shield1(Clone)", player.GetComponentInChildren<Shield>().name);
    }

    [Fact]
    public void TheKeyADyingCarrierDropsIsPickedUpAndOpensTheGate()
    {
        GameObject player = EnterLevelOne();
        CampaignController campaign = Object.FindObjectOfType<CampaignController>();
        // The level must hold exactly one KeyOwner, and it must not be the player.
        GameObject carrier = Object.FindObjectsOfType<KeyOwner>().Single().gameObject;
        Assert.NotEqual(player, carrier);

        carrier.GetComponent<HealthComponent>().addDamage(1000);
        Play.Do("frames 30");
        Key key = Object.FindObjectOfType<Key>();
        Vector3 offset = key.transform.position - carrier.transform.position;
        // The dropped key lies within 0.5 of the carrier on the ground plane and above it; the
        // offset serves as the failure message.
        Assert.True(new Vector2(offset.x, offset.z).magnitude < 0.5f && offset.y > 0, offset.ToString());
        // After the death the carrier no longer has a KeyOwner component.
        Assert.Null(carrier.GetComponent<KeyOwner>());

        Walk(player, key.transform.position.z);
        Play.Do("frames 1");
        Assert.NotNull(player.GetComponent<KeyOwner>());
        Assert.Equal("text KeyNotice: Key", Text("KeyNotice"));
        // Holding the key does not open the gate by itself; the player must then come within 7 of
        // the wall along z.
        Assert.False(campaign.opened);

        Walk(player, campaign.campaignWall.transform.position.z - 7);
        Assert.True(campaign.opened && campaign.door1Animation.isPlaying && campaign.door2Animation.isPlaying);
    }

    [Fact]
    public void AWinInLevelOneUnlocksLevelTwoInTheSelection()
    {
        GameObject player = EnterLevelOne();
        Object.FindObjectOfType<KeyOwner>().GetComponent<HealthComponent>().addDamage(1000);
        // After the key carrier is killed, walking to z 14 ends level 1 in a win.
        Walk(player, 14);
        Play.Do("frames 5");
        Assert.Equal("text ResultText: You won", Text("ResultText"));
        // A win in level 1 stores 1 as the completed level.
        Assert.Equal(1, PlayerPrefs.GetInt("CLI"));

        Play.Do("click NextLevelButton");
        Play.Do("frames 1");
        Assert.Equal("scene CampaignLevelSelection", Play.Show()[0]);
        Assert.Equal("UnlockedLevel", Material(1));
        Assert.Equal("CurrentLevel", Material(2));
        Assert.Equal("text LevelNameText: THE LAST STAND", Text("LevelNameText"));
        // The selection's camera stands at x 6, the same place checked after a win in the final
        // level, where level 2 is also previewed.
        Assert.Equal(6f, Camera.main.transform.position.x);
    }

    [Fact]
    public void AfterAWinInTheFinalLevelTheSelectionPreviewsThatLevel()
    {
        // Loads level 2 directly, with the campaign statics reset.
        FreshStart("CampaignLevel_2");
        Play.Do("frames 2");
        // Every red unit is killed, so that only the walk to z 14 is left.
        foreach (Unit red in Object.FindObjectsOfType<Unit>().Where(u => u.unitType == Unit.UnitType.Red))
            red.GetComponent<HealthComponent>().addDamage(1000);
        Walk(GameObject.Find("Character"), 14);
        Play.Do("frames 5");
        Assert.Equal("text ResultText: You won", Text("ResultText"));

        // This scene hides its Next Level button; the panel's listener is what it would run.
        Object.FindObjectOfType<CampaignEndGamePanel>().nextLevelButton.onClick.Invoke();
        Play.Do("frames 2");
        Assert.Equal("scene CampaignLevelSelection", Play.Show()[0]);
        Assert.Equal("text LevelNameText: THE LAST STAND", Text("LevelNameText"));
        Assert.Equal(6f, Camera.main.transform.position.x);
    }

    [Fact]
    public void DeathShowsAMessageDisablesNextLevelAndRetryReloads()
    {
        FreshStart("CampaignLevel_2");
        Play.Do("frames 2");
        GameObject.Find("Character").GetComponent<HealthComponent>().addDamage(1000);
        Play.Do("frames 2");
        // The text after the prefix must be one of the panel's death messages.
        Assert.Contains(Text("ResultText").Substring("text ResultText: ".Length), EndGamePanel.deathMessages);
        Assert.False(Object.FindObjectOfType<CampaignEndGamePanel>().nextLevelButton.interactable);
        // A death stores no progress.
        Assert.Equal(0, PlayerPrefs.GetInt("CLI"));

        Play.Do("click EndRetryButton");
        Play.Do("frames 2");
        Assert.Equal("scene CampaignLevel_2", Play.Show()[0]);
        // After the reload no result text is shown, and the player's unit line ends with health
        // 100.
        Assert.Null(Text("ResultText"));
        Assert.Contains(Play.Show(), l => l.StartsWith("unit Character player") && l.EndsWith("health 100"));
    }

    [Fact]
    public void LevelFinishedStoresTheHigherLevelOnly()
    {
        FreshStart("MainMenu");
        // The level number is taken from the scene name; level 2 raises the stored value to 2.
        CampaignLevelSelection.LevelFinished("CampaignLevel_2");
        Assert.Equal(2, PlayerPrefs.GetInt("CLI"));
        CampaignLevelSelection.LevelFinished("CampaignLevel_1");
        // A lower level leaves 2 in place, and a name without a number must neither throw nor
        // change it.
        CampaignLevelSelection.LevelFinished("CampaignLevel_x");
        Assert.Equal(2, PlayerPrefs.GetInt("CLI"));
    }

    [Fact]
    public void EveryRedUnitStartsTurnedTowardThePlayer()
    {
        FreshStart("CampaignLevel_2");
        Vector3 player = GameObject.Find("Character").transform.position;
        Unit[] red = Object.FindObjectsOfType<Unit>().Where(u => u.unitType == Unit.UnitType.Red).ToArray();
        // Level 2 holds exactly three red units.
        Assert.Equal(3, red.Length);
        foreach (Unit u in red)
        {
            // The expected yaw is the direction to the player plus 90; DeltaAngle compares across
            // the wrap, so 359.8 and 0.1 differ by 0.3.
            float expected = Quaternion.LookRotation(player - u.transform.position).eulerAngles.y + 90;
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(expected, u.transform.eulerAngles.y)) < 0.5f, u.transform.position + " faces " + u.transform.eulerAngles.y);
        }
    }
}
