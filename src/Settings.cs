/// <summary>
/// Game options read by the music player and the player's mouse look.
/// </summary>
public static class Settings
{
    /// <summary>
    /// Whether the ambient music plays at all.
    /// </summary>
    public static bool music = true;

    /// <summary>
    /// Volume of the ambient music, 0 to 1.
    /// </summary>
    public static float musicVolume = 0.5f;

    /// <summary>
    /// Mouse look speed; ten times this value is the turn in degrees per second for one unit of
    /// mouse axis, so the default 5 gives the player's 50.
    /// </summary>
    public static float mouseSensitivity = 5f;
}
