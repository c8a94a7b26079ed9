using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls a progressbar ring by filling it over time.
/// </summary>
[RequireComponent(typeof(Image))]
public class ProgressbarLerp : MonoBehaviour
{
    /// <summary>
    /// Starts the lerp coroutine.
    /// </summary>
    /// <param name="time">The time to complete for one cycle.</param>
    /// <param name="objectToDeactivate">The object to deactivate after the cycle is complete.</param>
    public void StartLerp(float time, GameObject objectToDeactivate)
    {
       // Each call starts a separate coroutine; overlapping calls fight over the same fill amount.
       StartCoroutine(lerp(time,objectToDeactivate));
    }

    /// <summary>
    /// Coroutine lerping from 0 to 1.
    /// </summary>
    /// <param name="time">The time to complete for one cycle.</param>
    /// <param name="objectToDeactivate">The object to deactivate after the cycle is complete.</param>
    private IEnumerator lerp(float time, GameObject objectToDeactivate)
    {
        var timeLeft = 0f;
        // The fill reaches at least 1 on the last frame; a time of zero or less skips the loop and
        // deactivates at once, without setting the fill.
        while (timeLeft < time)
        {
            timeLeft += Time.deltaTime;
            gameObject.GetComponent<Image>().fillAmount = timeLeft / time;
            yield return null;
        }
        // Throws if no object was given, after the fill has completed.
        objectToDeactivate.SetActive(false);
    }
}
