using UnityEngine;

public static partial class Scenes
{
    /// <summary>Campaign level 2, the last: no key and no wall, three red swordsmen before the
    /// TargetMarker; there is no next level, so its button is not shown.</summary>
    static void CampaignLevel_2()
    {
        CampaignController campaign = CampaignLevel("CampaignLevel_2", true, new Vector3(3, 0, -8), new Vector3(0, 0, -8), new Vector3(-3, 0, -8));
        campaign.endGamePanel.nextLevelButton.gameObject.SetActive(false);
    }
}
