using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the named scene when the button on this object is clicked. The menus are made of these.
/// </summary>
[RequireComponent(typeof(Button))]
public class SceneLoadButton : MonoBehaviour
{
    /// <summary>
    /// Name of the scene to load, as in the build settings.
    /// </summary>
    public string sceneName;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(loadScene);
    }

    private void loadScene()
    {
        // The listener stays on the button when this component is destroyed, so a destroyed
        // loader (CampaignEndGamePanel replaces it) must not load anything any more.
        if (this == null || string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        SceneManager.LoadScene(sceneName);
    }
}
