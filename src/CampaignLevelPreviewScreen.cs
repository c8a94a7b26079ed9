/*
 * Preview panel for a selected campaign node: it shows the chapter, name and description, and sets
 * the play button to load that level's scene and hand over the node's weapon and shield prefabs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CampaignLevelPreviewScreen : MonoBehaviour
{

    public Text chapterText;
    public Text levelNameText;
    public Text levelDescriptionText;
    public Button playButton;
    public Button backToMenuButton;

    private CampaignLevelNode currentNode;

    void Start()
    {

    }

    /// <summary>
    /// Hide and Show toggle every child of this object and then set the back-to-menu button the
    /// opposite way, so that button is visible only while the preview is hidden.
    /// </summary>
    public void Hide()
    {
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            gameObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        backToMenuButton.gameObject.SetActive(true);
    }

    public void Show()
    {
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            gameObject.transform.GetChild(i).gameObject.SetActive(true);
        }

        backToMenuButton.gameObject.SetActive(false);
    }

    public void Draw(CampaignLevelNode node)
    {
        Show ();

        string chpText="CHAPTER ";
        // Integer division: levelIndex 14 gives chapter 1, levelIndex 15 gives chapter 2.
        chpText+=node.levelIndex / CampaignLevelNode.levelsPerChapter + 1;

        chapterText.text=chpText;
        levelNameText.text=node.levelName.ToUpper();
        levelDescriptionText.text=node.levelDescription.ToUpper();

        // Cleared first so that drawing another node does not leave earlier nodes' play actions on
        // the button.
        playButton.onClick.RemoveAllListeners ();
        playButton.onClick.AddListener (() => {
			
			// levelIndex 0 loads "CampaignLevel_1"; the prefabs are stored in CampaignLevelData
			// right after the load is requested, within the same click.
			SceneManager.LoadScene ("CampaignLevel_" + (node.levelIndex + 1));

            CampaignLevelData.weaponPrefab = node.weaponPrefab;
            CampaignLevelData.shieldPrefab = node.shieldPrefab;

        });
    }
}
