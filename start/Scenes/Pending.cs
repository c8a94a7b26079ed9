using UnityEngine;

public static partial class Scenes
{
    static void CustomBattleEditor() { Ui.MainCamera(new Vector3(0, 30, -30), new Vector3(45, 0, 0)); Ui.EventSystem(); Common(); }
    static void CustomBattleRuntime() { Ui.MainCamera(new Vector3(0, 30, -30), new Vector3(45, 0, 0)); Ui.EventSystem(); Common(); }
    static void CampaignLevelSelection() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
    static void CampaignLevel_1() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
    static void CampaignLevel_2() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
    static void GladiatorArena() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
    static void KeySettings() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
    static void CameraSettings() { Ui.MainCamera(Vector3.zero, Vector3.zero); Ui.EventSystem(); Common(); }
}
