/*
 * Checks that the main menu's CustomBattleButton opens the CustomBattleEditor scene, showing its
 * Play button and the terrain dropdown at index 0.
 */
using System.Linq;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void CustomBattleButtonLoadsTheEditor()
    {
        Play.Scene("MainMenu");
        Assert.Contains("button CustomBattleButton", Play.Show());
        Play.Do("click CustomBattleButton");
        string[] editor = Play.Show();
        Assert.Equal("scene CustomBattleEditor", editor[0]);
        Assert.Contains("button PlayButton", editor);
        Assert.Contains(editor, l => l.StartsWith("dropdown TerrainTypeDropdown = 0"));
    }
}
