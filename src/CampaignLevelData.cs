using UnityEngine;

/// <summary>
/// Hands the equipment of the chosen campaign level from the level preview to the level scene.
/// A null prefab means the level gives no weapon or no shield.
/// </summary>
public static class CampaignLevelData
{
    public static GameObject weaponPrefab;

    public static GameObject shieldPrefab;
}
