using UnityEngine;

/// <summary>
/// Plays the ParticleSystem on this object again and again, waiting a random time between the
/// bursts (arena confetti).
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class RandomParticleInvoker : MonoBehaviour
{
    private ParticleSystem particles;
    private int minSeconds;
    private int maxSeconds;

    /// <summary>
    /// Starts the bursts: each one follows the last after min to max seconds (scaled time, so a
    /// paused game holds them).
    /// </summary>
    public void Init(int min, int max)
    {
        particles = GetComponent<ParticleSystem>();
        minSeconds = min < max ? min : max;
        maxSeconds = min < max ? max : min;

        CancelInvoke("burst");
        scheduleNextBurst();
    }

    private void scheduleNextBurst()
    {
        Invoke("burst", UnityEngine.Random.Range((float)minSeconds, (float)maxSeconds));
    }

    private void burst()
    {
        if (particles != null)
        {
            particles.Play();
        }

        scheduleNextBurst();
    }
}
