using UnityEngine;

/// <summary>
/// Custom class for the battle editor and its simulator. Inherited from the core unit class (used in battles).
/// </summary>
public class CustomBattleEditorUnit : Unit
{
    /// <summary>
    /// ID of the unit.
    /// </summary>
    public int id;

    /// <summary>
    /// Is guard mode used?
    /// </summary>
    public bool guardMode;

    /// <summary>
    /// Is default (normal) range used? Not writen on the hard disk.
    /// </summary>
    public bool defaultRange;

    /// <summary>
    /// Is twice range (double so to speak) used? Not writen on the hard disk.
    /// </summary>
    public bool doubleRange;

    /// <summary>
    /// Is a half range used? Not writen on the hard disk.
    /// </summary>
    public bool halfRange;

    /// <summary>
    /// Is a quater range used? Not writen on the hard disk.
    /// </summary>
    public bool quaterRange;

    /// <summary>
    /// Is unit have default AI? Not writen on the hard disk.
    /// </summary>
    public bool defaultBehaviour = true;

    /// <summary>
    /// Initialise a unit.
    /// </summary>
    /// <param name="defaultBehaviour">Is default behaviour enabled?</param>
    /// <param name="guardMode">Is guard mode enabled?</param>
    /// <param name="defaultRange">Is default range enabled?</param>
    /// <param name="doubleRange">Is double range enabled?</param>
    /// <param name="halfRange">Is half range enabled?</param>
    /// <param name="quaterRange">Is quarter range enabled?</param>
    public void Init(bool defaultBehaviour, bool guardMode, bool defaultRange, bool doubleRange, bool halfRange, bool quaterRange)
    {
        // The flags are only assigned and not checked. A caller may set several range flags at
        // once, and this method accepts it.
        this.defaultBehaviour = defaultBehaviour;
        this.guardMode = guardMode;
        this.defaultRange = defaultRange;
        this.doubleRange = doubleRange;
        this.halfRange = halfRange;
        this.quaterRange = quaterRange;
    }

    /// <summary>
    /// Check all current flags of this instance against all flags of another instance.
    /// No need for other data types since all other flags are not writen on the hard disk.
    /// </summary>
    /// <param name="unit">Another instance to check it's flags agains.</param>
    public bool equalBehaviourValues(CustomBattleEditorUnit unit)
    {
        // Compares only the six behaviour and range flags. Id, position and all Unit fields are
        // ignored, so two different units can compare equal. Throws if unit is null.
        if (this.defaultBehaviour != unit.defaultBehaviour) { return false; }
        if (this.guardMode != unit.guardMode) { return false; }
        if (this.defaultRange != unit.defaultRange) { return false; }
        if (this.doubleRange != unit.doubleRange) { return false; }
        if (this.halfRange != unit.halfRange) { return false; }
        if (this.quaterRange != unit.quaterRange) { return false; }
        return true;
    }
}
