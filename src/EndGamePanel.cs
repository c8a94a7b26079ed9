/*
 * Watches the running match each frame and, once the selected game mode's end condition is met,
 * shows a coloured result banner, calls the time controller's lerpToEnd and reveals the
 * end-of-game menu. A start countdown holds back the survival check at the start of a battle. The
 * editor button has one of two uses. By default it clears the current scene and reopens the battle
 * editor with the current battle data. After setupRandomBattleRuntime it reloads the runtime scene
 * instead.
 */
using System.Collections;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EndGamePanel : MonoBehaviour
{
    /// <summary>
    /// One of these is picked at random when the player's character loses its movement controller.
    /// </summary>
    public static string[] deathMessages = new string[]{
        "You died!",
        "You left this world",
        "You were destroyed"
    };

    [HideInInspector]
    public int gameModeIndex = -1; // 0 - versus match, 1 - collect cube, 2 - kill king, 3 - two Kings
    /// <summary>
    /// Values matched against gameModeIndex; the default of -1 matches none, leaving only the
    /// player-death check able to end the game.
    /// </summary>
    public static class GAMEMODE { public const int SURVIVAL = 0, KILLTARGET = 1, KILLKING = 2, KILLBOTH = 3; }

    [Header("Scene Objects")]
    public UnitManager unitManager;
    public TimeController timeController;
    public PauseMenu pauseMenu;

    [Header("Child Objects")]
    public Image background;
    public Text resultText;
    public Image backgroundPauseMenu;

    [Header("Buttons")]
    public Button customBattleEditorButton;

    [Header("Visuals")]
    public Color redWinColor;
    public Color blueWinColor;
    public Color goodColor;
    private Color defaultColor;

    [HideInInspector]
    public GameObject targetObject;
    [HideInInspector]
    public GameObject player;
    [HideInInspector]
    public GameObject king;
    [HideInInspector]
    public GameObject blueKing;
    /// <summary>
    /// Set by endGame and not cleared here, so Update stops checking after the first ending.
    /// </summary>
    private bool gameFinished = false;

    [HideInInspector]
    public float startTimer = 3.0f;

    public bool isGameFinished
    {
        get
        {
            return gameFinished;
        }
    }

    public void Start()
    {

        defaultColor = background.color;
        background.gameObject.SetActive(false);
        backgroundPauseMenu.gameObject.SetActive(false);

        if (customBattleEditorButton != null)
        {
            customBattleEditorButton.onClick.AddListener(loadCustomBattleEditor);
        }
    }

    void Update()
    {

        // The countdown drops by frame time until it reaches 0.3 or less, then loses a further
        // whole unit that frame; e.g. 0.31 minus a 0.02 frame gives 0.29, then -0.71.
        if (startTimer > 0)
        {
            startTimer -= Time.deltaTime;
            if (startTimer <= 0.3f)
            {
                startTimer--;
            }
        }

        if (!gameFinished)
        {
            if (gameModeIndex == GAMEMODE.SURVIVAL && startTimer <= 0)
            {
                // Blue is tested first, so if both sides reach zero in the same frame the red win
                // is shown.
                if (unitManager.blueUnitsAmount == 0)
                {
                    endGame("Red guys won!", redWinColor);
                }
                else if (unitManager.redUnitsAmount == 0)
                {
                    endGame("Blue guys won!", blueWinColor);
                }
            }
            else if (gameModeIndex == GAMEMODE.KILLTARGET)
            {
                if (player != null && targetObject != null)
                {
                    if (Vector3.Distance(player.transform.position, targetObject.transform.position) < 2.5f)
                    {
                        endGame("You won!", goodColor);
                    }
                }
            }
            else if (gameModeIndex == GAMEMODE.KILLKING)
            {
                if (king.GetComponent<Unit>() == null)
                {
                    endGame("You won!", goodColor);
                }
            }
            else if (gameModeIndex == GAMEMODE.KILLBOTH)
            {
                // Both checks run in the same frame; if both kings lose their Unit together, the
                // later red result overwrites the blue one.
                if (king.GetComponent<Unit>() == null)
                {
                    endGame("Blue guys won!", blueWinColor);
                }

                if (blueKing.GetComponent<Unit>() == null)
                {
                    endGame("Red guys won!", redWinColor);
                }
            }

            // Runs in every mode after the mode checks, so a player death in the same frame
            // replaces any result set above.
            if (player != null)
            {
                if (player.GetComponent<CharacterMovementController>() == null)
                {
                    endGame(deathMessages[new System.Random().Next(0, deathMessages.Length)], redWinColor);
                }
            }
        }
    }

    /// <summary>
    /// May run twice in one frame; each call overwrites text and colour and repeats the time and
    /// menu steps.
    /// </summary>
    public void endGame(string text, Color color)
    {
        gameFinished = true;
        background.gameObject.SetActive(true);
        background.color = color;
        resultText.text = text;
        timeController.lerpToEnd();
        showDedicatedPauseMenu();
    }

    void showDedicatedPauseMenu()
    {
        backgroundPauseMenu.gameObject.SetActive(true);
    }

    public void loadCustomBattleEditor()
    {
        // Objects are gathered before the load starts, so only those already present are destroyed
        // below.
        GameObject[] objects = FindObjectsOfType<GameObject>();

        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("CustomBattleEditor", LoadSceneMode.Single);

        // Keeps this panel alive across the scene change so the coroutine can finish and pass the
        // battle data to the editor.
        DontDestroyOnLoad(this.gameObject);

        for (int i = 0; i < objects.Length; i++)
        {
            // Everything except this panel and objects carrying the time fix, music, screenshot or
            // sound effect components is destroyed.
            if (objects[i] != null && objects[i] != this.gameObject && objects[i].GetComponent<SceneTimeFix>() == null && objects[i].GetComponent<AmbientMusic>() == null && objects[i].GetComponent<ScreenshotController>() == null && objects[i].GetComponent<SoundEffectController>() == null)
                Destroy(objects[i]);
        }

        StartCoroutine(waitForSceneLoad(asyncOperation));
    }

    public void setupRandomBattleRuntime()
    {
        // Drops the editor listener added in Start, so the button reloads the runtime scene
        // instead.
        customBattleEditorButton.onClick.RemoveAllListeners();
        customBattleEditorButton.GetComponentInChildren<Text>(true).text = "Next Random Battle";
        customBattleEditorButton.onClick.AddListener(() =>
        {
            CustomBattleEditorRuntimeData.lastRandomBattleSeed = -1;
            SceneManager.LoadScene("CustomBattleRuntime", LoadSceneMode.Single);
            return;
        });
    }

    IEnumerator waitForSceneLoad(AsyncOperation asyncOperation)
    {
        while (!asyncOperation.isDone)
        {
            yield return null;
        }

        // Restores normal time once the editor scene is loaded, with a 0.02 second physics step
        // for a scale of 1.
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
        CustomBattleEditor customBattleEditor = FindObjectOfType<CustomBattleEditor>();
        customBattleEditor.loadFromData(CustomBattleEditorRuntimeData.currentBattleData);
        // The panel was kept alive only for this handoff, so it removes itself afterwards.
        Destroy(this.gameObject);
    }

    public void setStartTimerToDefault()
    {
        startTimer = 3.0f;
    }
}
