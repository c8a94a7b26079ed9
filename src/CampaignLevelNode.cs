/*
 * Holds one level marker's data for the campaign map; on start it labels the marker with its
 * one-based number and gives its cloth a random sway.
 */
using UnityEngine;

public class CampaignLevelNode : MonoBehaviour {

    public int levelIndex;
    public string levelName;
    [TextArea (10,10)]
    public string levelDescription;
    public Sprite levelIcon;

    public GameObject weaponPrefab;
    public GameObject shieldPrefab;

    public bool locked = false;
    /// <summary>
    /// CampaignLevelPreviewScreen divides levelIndex by this to get the chapter number.
    /// </summary>
    public const int levelsPerChapter=15;

    void Start()
    {
        TextMesh levelNumberText = new GameObject("TM_" + levelIndex).AddComponent<TextMesh>();
        levelNumberText.transform.position = gameObject.transform.position;
        // Shown number is one-based, so levelIndex 0 reads "1".
        levelNumberText.text = (levelIndex + 1).ToString();
        levelNumberText.color = new Color32(70,70,70,255);
        levelNumberText.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
        levelNumberText.fontSize = 120;

        gameObject.GetComponentInChildren<Cloth>().randomAcceleration = new Vector3(Random.Range(-1.9f, 1.9f), Random.Range(-1.9f, 1.9f), Random.Range(-1.9f, 1.9f));
    }
}
