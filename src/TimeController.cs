using System.Collections;
using UnityEngine;

/// <summary>
/// Stops, resumes and scales the game time of a scene. The fixed step follows the time scale, so
/// physics keeps the same number of steps per frame at any speed.
/// </summary>
public class TimeController : MonoBehaviour
{
    /// <summary>
    /// Fixed step at full speed.
    /// </summary>
    private const float defaultFixedDeltaTime = 0.02f;

    /// <summary>
    /// Unscaled seconds lerpToEnd takes to bring time to a stop.
    /// </summary>
    public float lerpToEndDuration = 1.0f;

    private Coroutine lerpRoutine;

    /// <summary>
    /// Freezes the game: scaled time, Invokes and WaitForSeconds stand still.
    /// </summary>
    public void stopTime()
    {
        stopLerp();
        applyTimeScale(0);
    }

    /// <summary>
    /// Resumes the game at full speed.
    /// </summary>
    public void continueTime()
    {
        stopLerp();
        applyTimeScale(1);
    }

    public void setTimeScale(float scale)
    {
        stopLerp();
        applyTimeScale(scale);
    }

    /// <summary>
    /// Slows time down to a stop over lerpToEndDuration seconds. The slow-down counts unscaled
    /// time, since scaled time runs slower and slower as it goes.
    /// </summary>
    public void lerpToEnd()
    {
        stopLerp();
        lerpRoutine = StartCoroutine(internal_LerpToEnd());
    }

    private IEnumerator internal_LerpToEnd()
    {
        float startScale = Time.timeScale;
        float elapsed = 0;

        while (elapsed < lerpToEndDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            applyTimeScale(Mathf.Lerp(startScale, 0, elapsed / lerpToEndDuration));
            yield return null;
        }

        applyTimeScale(0);
        lerpRoutine = null;
    }

    private void stopLerp()
    {
        if (lerpRoutine != null)
        {
            StopCoroutine(lerpRoutine);
            lerpRoutine = null;
        }
    }

    private void applyTimeScale(float scale)
    {
        if (scale < 0)
        {
            scale = 0;
        }

        Time.timeScale = scale;

        // At a scale of 0 the last fixed step is kept; no fixed steps run while time stands still.
        if (scale > 0)
        {
            Time.fixedDeltaTime = defaultFixedDeltaTime * scale;
        }
    }
}
