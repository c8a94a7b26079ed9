/*
 * Builds the key binding menu under one root canvas. The rows table drives everything: each entry
 * becomes a labelled row with a tooltip and a KeyButton. Every KeyButton shares the single
 * KeyListener panel, which starts hidden. The KeySettings object is given its buttons and the
 * illegal-assignment panel, which also starts hidden and is closed by its own OK button.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The key binding menu: one row per Controls field (its Text is the name, its
    /// TextTooltip the description, its child KeyButton the key), the key listener panel, the
    /// tooltip, restore defaults, back to the menu and the illegal-assignment panel.</summary>
    static void KeySettings()
    {
        Ui.MainCamera(Vector3.zero, Vector3.zero);
        Ui.EventSystem();
        Common();
        Music();
        Transform canvas = Ui.Canvas();

        Tooltip tooltip = Ui.Rect<Tooltip>("Tooltip", canvas);
        GameObject tooltipPanel = Ui.Rect("TooltipPanel", tooltip.transform);
        tooltip.tooltipPanel = tooltipPanel;
        tooltip.tooltipText = Ui.Text("TooltipText", tooltipPanel.transform);

        // The false argument creates the listener panel inactive, so it stays hidden until
        // something enables it.
        GameObject listenerPanel = Ui.Rect("KeyListenerPanel", canvas, false);
        KeyListener listener = listenerPanel.AddComponent<KeyListener>();
        listener.optionNameText = Ui.Text("OptionNameText", listenerPanel.transform);
        listener.currentKeyText = Ui.Text("CurrentKeyText", listenerPanel.transform);
        listener.confirmKeyButton = Ui.Button("ConfirmKeyButton", listenerPanel.transform, "Confirm");
        listener.confirmKeyButton.gameObject.AddComponent<MouseHoverDetection>();
        listener.cancelKeyButton = Ui.Button("CancelKeyButton", listenerPanel.transform, "Cancel");
        listener.cancelKeyButton.gameObject.AddComponent<MouseHoverDetection>();

        string[,] rows =
        {
            { "changeViewKey", "Change view", "Switches between first and third person", "g" },
            { "increaseRangeKey", "Increase range", "Aims a siege weapon farther", "g" },
            { "decreaseRangeKey", "Decrease range", "Aims a siege weapon nearer", "g" },
            { "attackKey", "Attack", "Attacks, shoots or throws", "g" },
            { "siegeWeaponKey", "Siege weapon", "Mans or leaves a siege weapon", "g" },
            { "animalKey", "Mount", "Mounts or leaves a horse or an elephant", "g" },
            { "sprintKey", "Sprint", "Runs faster while held", "g" },
            { "aimKey", "Aim", "Aims while held", "g" },
            { "defendKey", "Defend", "Blocks while held", "g" },
            { "pickupWeaponKey", "Pick up weapon", "Picks up the weapon lying near", "g" },
            { "pickupShieldKey", "Pick up shield", "Picks up the shield lying near", "g" },
            { "dropKey", "Drop", "Drops the held weapon", "g" },
            { "deleteKey", "Delete", "Deletes the selected units in the battle editor", "e" },
            { "rotateClockwiseKey", "Rotate clockwise", "Turns the placement in the battle editor", "e" },
            { "rotateCounterclockwiseKey", "Rotate counterclockwise", "Turns the placement in the battle editor", "e" },
        };
        // GetLength(0) is the row count of the two-dimensional table, so adding a row to the table
        // is enough to add a control.
        for (int i = 0; i < rows.GetLength(0); i++)
        {
            string field = rows[i, 0];
            // This turns the field name into the object name by capitalising it and dropping its
            // last three characters, e.g. "changeViewKey" (13 chars) gives 'C' + Substring(1, 9) =
            // "ChangeView". Every field in the table ends in "Key" and needs at least 4
            // characters.
            string id = char.ToUpperInvariant(field[0]) + field.Substring(1, field.Length - 4);
            Text row = Ui.Text(id + "Row", canvas, rows[i, 1]);
            row.gameObject.AddComponent<TextTooltip>().text = rows[i, 2];
            // The empty label is not null, so Ui.Button still adds a child Text named id +
            // "KeyButtonText", e.g. "ChangeViewKeyButtonText".
            KeyButton key = Ui.Button(id + "KeyButton", row.transform, "").gameObject.AddComponent<KeyButton>();
            key.controlsName = field;
            key.keyListenerPanel = listener;
            // The fourth column is "g" or "e"; only "g" rows get gameButton true, so the three
            // battle-editor controls get false.
            key.gameButton = rows[i, 3] == "g";
        }

        KeySettings settings = Ui.Obj<KeySettings>("KeySettings");
        settings.restoreDefaultsButton = Ui.Button("RestoreDefaultsButton", canvas, "Restore defaults");
        settings.backToMenuButton = Ui.Button("BackToMenuButton", canvas, "Back");
        settings.illegalKeyAssignmentPanel = Ui.Rect("IllegalKeyAssignmentPanel", canvas, false);
        Ui.Text("IllegalKeyAssignmentText", settings.illegalKeyAssignmentPanel.transform, "Two controls share a key: give each its own key first.");
        Button ok = Ui.Button("IllegalKeyAssignmentOkButton", settings.illegalKeyAssignmentPanel.transform, "OK");
        // The panel is copied to a local so the click handler hides this same object.
        GameObject panel = settings.illegalKeyAssignmentPanel;
        ok.onClick.AddListener(() => panel.SetActive(false));
    }
}
