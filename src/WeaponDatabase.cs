using UnityEngine;
using System;

/// <summary>
/// The weapons and shields the player can be given (editor equipment, random battles). Each
/// entry's name is its prefab's name.
/// </summary>
public class WeaponDatabase : ScriptableObject
{
    [Serializable]
    public class Weapon
    {
        /// <summary>
        /// Which equipment list the weapon is offered in; All is offered in every list.
        /// </summary>
        public enum WType
        {
            Melee,
            Distance,
            Siege,
            All
        }

        public GameObject prefab;
        public Sprite icon;
        public string name;
        public WType type;
    }

    [Serializable]
    public class Shield
    {
        public GameObject prefab;
        public Sprite icon;
        public string name;
    }

    /// <summary>
    /// The order matters: the equipment indices saved with a battle count in it.
    /// </summary>
    public Weapon[] weapons;

    public Shield[] shields;
}
