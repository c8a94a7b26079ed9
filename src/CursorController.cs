using UnityEngine;

/// <summary>
/// Locks and hides the cursor while the game is played, and frees it whenever a menu needs it:
/// while time is stopped (pause menu, end of the game), while the pause menu is open, or for good
/// once keepCursorUnlocked is set.
/// </summary>
public class CursorController : MonoBehaviour
{
    /// <summary>
    /// Keeps the cursor free and visible from now on (set when a final menu is shown).
    /// </summary>
    public bool keepCursorUnlocked;

    private PauseMenu pauseMenu;

    void Start()
    {
        pauseMenu = FindObjectOfType<PauseMenu>();
    }

    /// <summary>
    /// Runs after the Updates, so it has the last word over scripts that set the cursor there.
    /// </summary>
    void LateUpdate()
    {
        if (cursorNeeded())
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private bool cursorNeeded()
    {
        if (keepCursorUnlocked)
        {
            return true;
        }

        if (Time.timeScale == 0)
        {
            return true;
        }

        if (pauseMenu != null && pauseMenu.backGroundPanel != null && pauseMenu.backGroundPanel.gameObject.activeInHierarchy)
        {
            return true;
        }

        return false;
    }
}
