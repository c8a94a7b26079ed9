/*
 * Builds the campaign level map from saved progress: it reads the completed count from
 * PlayerPrefs, colours and locks each node by it, and, after returning from a level, previews and
 * scrolls to the matching node. LevelFinished takes a scene name and raises the saved progress.
 */
using UnityEngine;
using System.Linq;

public class CampaignLevelSelection : MonoBehaviour {

	public CampaignLevelPreviewScreen previewScreen;


    public Material lockedMaterial;
    public Material unlockedMaterial;
    public Material currentMaterial;

    private CampaignLevelNode[] levels;
    /// <summary>
    /// Number of levels completed, which is also the index of the first unfinished node.
    /// </summary>
    private static int completedLevelIndex=0;

	void Start () {

        // On the first run 0 is stored, so only node 0 is open, as the current node.
        if (!PlayerPrefs.HasKey("CLI"))
        {
            PlayerPrefs.SetInt("CLI", 0);
        }
        else
        {
            completedLevelIndex = PlayerPrefs.GetInt("CLI");
        }

        // Sorted so that array position equals levelIndex, which the comparisons with
        // completedLevelIndex below rely on.
        levels = FindObjectsOfType<CampaignLevelNode>().OrderBy(n => n.levelIndex).ToArray();

	    for(int i=0; i<levels.Length; i++)
        {
            // With 3 completed, nodes 0 to 2 get the unlocked material, node 3 the current one,
            // and all later nodes are locked.
            if(i < completedLevelIndex)
            {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial=unlockedMaterial;
                levels[i].locked = false;
            }
            else if(i == completedLevelIndex)
            {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial=currentMaterial;
                levels[i].locked = false;
            }
            else
            {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial=lockedMaterial;
                levels[i].locked = true;
            }
        }

        // The stored index is the one-based number from the scene name, so this previews and
        // centers the camera on the node after the level just played, or on the last node after
        // the final level.
        if (CampaignEndGamePanel.lastPlayedLevelIndex != -1)
        {
            int shown = Mathf.Min(CampaignEndGamePanel.lastPlayedLevelIndex, levels.Length - 1);
            Play(levels[shown]);
            var cpos = Camera.main.transform.position;
            cpos.x = levels[shown].transform.position.x;
            Camera.main.transform.position = cpos;
        }
	}

	public static void LevelFinished(string levelName){
		int levelNumber = -1;
		// For "CampaignLevel_4" this parses 4; if parsing fails TryParse leaves 0, which never
		// exceeds the stored value.
		int.TryParse(levelName.Substring(levelName.IndexOf("CampaignLevel_") + "CampaignLevel_".Length), out levelNumber);

		// Progress only rises, so replaying an earlier level keeps later unlocks.
		if (PlayerPrefs.GetInt ("CLI") < levelNumber && levelNumber!=-1) {
			PlayerPrefs.SetInt ("CLI", levelNumber);
		}
	}

	public void Play(CampaignLevelNode node){
		previewScreen.Draw (node);
	}
}
