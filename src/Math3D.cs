using UnityEngine;

/// <summary>
/// Small 3D helpers for aiming.
/// </summary>
public static class Math3D
{
    /// <summary>
    /// The launch velocity that carries a body from <paramref name="from"/> to
    /// <paramref name="to"/> in <paramref name="time"/> seconds under Physics.gravity (no drag):
    /// v = (to - from) / time - gravity * time / 2. For example, 10 units ahead in 1 s with
    /// gravity -9.81 gives (10, 4.905, 0).
    /// </summary>
    public static Vector3 trajectoryVelocity(Vector3 from, Vector3 to, float time)
    {
        // A flight time of zero or less has no arc; the shortest usable one is taken instead of
        // dividing by zero.
        if (time <= 0.001f)
        {
            time = 0.001f;
        }
        return (to - from) / time - Physics.gravity * (0.5f * time);
    }
}
