/*
 * Drives the key-settings, camera-settings, level-selection and arena scenes through Play
 * commands, then checks what they show, what they store in PlayerPrefs and what they leave in
 * Time.timeScale. The rebinding test follows one binding through cancel, confirm and a conflict
 * that keeps the player in the scene until defaults are restored. The camera test saves a pose in
 * the settings scene and reads it back on the arena camera under Character.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The key and camera settings menus, and the ways back to the main menu.</summary>
public class SettingsTests
{
    /// <summary>
    /// The tests read a normal colour other than white as a marked key button.
    /// </summary>
    static bool Marked(string keyButton)
    {
        return GameObject.Find(keyButton).GetComponent<Button>().colors.normalColor != Color.white;
    }

    [Fact]
    public void RebindingConfirmsOrCancelsAndAConflictBlocksLeavingUntilDefaults()
    {
        Play.Scene("KeySettings");
        // Defaults are restored first, so the expected Mouse0 attack and G drop keys hold whatever
        // an earlier test saved.
        Controls.restoreDefaults();
        Play.Do("frames 1");
        Assert.Contains("text AttackKeyButtonText: Mouse0", Play.Show());

        Play.Do("click DropKeyButton");
        Play.Do("tap J");
        Assert.Contains("text CurrentKeyText: J", Play.Show());
        // Cancelling must leave dropKey at G and close the prompt, so no confirm button is listed.
        Play.Do("click CancelKeyButton");
        Assert.Equal(KeyCode.G, Controls.dropKey);
        Assert.DoesNotContain("button ConfirmKeyButton", Play.Show());

        Play.Do("click DropKeyButton");
        Play.Do("tap V");
        Play.Do("click ConfirmKeyButton");
        Assert.Equal(KeyCode.V, Controls.dropKey);
        Assert.Contains("text DropKeyButtonText: V", Play.Show());
        Assert.Equal((int)KeyCode.V, PlayerPrefs.GetInt("dropKey"));
        // Once V is confirmed, the drop and change-view buttons are both marked and the attack
        // button is not.
        Assert.True(Marked("DropKeyButton") && Marked("ChangeViewKeyButton"));
        Assert.False(Marked("AttackKeyButton"));

        // While buttons are marked, Back stays in KeySettings and opens the illegal-assignment
        // prompt.
        Play.Do("click BackToMenuButton");
        Assert.Equal("scene KeySettings", Play.Show()[0]);
        Assert.Contains("button IllegalKeyAssignmentOkButton", Play.Show());

        Play.Do("click RestoreDefaultsButton");
        Assert.Equal(KeyCode.G, Controls.dropKey);
        Assert.Contains("text DropKeyButtonText: G", Play.Show());
        // Restoring defaults clears both marks, and only then does Back reach MainMenu.
        Assert.False(Marked("DropKeyButton") || Marked("ChangeViewKeyButton"));
        Play.Do("click BackToMenuButton");
        Assert.Equal("scene MainMenu", Play.Show()[0]);
    }

    [Fact]
    public void CameraStepsSaveThePoseThePlayersCameraThenTakes()
    {
        // Nothing saved: the player's camera and the settings' camera take the default pose.
        Play.Scene("GladiatorArena");
        Play.Do("frames 1");
        Transform camera = Camera.main.transform;
        Assert.Equal("Character", camera.parent.name);
        // In the arena the pose is checked within 1e-4 units and 0.01 degrees, while the settings
        // scene's position is compared exactly.
        Assert.True(Vector3.Distance(CameraSettings.defaultCameraPosition, camera.localPosition) < 1e-4f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(CameraSettings.defaultCameraRotation), camera.localRotation) < 0.01f);
        Play.Scene("CameraSettings");
        camera = Camera.main.transform;
        Assert.Equal(CameraSettings.defaultCameraPosition, camera.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(CameraSettings.defaultCameraRotation), camera.localRotation) < 0.01f);

        Play.Do("click RestoreButton");
        Assert.Equal(CameraSettings.defaultCameraPosition, camera.localPosition);
        Play.Do("click PosUpButton");
        Play.Do("click PosFrontButton");
        Play.Do("click RotUpButton");
        // One click each on PosUp and PosFront is expected to move the camera by (-0.01, 0.01, 0)
        // from the default. RotUp is expected to leave a stored X rotation of 24.9 with Y at 270.
        Vector3 position = CameraSettings.defaultCameraPosition + new Vector3(-0.01f, 0.01f, 0);
        Assert.True(Vector3.Distance(position, camera.localPosition) < 1e-4f);
        Assert.Equal(position.y, PlayerPrefs.GetFloat("cameraPosY"), 4);
        Assert.Equal(24.9f, PlayerPrefs.GetFloat("cameraRotX"), 3);
        Assert.Equal(270f, PlayerPrefs.GetFloat("cameraRotY"), 3);

        // Going through the menu into the arena checks that the saved pose, not the default, now
        // sets the camera's local position and rotation.
        Play.Do("click BackToMenuButton");
        Play.Do("frames 1");
        Play.Do("click GladiatorArenaButton");
        Play.Do("frames 1");
        camera = Camera.main.transform;
        Assert.Equal("Character", camera.parent.name);
        Assert.True(Vector3.Distance(position, camera.localPosition) < 1e-4f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(24.9f, 270, 0), camera.localRotation) < 0.01f);
    }

    [Fact]
    public void BackButtonsReturnToTheMainMenu()
    {
        // No level was just played, so the selection opens with its preview closed.
        CampaignEndGamePanel.lastPlayedLevelIndex = -1;
        foreach (string scene in new[] { "CameraSettings", "CampaignLevelSelection", "GladiatorArena" })
        {
            Play.Scene(scene);
            // Only the arena is paused first, with Escape setting timeScale to 0. Back must bring
            // it to 1 from every scene.
            if (scene == "GladiatorArena")
            {
                Play.Do("tap Escape");
                Assert.Equal(0f, Time.timeScale);
            }
            Play.Do("click BackToMenuButton");
            Assert.Equal("scene MainMenu", Play.Show()[0]);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
