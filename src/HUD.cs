/*
 * Keeps the on-screen HUD in step with the game each frame. It tints the crosshair while the aim
 * key is held, looks up the movement controller when it has none, fills the player and animal
 * health bars, and stacks the visible notices into a column. Other scripts drive the notices
 * through the show and hide methods. Update never turns a notice on; it only moves notices that
 * are already active, apart from the animal health bar, which it shows and hides itself. Start
 * hides everything first, so nothing depends on how the scene was saved. Reload progress comes
 * either from repeated showReloadInfo calls or from the autoLerpReload coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HUD : MonoBehaviour 
{
    [Header("Crosshair")]
    public Image crosshair;
    public Color crosshairDefaultColor;
    public Color crosshairAimColor;

    [Header("PickupNote")]
    public Image pickUpNotice;
    public Text pickUpText;
    public Image pickUpShieldNotice;
    public Text pickUpShieldText;
    [Header("BowCrosshair")]
    public Image bowCrosshair;
    [Header("KeyNotice")]
    public GameObject keyNotice;
    [Header("ReloadProgress")]
    public GameObject reloadBackground;
    public Image reloadProgress;
    [Header("SiegeWeaponNote")]
    public GameObject siegeNoticeBackground;
    public Text siegeNoticeText;
    [Header("AnimalNotice")]
    public GameObject animalNoticeBackground;
    public Text animalNoticeText;
    [Header("Health")]
    public Image healthProgress;
    [Header("AnimalHealth")]
    public Image animalHealthProgress;
    // Private
    private Vector2 originalBowCrosshairPos;


    public Vector2[] hudMessagePositions;
    private CharacterMovementController character;

    /// <summary>
    /// These flags use activeInHierarchy, which is false when the object or any parent is inactive,
    /// so a notice under a hidden parent gets no slot in the column built in Update.
    /// </summary>
    private bool weaponNoticeActive
    {
        get
        {
            return pickUpNotice.gameObject.activeInHierarchy;
        }
    }
    private bool shieldNoticeActive
    {
        get
        {
            return pickUpShieldNotice.gameObject.activeInHierarchy;
        }
    }
    private bool siegeNoticeActive
    {
        get
        {
            return siegeNoticeBackground.gameObject.activeInHierarchy;
        }
    }
    private bool animalNoticeActive
    {
        get
        {
            return animalNoticeBackground.gameObject.activeInHierarchy;
        }
    }
    /// <summary>
    /// The animal health bar is shown and hidden through its parent object, so its state is read
    /// there too.
    /// </summary>
    private bool animalHealthActive
    {
        get
        {
            return animalHealthProgress.transform.parent.gameObject.activeInHierarchy;
        }
    }

    void Start() 
    {
        hidePickupInfo();
        hidePickupShieldInfo();
        hideBowCrosshair();
        hideReloadInfo();
        hideSiegeInfo();
        hideAnimalInfo();
        keyNotice.SetActive(false);

        // This is recorded after the hide calls. SetActive does not change anchoredPosition, so
        // this is the layout position that cameraViewChanged restores outside first-person view.
        originalBowCrosshairPos = bowCrosshair.GetComponent<RectTransform>().anchoredPosition;
    }

    void Update()
    {
        if (Input.GetKey(Controls.aimKey))
        {
            crosshair.color = crosshairAimColor;
        }
        else
        {
            crosshair.color = crosshairDefaultColor;
        }
        // The search repeats every frame while no controller exists. When HealthComponent destroys
        // the controller on death, Unity's null comparison reports it as null, so the HUD searches
        // again and, finding none, shows an empty bar.
        if (character == null)
        {
            findCharacter();
        }
        // Set player health bar
        if(character != null)
        {
            if(character.GetComponent<HealthComponent>() != null)
            {
                // Health is divided by maxHealth as floats, so 75 of 100 gives 0.75. A character
                // without HealthComponent shows an empty bar.
                healthProgress.fillAmount = character.GetComponent<HealthComponent>().Health / character.GetComponent<HealthComponent>().maxHealth;
            } else
            {
                healthProgress.fillAmount = 0;
            }

            // Set animal health bar
            if (character.Animal != null)
            {
                // animalHealth
                if (!animalHealthActive)
                {
                    // The bar is switched on only when it was off, so SetActive is not called
                    // every frame.
                    animalHealthProgress.transform.parent.gameObject.SetActive(true);
                }
                if (character.Animal.GetComponent<HealthComponent>() != null)
                {
                    animalHealthProgress.fillAmount = character.Animal.GetComponent<HealthComponent>().Health / character.Animal.GetComponent<HealthComponent>().maxHealth;
                }
                else
                {
                    animalHealthProgress.fillAmount = 0;
                }
            }
            // Remove shown animalHealth bar
            else if (animalHealthActive)
            {
                animalHealthProgress.transform.parent.gameObject.SetActive(false);
            }
        } else
        {
            // With no controller, both bars are cleared and the animal notice is hidden as well.
            healthProgress.fillAmount = 0;
            animalHealthProgress.transform.parent.gameObject.SetActive(false);
            hideAnimalInfo();
        }

        // Move hud message
        Vector2 hudPos = new Vector2(200, -55);
        // Animal Health bar
        if (animalHealthActive)
        {
            // hudPos is a cursor that starts at (200, -55). Each active element is placed at it
            // and the cursor then moves down, so hidden elements leave no gap. The animal bar sits
            // 10 units above the cursor, at y -45 on the first slot, and the next element starts
            // its own height lower.
            animalHealthProgress.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(hudPos.x, hudPos.y + 10f);
            hudPos.y -= animalHealthProgress.transform.parent.GetComponent<RectTransform>().sizeDelta.y;
        }
        // Weapon note
        if (weaponNoticeActive)
        {
            pickUpNotice.GetComponent<RectTransform>().anchoredPosition = hudPos;
            hudPos.y -= pickUpShieldNotice.GetComponent<RectTransform>().sizeDelta.y;
        }
        // Shield note
        if (shieldNoticeActive)
        {
            pickUpShieldNotice.GetComponent<RectTransform>().anchoredPosition = hudPos;
            hudPos.y -= pickUpShieldNotice.GetComponent<RectTransform>().sizeDelta.y;
        }
        // Siege note
        if (siegeNoticeActive)
        {
            siegeNoticeBackground.GetComponent<RectTransform>().anchoredPosition = hudPos;
            hudPos.y -= pickUpShieldNotice.GetComponent<RectTransform>().sizeDelta.y;
        }
        // Animal note
        if (animalNoticeActive)
        {
            animalNoticeBackground.GetComponent<RectTransform>().anchoredPosition = hudPos;
            hudPos.y -= pickUpShieldNotice.GetComponent<RectTransform>().sizeDelta.y;
        }
    }

    private void findCharacter()
    {
        character = FindObjectOfType<CharacterMovementController>();
    }

    public void showPickupInfo(Weapon weapon)
    {
        // The Text component is enabled separately because hidePickupInfo disables it as well as
        // the notice object.
        pickUpNotice.gameObject.SetActive(true);
        pickUpText.enabled = true;
        string weaponName = weapon.name;
        // Instantiated objects carry a "(Clone)" suffix, which is cut off, so "Sword(Clone)" shows
        // as "Sword".
        if (weaponName.Contains("(Clone)"))
        {
            weaponName = weaponName.Remove(weaponName.IndexOf("(Clone)"));
        }
        pickUpText.text = "Press " + Controls.pickupWeaponKey + " to pick up " + weaponName;
        
    }

    public void hidePickupInfo()
    {
        pickUpNotice.gameObject.SetActive(false);
        pickUpText.enabled = false;
    }

    public void showPickupShieldInfo(Shield shield)
    {
        pickUpShieldNotice.gameObject.SetActive(true);
        pickUpShieldText.enabled = true;
        string shieldName = shield.name;
        if (shieldName.Contains("(Clone)"))
        {
            shieldName = shieldName.Remove(shieldName.IndexOf("(Clone)"));
        }
        pickUpShieldText.text = "Press " + Controls.pickupShieldKey + " to pick up " + shieldName;
    }

    public void hidePickupShieldInfo()
    {
        pickUpShieldNotice.gameObject.SetActive(false);
        pickUpShieldText.enabled = false;
    }

    public void showBowCrosshair()
    {
        bowCrosshair.gameObject.SetActive(true);
    }

    public void hideBowCrosshair()
    {
        bowCrosshair.gameObject.SetActive(false);
    }

    public void showKeyNotice()
    {
        keyNotice.SetActive(true);
    }

    private void hideKeyNotice()
    {
        keyNotice.SetActive(false);
    }

    /// <summary>
    /// <para>Show the progress of your reload animation</para>
    /// </summary>
    /// <param name="currentValue">Current value of your reload timer</param>
    /// <param name="startValue">Start value of your reload timer</param>
    public void showReloadInfo(float currentValue, float startValue)
    {
        reloadBackground.SetActive(true);
        // The bar counts down. With startValue 2 and currentValue 0.5, it is 1 - 0.25 = 0.75 full,
        // and it becomes full when currentValue reaches 0.
        reloadProgress.fillAmount = 1 - (currentValue / startValue);
    }

    public void hideReloadInfo()
    {
        reloadBackground.SetActive(false);
    }

    public void showSiegeInfo(bool enter, string siegeWeaponName)
    {
        siegeNoticeBackground.SetActive(true);
        if (enter)
        {
            // enter picks the wording: true offers to use the weapon, false to leave it.
            siegeNoticeText.text = "Press " + Controls.siegeWeaponKey + " to use " + siegeWeaponName;
        }
        else
        {
            siegeNoticeText.text = "Press " + Controls.siegeWeaponKey + " to leave " + siegeWeaponName;
        }
    }

    public void hideSiegeInfo()
    {
        siegeNoticeBackground.SetActive(false);
    }

    public void showAnimalInfo(bool enter, string animalName)
    {
        animalNoticeBackground.SetActive(true);
        if (enter)
        {
            animalNoticeText.text = "Press " + Controls.animalKey + " to use " + animalName;
        }
        else
        {
            animalNoticeText.text = "Press " + Controls.animalKey + " to leave " + animalName;
        }
    }

    public void hideAnimalInfo()
    {
        animalNoticeBackground.SetActive(false);
    }

    public void cameraViewChanged(bool isFps)
    {
        if (isFps)
        {
            // First-person view centres the bow crosshair on its anchor; other views put back the
            // position recorded in Start.
            bowCrosshair.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            bowCrosshair.GetComponent<RectTransform>().anchoredPosition = originalBowCrosshairPos;
        }
    }

    public void autoLerpReload(float reloadTime)
    {
        // Unity's string overload of StopCoroutine stops only coroutines started by name, which is
        // why the start below also uses the name. A new call therefore restarts the bar from zero
        // instead of running two at once.
        StopCoroutine("reloadLerp");
        StartCoroutine("reloadLerp", reloadTime);
    }

    IEnumerator reloadLerp(float reloadTime)
    {
        float currentReloadTime = 0f;
        while(true)
        {
            // The background is switched on every frame, so a hideReloadInfo call during the run
            // is undone on the next frame.
            reloadBackground.SetActive(true);
            // Unlike showReloadInfo, this counts up: with reloadTime 2, the bar is half full after
            // one second. It hides itself once the elapsed time passes reloadTime.
            reloadProgress.fillAmount = currentReloadTime / reloadTime;
            currentReloadTime += Time.deltaTime;

            if(currentReloadTime > reloadTime)
            {
                reloadBackground.SetActive(false);
                yield break;
            }

            yield return null;
        }

    }
}
