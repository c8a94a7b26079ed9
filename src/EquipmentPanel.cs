/*
 * Drives an equipment selection panel. It builds weapon and shield lists from the WeaponDatabase
 * resource, lets buttons cycle through them, and shows each chosen item's icon and spaced name. A
 * three-way switch sets the mode (0 melee, 1 distance, 2 siege), and the weapon list is filtered
 * to that mode plus All-type entries. Selection lives in w_Index and s_Index, with listIndex
 * giving the position inside the filtered list. Each button, toggle and switch change raises
 * OnValueChanged so listeners can read the public getters, and the static helpers rebuild the same
 * lists so a stored index can be resolved without a panel instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class EquipmentPanel : MonoBehaviour {

    /// <summary>
    /// Raised with no arguments; subscribers read the current selection through the properties
    /// further down.
    /// </summary>
    public delegate void EquipmentPanelEvent();
    public event EquipmentPanelEvent OnValueChanged;

    [System.Serializable]
    public class EquipmentObject
    {
        public GameObject prefab;
        public Sprite icon;
        public string name;
        public WeaponDatabase.Weapon.WType type;
        public EquipmentObject(GameObject prefab, Sprite icon, string name, WeaponDatabase.Weapon.WType type)
        {
            this.prefab = prefab;
            this.icon = icon;
            this.name = name;
            this.type = type;
        }
        /// <summary>
        /// Used for shields; type is left at the enum's default value, so shield entries carry no
        /// meaningful type.
        /// </summary>
        public EquipmentObject(GameObject prefab, Sprite icon, string name)
        {
            this.prefab = prefab;
            this.icon = icon;
            this.name = name;
        }
        public EquipmentObject() { }
    }

    [Header("Background_Melee")]
    public Image weaponImage;
    public Image shieldImage;
    public Text weaponText;
    public Text shieldText;

    /// <summary>
    /// Weapons are stored in sorted order, not database order, so w_Index only matches indexes
    /// produced by the same sort (see getWeaponFromIndex). Shields keep database order with None
    /// appended last.
    /// </summary>
    [HideInInspector] public EquipmentObject[] weapons;
    [HideInInspector] public EquipmentObject[] shields;

    /// <summary>
    /// Index into the sorted weapons array; the selection methods keep it equal to
    /// currentAllowedIds[listIndex].
    /// </summary>
    [HideInInspector]
    public int w_Index;
    [HideInInspector]
    public int s_Index;
    /// <summary>
    /// Position inside currentAllowedIds; filterAllowedIds resets it to 0.
    /// </summary>
    int listIndex;

    public Button wUpButton;
    public Button wDownButton;
    public Button sUpButton;
    public Button sDownButton;

    [Header("ArmorUI")]
    public Toggle helmetToggle;
    public Toggle chestPlateToggle;
    public Toggle heavyChestPlateToggle;
    public Toggle armPlateToggle;
    public Toggle legPlateToggle;

    [Header("AnimalRiding")]
    public Toggle useHorseToggle;
    public Toggle armoredHorseToggle;
    public Toggle useElephantToggle;

    [Header("ControlUI")]
    public UI_SwitchThree uiSwitch;

    [Header("Other")]
    public Text warningText;

    /// <summary>
    /// Indexes into weapons whose type matches the current switch mode or is All; rebuilt by
    /// filterAllowedIds.
    /// </summary>
    List<int> currentAllowedIds = new List<int>();

    void Awake() {
        WeaponDatabase.Weapon[] warriorWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;
        WeaponDatabase.Shield[] warriorShields = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").shields;
        // One extra slot in each array holds the None entry.
        weapons = new EquipmentObject[warriorWeapons.Length + 1]; //Add None Weapon
        shields = new EquipmentObject[warriorShields.Length + 1]; //Add None Shield
        for (int i = 0; i < weapons.Length -1; i++)
        {
            weapons[i] = new EquipmentObject(warriorWeapons[i].prefab, warriorWeapons[i].icon, warriorWeapons[i].name, warriorWeapons[i].type);
        }
        for (int i = 0; i < shields.Length - 1; i++)
        {
            shields[i] = new EquipmentObject(warriorShields[i].prefab, warriorShields[i].icon, warriorShields[i].name);
        }

        //Add None
        weapons[weapons.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);
        shields[shields.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_Shield_None"), "None");
        // OrderBy on a bool key puts false before true and is stable. This yields other types
        // first, then All (including None), then Siege, then Distance, then Melee, each group in
        // database order. The None weapon is therefore not the last element, unlike the None
        // shield.
        weapons = weapons.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();

        // Builds the allowed list before anything reads listIndex or currentAllowedIds; it runs
        // before the switch listener exists, so it uses the switch's starting value.
        filterAllowedIds();
        // On a mode change the filter puts listIndex back at 0, so the weapon first falls back to
        // the first allowed entry and the shield to None. The per-mode defaults are tried
        // afterwards; a name that is not found leaves the fallback, and siege mode always keeps
        // it.
        uiSwitch.onValueChanged.AddListener(a =>
        {
            //Change Weapon List and UI elements to WeaponType List
            filterAllowedIds();
            UpdateLayout();
            w_Index = currentAllowedIds[listIndex];
            // Shields are unsorted, so the last index is always the None shield.
            s_Index = shields.Length - 1; //None Shield
            if(uiSwitch.Value == 0) //Melee
            {
                // This lookup only finds names inside the melee-or-All list built just above.
                trySelectWeaponByName("Sword");
                trySelectShieldByName("Shield3");
            }
            else if(uiSwitch.Value == 1)
            {
                trySelectWeaponByName("Bow");
            }
            updateVisuals();

            // Raised after the visuals refresh, so listeners see the new mode and defaults.
            if (OnValueChanged != null)
                OnValueChanged();
        });

        wUpButton.onClick.AddListener(w_Up);
        wDownButton.onClick.AddListener(w_Down);
        sUpButton.onClick.AddListener(s_Up);
        sDownButton.onClick.AddListener(s_Down);

        helmetToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });
        chestPlateToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });
        heavyChestPlateToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });
        armPlateToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });
        legPlateToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });

        // Horse and elephant both block siege: while either is on, the right-side option (value 2)
        // is disabled and a current siege choice is moved back to value 0. The armored horse
        // option can be changed only while the horse toggle is on.
        useHorseToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
            if (useHorseToggle.isOn)
                armoredHorseToggle.interactable = true;
            else
                armoredHorseToggle.interactable = false;
            if (!useHorseToggle.isOn && !useElephantToggle.isOn)
            {
                uiSwitch.rightSideOption.GetComponent<UI_SwitchThreeItem>().setInteractable(true);
            }
            else
            {
                uiSwitch.rightSideOption.GetComponent<UI_SwitchThreeItem>().setInteractable(false);
                if (uiSwitch.Value == 2)
                    uiSwitch.setValue(0);
            }
        });
        armoredHorseToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
        });
        // Starts disabled; only the horse listener enables it.
        armoredHorseToggle.interactable = false;

        useElephantToggle.onValueChanged.AddListener(a =>
        {
            if (OnValueChanged != null)
                OnValueChanged();
            if (!useHorseToggle.isOn && !useElephantToggle.isOn)
            {
                uiSwitch.rightSideOption.GetComponent<UI_SwitchThreeItem>().setInteractable(true);
            } else
            {
                uiSwitch.rightSideOption.GetComponent<UI_SwitchThreeItem>().setInteractable(false);
                if (uiSwitch.Value == 2)
                    uiSwitch.setValue(0);
            }
        });
        

        // Hidden here; updateVisuals decides whether it shows.
        if (warningText != null)
            warningText.gameObject.SetActive(false);
       
        // Initial selection. If no allowed weapon is named Sword, w_Index keeps its current value
        // and listIndex stays 0.
        trySelectWeaponByName("Sword");
        updateVisuals();
    }

    /// <summary>
    /// Returns null when the None entry is selected.
    /// </summary>
    public GameObject selectedWeaponPrefab { get { return weapons[w_Index].prefab; } }
    public GameObject selectedShieldPrefab { get { return shields[s_Index].prefab; } }
    public bool useHelmet { get { return helmetToggle.isOn; } }
    public bool useChestPlate { get { return chestPlateToggle.isOn; } }
    public bool useHeavyChestPlate { get { return heavyChestPlateToggle.isOn; } }
    public bool useArmPlate { get { return armPlateToggle.isOn; } }
    public bool useLegPlate { get { return legPlateToggle.isOn; } }
    public bool useHorse { get { return useHorseToggle.isOn; } }
    public bool armoredHorse { get { return armoredHorseToggle.isOn; } }
    public bool useElephant { get { return useElephantToggle.isOn; } }
    /// <summary>
    /// Maps the switch value to a weapon type; any value outside 0–2 gives All.
    /// </summary>
    public WeaponDatabase.Weapon.WType currentWeaponType
    {
        get
        {
            if (uiSwitch.Value == 0)
                return WeaponDatabase.Weapon.WType.Melee;
            else if (uiSwitch.Value == 1)
                return WeaponDatabase.Weapon.WType.Distance;
            else if (uiSwitch.Value == 2)
                return WeaponDatabase.Weapon.WType.Siege;
            return WeaponDatabase.Weapon.WType.All;
        }
    }
   
    //If possible, only change the w_Index to a given index
    public void trySelectWeaponByName(string name)
    {
        // Searches only the filtered list, so a name outside the current mode is ignored. It sets
        // listIndex and w_Index together so up/down cycling continues from the match. No event is
        // raised.
        for (int i = 0; i < currentAllowedIds.Count; i++)
        {
            if(weapons[currentAllowedIds[i]].name == name)
            {
                listIndex = i;
                w_Index = currentAllowedIds[i];
                updateVisuals();
                break;
            }
        }
    }
    /// <summary>
    /// Takes the first allowed entry of type All; the None weapon has that type, and the sort keeps
    /// All entries together.
    /// </summary>
    public void trySelectNoneWeapon()
    {
        for (int i = 0; i < currentAllowedIds.Count; i++)
        {
            if (weapons[currentAllowedIds[i]].type == WeaponDatabase.Weapon.WType.All)
            {
                listIndex = i;
                w_Index = currentAllowedIds[i];
                updateVisuals();
                break;
            }
        }
    }
    /// <summary>
    /// Searches every shield regardless of mode; the first match wins and no event is raised.
    /// </summary>
    public void trySelectShieldByName(string name)
    {
        for (int i = 0; i < shields.Length; i++)
        {
            if (shields[i].name == name)
            {
                s_Index = i;
                updateVisuals();
                break;
            }
        }
    }
    public void trySelectNoneShield()
    {
        for (int i = 0; i < shields.Length; i++)
        {
            if (shields[i].name == "None")
            {
                s_Index = i;
                updateVisuals();
                break;
            }
        }
    }

    /// <summary>
    /// Shield image, label and buttons appear only in melee mode.
    /// </summary>
    void UpdateLayout()
    {
        if (uiSwitch.Value == 0)
        {
            shieldImage.gameObject.SetActive(true);
            shieldText.gameObject.SetActive(true);
            sUpButton.gameObject.SetActive(true);
            sDownButton.gameObject.SetActive(true);
        } else
        {
            shieldImage.gameObject.SetActive(false);
            shieldText.gameObject.SetActive(false);
            sUpButton.gameObject.SetActive(false);
            sDownButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each entry is null-checked before its type is read. A switch value outside 0–2 leaves the
    /// list empty, and the cycling methods then fail on currentAllowedIds[0].
    /// </summary>
    void filterAllowedIds()
    {
        currentAllowedIds.Clear();
        listIndex = 0;
        for (int i = 0; i < weapons.Length; i++)
        {
            if(weapons[i] != null)
            {
                if (uiSwitch.Value == 0) //Melee
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Melee || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
                else if (uiSwitch.Value == 1) //Distance
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Distance || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
                else if (uiSwitch.Value == 2) //Siege
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Siege || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Public entry point to the private refresh.
    /// </summary>
    public void UpdateVisuals()
    {
        updateVisuals();
    }

    /// <summary>
    /// Steps forward with wraparound: with 3 allowed ids and listIndex 2, it becomes 3, exceeds 2,
    /// and wraps to 0. The event is raised before the visuals refresh.
    /// </summary>
    public void w_Down()
    {
        listIndex += 1;
        if (listIndex > currentAllowedIds.Count - 1)
            listIndex = 0;
        w_Index = currentAllowedIds[listIndex];

        if (OnValueChanged != null)
            OnValueChanged();
        updateVisuals();
    }
    /// <summary>
    /// Steps backward: listIndex 0 becomes -1 and wraps to Count - 1.
    /// </summary>
    public void w_Up()
    {
        listIndex -= 1;
        if (listIndex < 0)
            listIndex = currentAllowedIds.Count - 1;
        w_Index = currentAllowedIds[listIndex];

        if (OnValueChanged != null)
            OnValueChanged();
        updateVisuals();
    }

    /// <summary>
    /// Cycles through every shield including None, with no mode filter; past the last index it
    /// wraps to 0.
    /// </summary>
    public void s_Down()
    {
        s_Index += 1;
        if (s_Index > shields.Length - 1)
            s_Index = 0;

        if (OnValueChanged != null)
            OnValueChanged();
        updateVisuals();
    }
    /// <summary>
    /// At index 0 it wraps to the last shield, which is None.
    /// </summary>
    public void s_Up()
    {
        s_Index -= 1;
        if (s_Index < 0)
            s_Index = shields.Length - 1;

        if (OnValueChanged != null)
            OnValueChanged();
        updateVisuals();
    }

    /// <summary>
    /// Besides icons and labels, shows the warning only when a horse or elephant is chosen while
    /// the switch is on melee.
    /// </summary>
    void updateVisuals()
    {
        weaponImage.sprite = weapons[w_Index].icon;
        weaponText.text = "Weapon\n(" + buildName(weapons[w_Index].name) + ")";
        shieldImage.sprite = shields[s_Index].icon;
        shieldText.text = "Shield\n(" + buildName(shields[s_Index].name) + ")";
        if (warningText != null)
        {
            if (useElephant || useHorse)
            {
                if (uiSwitch.Value == 0)
                    warningText.gameObject.SetActive(true);
                else
                    warningText.gameObject.SetActive(false);
            }
            else
                warningText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Inserts a space before each uppercase letter except the first. For example, "ShortBow" gives
    /// "Short Bow", while "Shield3" is unchanged. A null name throws on source.Length.
    /// </summary>
    string buildName(string source)
    {
        string returnString = string.Empty;
        for (int i = 0; i < source.Length; i++)
        {
            if (char.IsUpper(source[i]) && i != 0)
            {
                returnString += " " + source.Substring(i, 1);
            } else
            {
                returnString += source.Substring(i, 1);
            }
        }
        return returnString;
    }

    public void close()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Lets other code raise OnValueChanged without changing the selection.
    /// </summary>
    public void invokeEventFromOutside()
    {
        if (OnValueChanged != null)
            OnValueChanged();
    }
    /// <summary>
    /// Rebuilds the weapon list with the same None entry and sort as Awake, so an index saved from
    /// w_Index resolves to the same prefab. An index of -1 means no weapon and returns null. The
    /// database is loaded again on each call.
    /// </summary>
    public static GameObject getWeaponFromIndex(int index)
    {
        if (index == -1)
            return null;
        WeaponDatabase.Weapon[] warriorWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;
        EquipmentObject[] weaponList = new EquipmentObject[warriorWeapons.Length + 1]; //Add None Weapon
        for (int i = 0; i < weaponList.Length - 1; i++)
        {
            weaponList[i] = new EquipmentObject(warriorWeapons[i].prefab, warriorWeapons[i].icon, warriorWeapons[i].name, warriorWeapons[i].type);
        }
        //Add None
        weaponList[weaponList.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);
        weaponList = weaponList.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();
        return weaponList[index].prefab;
    }
    /// <summary>
    /// Shields are not sorted here, matching the shields array in Awake, so s_Index values map
    /// directly; -1 returns null.
    /// </summary>
    public static GameObject getShieldFromIndex(int index)
    {
        if (index == -1)
            return null;
        WeaponDatabase.Shield[] warriorShields = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").shields;
        EquipmentObject[] shieldList = new EquipmentObject[warriorShields.Length + 1]; //Add None Shield
        for (int i = 0; i < shieldList.Length - 1; i++)
        {
            shieldList[i] = new EquipmentObject(warriorShields[i].prefab, warriorShields[i].icon, warriorShields[i].name);
        }
        shieldList[shieldList.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_Shield_None"), "None");
        return shieldList[index].prefab;
    }
    /// <summary>
    /// Uses the same rebuild and sort as getWeaponFromIndex so indexes line up; -1 maps to All.
    /// </summary>
    public static WeaponDatabase.Weapon.WType getWeaponTypeFromIndex(int index)
    {
        if (index == -1)
            return WeaponDatabase.Weapon.WType.All;
        WeaponDatabase.Weapon[] warriorWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;
        EquipmentObject[] weaponList = new EquipmentObject[warriorWeapons.Length + 1]; //Add None Weapon
        for (int i = 0; i < weaponList.Length - 1; i++)
        {
            weaponList[i] = new EquipmentObject(warriorWeapons[i].prefab, warriorWeapons[i].icon, warriorWeapons[i].name, warriorWeapons[i].type);
        }
        //Add None
        weaponList[weaponList.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);
        weaponList = weaponList.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege).ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();
        return weaponList[index].type;
    }
}
