/*
 * Sets up a campaign level and decides when it ends. Start builds the scene: it adds the wall
 * frame, generates grass and stones, picks the terrain material and equips the player from
 * CampaignLevelData. It also gives one eligible red unit a KeyOwner and turns the red units
 * towards the player. Each frame, Update watches the player: losing the player or its controller
 * ends the game as a loss, and reaching the target marker ends it as a win. Carrying a key near
 * the campaign wall opens both doors once, and gameFinished stops the end checks from firing
 * again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static CustomBattleData;

public class CampaignController : MonoBehaviour
{
    public CampaignEndGamePanel endGamePanel;
    public RandomEnvironmentGenerator environmentGenerator;

    [Header("CampaignWall")]
    public GameObject campaignWall;

    public Animation door1Animation;
    public Animation door2Animation;
    public bool opened = false;

    [Header("Level Settings")]
    public CustomTerrainData.TerrainType terrainType;
    private GameObject targetMarker;
    private GameObject player;

    private bool gameFinished = false;

    public bool lastLevel;

    
    void Start()
    {

        GameObject wall = (GameObject)Instantiate(Resources.Load("Prefabs/CampaignWallFrame"));

        wall.transform.position = new Vector3(wall.transform.position.x, wall.transform.position.y - 1, wall.transform.position.z);

        targetMarker = GameObject.Find("TargetMarker");

        player = FindObjectOfType<CharacterMovementController>().gameObject;


        // Each generator call gets a fresh random seed from -100000 up to but not including
        // 100000, so grass and stones vary between runs.
        environmentGenerator.createGrass(GameObject.Find("TerrainPlane"), new System.Random().Next(-100000, 100000), true, terrainType, 165, 50, 1000, new bool[] { true });
        environmentGenerator.createSmallStones(GameObject.Find("TerrainPlane"), new System.Random().Next(-100000, 100000), true, terrainType, 165, 50, 200, new bool[] { true });

        switch (terrainType)
        {
            case CustomTerrainData.TerrainType.Grassland:
                GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.grasslandTerrainMaterial;
                break;

            case CustomTerrainData.TerrainType.Desert:
                GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.desertTerrainMaterial;
                break;
            case CustomTerrainData.TerrainType.Snow:
                GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.snowTerrainMaterial;
                break;
            case CustomTerrainData.TerrainType.RedKingdom:
                GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.redKingdomTerrainMaterial;
                break;
            default:
                break;
        }

        // A weapon is given only when the level data carries one. Any shield the player already
        // has is removed in both branches and replaced only when a shield prefab is set.
        if (CampaignLevelData.weaponPrefab != null)
        {
            GameObject weapon = Instantiate(CampaignLevelData.weaponPrefab);
            player.GetComponent<CharacterMovementController>().pickupWeapon(weapon.GetComponent<Weapon>());
        }

        if (CampaignLevelData.shieldPrefab != null)
        {
            if(player.GetComponentInChildren<Shield>() != null)
            {
                Destroy(player.GetComponentInChildren<Shield>().gameObject);
            }
            GameObject shield = Instantiate(CampaignLevelData.shieldPrefab);
            player.GetComponent<CharacterMovementController>().pickupShield(shield.GetComponent<Shield>());
        }
        else
        {
            if (player.GetComponentInChildren<Shield>() != null)
            {
                Destroy(player.GetComponentInChildren<Shield>().gameObject);
            }
        }

        FindObjectOfType<UnitManager>().StartWork();


        // Only red units take part in the key draw and in the AI changes below.
        Unit[] units = FindObjectsOfType<Unit>().Where(n => n.unitType == Unit.UnitType.Red).ToArray();
        
        //key
        if (!lastLevel)
        {
            // Key candidates exclude catapults, ballistas, hwachas and anything at a world height
            // of 10 or more; comparing a Unity component with false works as a null test. If none
            // qualify, no key is given.
            Unit[] keyCandidates = units.Where(n => n.GetComponent<Catapult_AI>() == false
            && n.GetComponent<Ballista_AI>() == null
            && n.GetComponent<Hwacha_AI>() == null
            && n.transform.position.y < 10).ToArray();
            if (keyCandidates.Length > 0)
                keyCandidates[new System.Random().Next(0, keyCandidates.Length)].gameObject.AddComponent<KeyOwner>();
        }

        CharacterMovementController playerController = FindObjectOfType<CharacterMovementController>();

        for (int i = 0; i < units.Length; i++)
        {
            // Red units follow from twice their configured distance and do not move slowly towards
            // far targets.
            units[i].GetComponent<AI>().followDistance *= 2;
            units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;

            if(units[i].GetComponent<Catapult_AI>() == null && units[i].GetComponent<Ballista_AI>() == null && units[i].GetComponent<Hwacha_AI>() == null && units[i].GetComponent<Horse_AI>() == null && units[i].GetComponent<Elephant_AI>() == null)
            {
                // This half-turn is overwritten by the facing rotation below whenever a player
                // controller exists, so it only takes effect without one.
                units[i].transform.Rotate(0, 180, 0);
            }

            if (playerController != null)
            {
                if (units[i].GetComponent<AI>().GetComponent<AI>().correctAngle)
                {
                    // Each unit turns to face the player; correctAngle models get 90 degrees more.
                    units[i].transform.rotation = Quaternion.Euler(0, Quaternion.LookRotation(playerController.transform.position - units[i].transform.position).eulerAngles.y + 90, 0);
                }
                else
                {
                    units[i].transform.rotation = Quaternion.Euler(0, Quaternion.LookRotation(playerController.transform.position - units[i].transform.position).eulerAngles.y, 0);
                }
            }
        }

    }

    void Update()
    {
        if (!gameFinished)
        {

            // The loss check runs before the win check, so a player destroyed on the marker still
            // loses; the next-level button is disabled only on a loss.
            if (player == null || player.GetComponent<CharacterMovementController>() == null)
            {
                //lost
                endGamePanel.endGame(EndGamePanel.deathMessages[new System.Random().Next(0, EndGamePanel.deathMessages.Length)], endGamePanel.redWinColor);
                endGamePanel.nextLevelButton.interactable = false;
                gameFinished = true;
                return;
            }
            else
            {
                // Winning needs the player within 2.75 units of TargetMarker, and the active
                // scene's name is reported as the finished level.
                if (Vector3.Distance(player.transform.position, targetMarker.transform.position) < 2.75f)
                {
                    //win
                    endGamePanel.endGame("You won", endGamePanel.goodColor);
                    CampaignLevelSelection.LevelFinished(SceneManager.GetActiveScene().name);
                    gameFinished = true;
                    return;
                }
            }

            if(player.GetComponent<KeyOwner>() != null && !lastLevel)
            {
                // opened keeps the door animations from restarting on later frames while the key
                // holder stays near the wall.
                if(Vector3.Distance(player.transform.position, campaignWall.transform.position) < 7.5f && !opened)
                {
                    opened = true;
                    door1Animation.Play();
                    door2Animation.Play();
                }
            }
        }

    }
}
