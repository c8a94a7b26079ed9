/*
 * Shows a panel for editing the behaviour and range settings of selected units. Init filters the
 * units, checks that they all share the same settings, and then loads the first unit's values into
 * the toggles, or locks the toggles and shows an error. Each toggle change runs changeSettings,
 * which copies every toggle onto every unit and resizes the range circles of selected units.
 * Update keeps the panel on screen beside the first unit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnitBehaviourPanel : MonoBehaviour
{
    public Toggle defaultBehaviourToggle;
    public Toggle guardModeToggle;

    public Toggle defaultRangeToggle;
    public Toggle doubleRangeToggle;
    public Toggle halfRangeToggle;
    public Toggle quarterRangeToggle;

    public Text errorText;

    public CustomBattleEditorUnit[] units;
    /// <summary>
    /// Init sets the toggles, which raises their onValueChanged events. This flag makes
    /// changeSettings return early, so loading values does not write half-loaded settings back to
    /// the units.
    /// </summary>
    private bool applyingUnitValues;

    void Start()
    {
        // When default behaviour is on, the range toggles are locked before the settings are
        // copied.
        defaultBehaviourToggle.onValueChanged.AddListener((a) =>
        {
            if (defaultBehaviourToggle.isOn)
            {
                hideRangeToggles();
            }
            else
            {
                showRangeToggles();
            }
            changeSettings();
        });
        guardModeToggle.onValueChanged.AddListener((a) => { changeSettings(); });
        defaultRangeToggle.onValueChanged.AddListener((a) => { changeSettings(); });
        doubleRangeToggle.onValueChanged.AddListener((a) => { changeSettings(); });
        halfRangeToggle.onValueChanged.AddListener((a) => { changeSettings(); });
        quarterRangeToggle.onValueChanged.AddListener((a) => { changeSettings(); });
    }

    void Update()
    {
        //sync opition posiiton to unit
        if ((units != null) && units.Length > 0)
        {
            // The screen position in pixels is divided by the canvas scale to get canvas units.
            // For example, x = 800 at scale 2 gives 400. The panel's width is then added, so the
            // panel sits to the right of the unit.
            Vector3 pos = Camera.main.WorldToScreenPoint(units[0].transform.position) / GameObject.Find("Canvas").GetComponent<RectTransform>().localScale.x;
            pos.x += gameObject.GetComponent<RectTransform>().sizeDelta.x;
            gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
        }
    }

    private void changeSettings()
    {
        // The CustomBattleEditor is searched for in the scene on each call. It is used only to
        // find the selected units and their range circles.
        var battleManager = Object.FindObjectOfType<CustomBattleEditor>();
        if (applyingUnitValues)
        {
            return;
        }
        if (units == null || units.Length == 0)
        {
            return;
        }
        foreach (var e in units)
        {
            e.defaultBehaviour = defaultBehaviourToggle.isOn;
            e.guardMode = guardModeToggle.isOn;

            e.defaultRange = defaultRangeToggle.isOn;
            e.doubleRange = doubleRangeToggle.isOn;
            e.halfRange = halfRangeToggle.isOn;
            e.quaterRange = quarterRangeToggle.isOn;

            //update unit settings visuals
            for (int i = 0; i < battleManager.selectedUnits.Length; i++)
            {
                if (e.gameObject == battleManager.selectedUnits[i])
                {
                    // followDistance is scaled only for guard-mode units without a Distance_AI.
                    // Double takes priority, then half, then quarter. For example, a distance of 3
                    // with halfRange gives 1.5 and a circle scale of (150, 150, 100).
                    float range = e.GetComponent<AI>().followDistance;
                    if (e.guardMode && e.GetComponent<Distance_AI>() == null)
                    {
                        if (e.doubleRange)
                        {
                            range *= 2;
                        }
                        else if (e.halfRange)
                        {
                            range *= 0.5f;
                        }
                        else if (e.quaterRange)
                        {
                            range *= 0.25f;
                        }
                    }
                    battleManager.unitRangeCircles[i].transform.localScale = new Vector3(100 * range, 100 * range, 100);
                }
            }
        }
    }

    public void Init(CustomBattleEditorUnit[] units)
    {
        // A previous Init may have locked the toggles or shown the error, so both are reset first.
        this.errorText.gameObject.SetActive(false);
        defaultBehaviourToggle.interactable = true;
        guardModeToggle.interactable = true;
        defaultRangeToggle.interactable = true;
        doubleRangeToggle.interactable = true;
        halfRangeToggle.interactable = true;
        quarterRangeToggle.interactable = true;
        if (units == null || units.Length == 0)
        {
            this.units = null;
            gameObject.SetActive(false);
            return;
        }

        // Custom objects, siege weapons, objects named Enemy_King and armour-bone objects are set
        // to null in place and compacted out afterwards.
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] == null)
                continue;
            if (units[i].GetComponent<CustomBattleCustomObject>() != null)
            {
                units[i] = null;
                continue;
            }
            if (units[i].GetComponent<ISiegeWeapon>() != null || units[i].name.Contains("Enemy_King"))
            {
                units[i] = null;
                continue;
            }
            if (units[i].GetComponent<CharacterArmorBones>() != null)
            {
                units[i] = null;
                continue;
            }
            try
            {
                // Every unit is compared with the first unit that was kept, since units[0] may
                // have been dropped above.
                if ((units[i] != null) && (!units.First(n => n != null).equalBehaviourValues(units[i])))
                {
                    // On a mismatch every toggle is locked, and the method returns before
                    // this.units is assigned.
                    errorText.gameObject.SetActive(true);
                    defaultBehaviourToggle.interactable = false;
                    guardModeToggle.interactable = false;
                    defaultRangeToggle.interactable = false;
                    doubleRangeToggle.interactable = false;
                    halfRangeToggle.interactable = false;
                    quarterRangeToggle.interactable = false;
                    return;
                }
            }
            catch { }
        }

        this.units = units.Where((n) => n != null).ToArray();

        // Nulls were already removed, so this holds only when the array is empty, because All
        // returns true for an empty sequence.
        if (this.units.All((n) => n == null))
        {
            gameObject.SetActive(false);
            return;
        }

        applyingUnitValues = true;

        // The toggles show the first unit's values, which the check above found equal across all
        // the kept units.
        defaultBehaviourToggle.isOn = this.units[0].defaultBehaviour;
        guardModeToggle.isOn = this.units[0].guardMode;

        defaultRangeToggle.isOn = this.units[0].defaultRange;
        doubleRangeToggle.isOn = this.units[0].doubleRange;
        halfRangeToggle.isOn = this.units[0].halfRange;
        quarterRangeToggle.isOn = this.units[0].quaterRange;

        applyingUnitValues = false;

        // Setting isOn to its current value raises no event, so the range-toggle lock is applied
        // here directly.
        if (defaultBehaviourToggle.isOn)
        {
            hideRangeToggles();
        }
        else
        {
            showRangeToggles();
        }
    }

    private void hideRangeToggles()
    {
        defaultRangeToggle.interactable = false;
        doubleRangeToggle.interactable = false;
        halfRangeToggle.interactable = false;
        quarterRangeToggle.interactable = false;
    }

    private void showRangeToggles()
    {
        defaultRangeToggle.interactable = true;
        doubleRangeToggle.interactable = true;
        halfRangeToggle.interactable = true;
        quarterRangeToggle.interactable = true;
    }
}
