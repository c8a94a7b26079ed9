// The start program's scenes: one builder per scene name the game loads. Each creates only the
// objects and inspector references the game's code looks up; unit types, objects, weapons and
// the player come from the Resources assets.
using UnityEngine.Hosting;

public static partial class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("CustomBattleEditor", CustomBattleEditor);
        Engine.RegisterScene("CustomBattleRuntime", CustomBattleRuntime);
        Engine.RegisterScene("CampaignLevelSelection", CampaignLevelSelection);
        Engine.RegisterScene("CampaignLevel_1", CampaignLevel_1);
        Engine.RegisterScene("CampaignLevel_2", CampaignLevel_2);
        Engine.RegisterScene("GladiatorArena", GladiatorArena);
        Engine.RegisterScene("KeySettings", KeySettings);
        Engine.RegisterScene("CameraSettings", CameraSettings);
    }
}
