using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The key bindings. Every binding is a public static KeyCode field; KeyButton finds them by
/// name, and each is saved in PlayerPrefs under its field name. Saved bindings are read back the
/// first time the class is used, so they hold from one start of the game to the next.
/// </summary>
public static class Controls
{
    // Player
    public static KeyCode changeViewKey;
    public static KeyCode increaseRangeKey;
    public static KeyCode decreaseRangeKey;
    public static KeyCode attackKey;
    public static KeyCode siegeWeaponKey;
    public static KeyCode animalKey;
    public static KeyCode sprintKey;
    public static KeyCode aimKey;
    public static KeyCode defendKey;
    public static KeyCode pickupWeaponKey;
    public static KeyCode pickupShieldKey;
    public static KeyCode dropKey;

    // Battle editor
    public static KeyCode deleteKey;
    public static KeyCode rotateClockwiseKey;
    public static KeyCode rotateCounterclockwiseKey;

    static Controls()
    {
        setDefaults();
        loadControls();
    }

    /// <summary>
    /// Writes every binding to PlayerPrefs under its field name.
    /// </summary>
    public static void saveControls()
    {
        foreach (FieldInfo field in keyFields())
        {
            PlayerPrefs.SetInt(field.Name, (int)(KeyCode)field.GetValue(null));
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Puts every binding back to its default and saves them.
    /// </summary>
    public static void restoreDefaults()
    {
        setDefaults();
        saveControls();
    }

    private static void setDefaults()
    {
        changeViewKey = KeyCode.V;
        increaseRangeKey = KeyCode.UpArrow;
        decreaseRangeKey = KeyCode.DownArrow;
        attackKey = KeyCode.Mouse0;
        siegeWeaponKey = KeyCode.F;
        animalKey = KeyCode.R;
        sprintKey = KeyCode.LeftShift;
        aimKey = KeyCode.Mouse1;
        defendKey = KeyCode.LeftControl;
        pickupWeaponKey = KeyCode.E;
        pickupShieldKey = KeyCode.Q;
        dropKey = KeyCode.G;

        deleteKey = KeyCode.Delete;
        rotateClockwiseKey = KeyCode.E;
        rotateCounterclockwiseKey = KeyCode.Q;
    }

    /// <summary>
    /// Reads back the saved bindings; a binding never saved, or saved as a value that is no key,
    /// keeps its default.
    /// </summary>
    private static void loadControls()
    {
        foreach (FieldInfo field in keyFields())
        {
            if (PlayerPrefs.HasKey(field.Name))
            {
                int saved = PlayerPrefs.GetInt(field.Name);
                if (Enum.IsDefined(typeof(KeyCode), saved))
                {
                    field.SetValue(null, (KeyCode)saved);
                }
            }
        }
    }

    private static FieldInfo[] keyFields()
    {
        return Array.FindAll(typeof(Controls).GetFields(BindingFlags.Public | BindingFlags.Static), f => f.FieldType == typeof(KeyCode));
    }
}
