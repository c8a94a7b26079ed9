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
        Assert.Equal("scene CustomBattleEditor", Play.Show()[0]);
    }
}
