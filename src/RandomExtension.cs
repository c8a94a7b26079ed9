using System;

/// <summary>
/// Random bools and enum values drawn from UnityEngine.Random, so a seed set there repeats them.
/// </summary>
public static class RandomExtension
{
    /// <summary>
    /// True or false, each half of the time.
    /// </summary>
    public static bool getBool()
    {
        return UnityEngine.Random.value < 0.5f;
    }

    /// <summary>
    /// True in percent out of 100 draws (20 gives true one time in five).
    /// </summary>
    public static bool getBool(float percent)
    {
        return UnityEngine.Random.value * 100f < percent;
    }

    /// <summary>
    /// One of the values declared in the enum T, each as likely.
    /// </summary>
    public static T getEnum<T>() where T : struct, Enum
    {
        Array values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }
}
