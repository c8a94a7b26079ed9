using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scene loads. Every newly loaded scene starts at full speed, since a scene may be
/// left while time is stopped (pause menu) or slowed down (end of a battle). Also tells which
/// battle scene is active.
/// </summary>
public class SceneTimeFix : MonoBehaviour
{
    public const string customBattleEditorSceneName = "CustomBattleEditor";
    public const string customBattleRuntimeSceneName = "CustomBattleRuntime";

    public static bool IsCustomBattleEditor
    {
        get { return SceneManager.GetActiveScene().name == customBattleEditorSceneName; }
    }

    public static bool IsCustomBattleRuntime
    {
        get { return SceneManager.GetActiveScene().name == customBattleRuntimeSceneName; }
    }

    private static SceneTimeFix instance;

    void Awake()
    {
        // Only the first instance is kept; a scene that brings its own copy drops that copy again
        // (the component only, so other scripts on its object stay).
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        resetTime();
    }

    void OnLevelWasLoaded()
    {
        resetTime();
    }

    private void resetTime()
    {
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = 0.02f;
    }
}
