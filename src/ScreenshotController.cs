using UnityEngine;

/// <summary>
/// The screenshot taker, one for the whole game and kept across scene loads (EndGamePanel leaves
/// its object alone when it clears a scene). Saving the screen needs ScreenCapture, which the
/// engine stand-in does not have, so here it only lives on from scene to scene.
/// </summary>
public class ScreenshotController : MonoBehaviour
{
    private static ScreenshotController instance;

    void Awake()
    {
        // Copies brought by later scenes are dropped, so there is never more than one.
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
