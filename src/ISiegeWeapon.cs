using UnityEngine;

/// <summary>
/// A manned siege weapon (ballista, cannon, catapult, hwacha, mortar). Area damage that reaches
/// one of its parts goes to the unit that controls it, and the unit managers count that unit.
/// </summary>
public interface ISiegeWeapon
{
    /// <summary>
    /// The unit operating the weapon, or null while nobody mans it.
    /// </summary>
    GameObject getControlUnit();
}
