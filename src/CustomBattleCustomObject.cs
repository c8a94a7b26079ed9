using UnityEngine;

/// <summary>
/// Marks an object placed in the battle editor (a wall, tower, castle part or trap, anything that
/// is not a unit) and keeps its object database id, with which it is saved and restored.
/// </summary>
public class CustomBattleCustomObject : MonoBehaviour
{
    /// <summary>
    /// Id of the placed object (an object database id), saved with its position, rotation and
    /// scale.
    /// </summary>
    public int id;
}
