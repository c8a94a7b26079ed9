/*
 * Builds a placement array of amount entries, each left at Vector2.zero.
 */
using UnityEngine;

public static class UnitFormations
{
    public static Vector2[] getFormation(Vector2 origin, CustomBattleEditor.PlacementShape shape, int amount, float distance, GameObject preview)
    {
        Vector2[] result = new Vector2[amount];

        return result;
    }
}
