/*
 * Campaign end-of-game panel: the next-level button records the number of the level just played
 * and opens the level selection scene, and the pause menu's first button is changed to reload the
 * current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CampaignEndGamePanel : EndGamePanel
{
    public static int lastPlayedLevelIndex=-1;

	public Button nextLevelButton;

	void Start()
	{
		nextLevelButton.onClick.AddListener(() =>
		{                
            string sceneName= SceneManager.GetActiveScene().name;

            // For a scene named "CampaignLevel_3" this yields "3"; int.Parse throws if the text
            // after the first underscore is not a number.
            string result = sceneName.Substring(sceneName.IndexOf("_") + 1);
            lastPlayedLevelIndex = int.Parse(result);

            SceneManager.LoadScene("CampaignLevelSelection");
        });

        base.Start();

        Destroy(backgroundPauseMenu.transform.GetChild(0).GetComponent<SceneLoadButton>());

        backgroundPauseMenu.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        });
    }
}
