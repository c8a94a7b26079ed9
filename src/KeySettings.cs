/*
 * Runs the key-binding screen. Restoring defaults saves and redraws all buttons, and leaving for
 * the main menu is refused with a warning panel while legalKeyAssigned finds a clash.
 * legalKeyAssigned also colours each clashing button red, using the first KeyButton's colours as
 * the normal look, so the scene needs at least one KeyButton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class KeySettings : MonoBehaviour {

	public Button restoreDefaultsButton;
	public Button backToMenuButton;
    public GameObject illegalKeyAssignmentPanel;

    private ColorBlock defaultColor;

	void Start()
	{
		restoreDefaultsButton.onClick.AddListener(() => 
		{
			Controls.restoreDefaults();
			Controls.saveControls();
			foreach(KeyButton button in FindObjectsOfType<KeyButton>()) { button.updateVisuals(); }
            legalKeyAssigned();
        });

		backToMenuButton.onClick.AddListener(() => 
		{
            if (!legalKeyAssigned())
            {
                illegalKeyAssignmentPanel.SetActive(true);
                return;
            }
            SceneManager.LoadScene("MainMenu");
		});

        defaultColor = FindObjectsOfType<KeyButton>()[0].GetComponent<Button>().colors;
        legalKeyAssigned();
    }

    public bool legalKeyAssigned()
    {
        bool legalKeys = true;
        KeyButton[] buttons = FindObjectsOfType<KeyButton>();
        for (int i = 0; i < buttons.Length; i++)
        {
            KeyButton problemTag = null;
            for (int k = 0; k < buttons.Length; k++)
            {
                // Buttons marked requireOtherKey are skipped on both sides. Two buttons clash only
                // within the same gameButton group, when they share a key or the first has KeyCode
                // 0. So with game buttons set to E, E and F, both E buttons turn red and F does
                // not.
                if (buttons[i] != buttons[k] && !buttons[i].requireOtherKey && !buttons[k].requireOtherKey)
                {
                    if (KeyButton.getValue(buttons[i].controlsName) == KeyButton.getValue(buttons[k].controlsName) || KeyButton.getValue(buttons[i].controlsName) == 0)
                    {
                        if (buttons[i].gameButton == buttons[k].gameButton)
                        {
                            problemTag = buttons[k];
                        }
                    }
                }
            }

            if (problemTag == null)
            {
                buttons[i].GetComponent<Button>().colors = defaultColor;
            }
            else
            {
                var c = defaultColor;
                c.normalColor = new Color(249 / 255f, 44 / 255f, 44 / 255f);
                buttons[i].GetComponent<Button>().colors = c;
                legalKeys = false;
            }
        }
        return legalKeys;
    }
}
