/*
 * Opens and closes the pause panel with Escape or the continue button, stopping and resuming game
 * time through a TimeController unless spectating, and wires the retry and main-menu buttons to
 * scene loads. The spectate button switches the game once into spectate mode: it closes the panel,
 * detaches the main camera and adds a fly camera, spawns the spectate HUD, removes the main HUD
 * and turns the player into a ragdoll. Start must run before the menu is used, since it fetches
 * the TimeController and registers the listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Implements the features and UI of the pause menu.
/// </summary>
/// <remarks>
/// This script has to be attached to the GameObject containing the HUD. (HUD/PauseMenuPanel)
/// </remarks>
public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// Referenz to the children UI image used as backdrop.
    /// </summary>
    public Image backGroundPanel;
    public GameObject SpectateHUDPrefab;

    [Header("Buttons")]
    public Button continueButton;
    public Button spectateButton;
    public Button retryButton;
    public Button backToMenuButton;

    private TimeController tc;
    private bool isSpectateMode = false;

    public bool isSpectating
    {
        get { return isSpectateMode;}

    }

    private void Start()
    {
        // The panel starts hidden; its active state is what Update and the show and hide methods
        // test.
        backGroundPanel.gameObject.SetActive(false);

        tc = FindObjectOfType<TimeController>();

        continueButton.onClick.AddListener(hidePauseMenu);
        if (spectateButton != null)
        {
            // The delegate calls the method with no arguments, so it gets an empty params array,
            // which lets the player ragdoll step run.
            spectateButton.onClick.AddListener(delegate { SpectateButtonClicked(); });
        }
        retryButton.onClick.AddListener(delegate { SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex); });
        backToMenuButton.onClick.AddListener(delegate { SceneManager.LoadScene("MainMenu"); });
    }

    private void Update()
    {
        // toggle open|clos
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!backGroundPanel.gameObject.activeInHierarchy)
            {
                showPauseMenu();
            }
            else if (backGroundPanel.gameObject.activeInHierarchy)
            {
                hidePauseMenu();
            }
        }
    }

    private void showPauseMenu()
    {
        if (!backGroundPanel.gameObject.activeInHierarchy)
        {
            backGroundPanel.gameObject.SetActive(true); 
            // While spectating, time keeps running, so the panel opens without pausing the game.
            if (!isSpectating)
            {
                tc.stopTime();
            }  
        }
    }

    private void hidePauseMenu()
    { 
        if (backGroundPanel.gameObject.activeInHierarchy)
        {
            backGroundPanel.gameObject.SetActive(false);
            if (!isSpectating)
            {
                FindObjectOfType<TimeController>().continueTime();
            }
        }
    }

    /// <summary>
    /// Passing any argument, even false, skips the player ragdoll step; the isSpectateMode flag
    /// makes the switch one-way.
    /// </summary>
    public void SpectateButtonClicked(params bool[] developerCommands)
    {
        if (!isSpectateMode)
        {
            if (transform.GetChild(0).gameObject.activeInHierarchy)
            {
                hidePauseMenu();
            }
            Camera.main.transform.SetParent(null);
            Camera.main.gameObject.AddComponent<FlyCamera>();
            Instantiate(SpectateHUDPrefab);
            isSpectateMode = true;
            Destroy(GameObject.Find("HUD"));
            if (developerCommands == null || developerCommands.Length == 0)
            {
                // A failure here, such as no CharacterMovementController in the scene, is
                // swallowed, so the switch to spectate mode still completes.
                try
                {
                    GameObject player = FindObjectOfType<CharacterMovementController>().gameObject;
                    Destroy(player.GetComponent<CharacterMovementController>());
                    Destroy(player.GetComponent<CharacterAnimationHelper>());
                    player.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                }
                catch { }
            }
        }

    }
}
