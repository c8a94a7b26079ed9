/*
 * Panel that captures a new key for one control. Init loads the current binding and Update records
 * the last key pressed. Confirm writes the key into Controls, refreshes every KeyButton, saves,
 * and has KeySettings recheck for clashes before closing. Cancel only closes, leaving Controls
 * untouched.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class KeyListener : MonoBehaviour {

	public Button confirmKeyButton;
	public Button cancelKeyButton;
	public Text optionNameText;
	public Text currentKeyText;
    
	private KeyCode currentCode;
	private string currentControlsName;
    private string currentDisplayName;
    private string currentControlsDescription;

    void OnEnable()
    {
        FindObjectOfType<Tooltip>().hideTooltip();
    }
    
	void Start()
	{
		confirmKeyButton.onClick.AddListener(() => {
			KeyButton.setValue(currentCode, currentControlsName);
			foreach(KeyButton button in FindObjectsOfType<KeyButton>()) { button.updateVisuals(); }
			Controls.saveControls();
			FindObjectOfType<KeySettings>().legalKeyAssigned();
			gameObject.SetActive(false);
		});

		cancelKeyButton.onClick.AddListener(() => { gameObject.SetActive(false); });
	}
    
	void Update()
	{
		// Keys are not polled while the pointer is over either button. Mouse buttons are KeyCodes
		// too, so a click on confirm would otherwise be recorded as the new key.
		if (!confirmKeyButton.GetComponent<MouseHoverDetection>().IsMouseOverGameObject &&
            !cancelKeyButton.GetComponent<MouseHoverDetection>().IsMouseOverGameObject)
		{
			foreach(KeyCode code in Enum.GetValues(typeof(KeyCode)))
			{
				// Every KeyCode value is tested; if several go down in one frame, the last one in
				// enum order wins.
				if (Input.GetKeyDown(code)) 
				{ 
					currentCode = code;
					drawVisuals(code);
				}
			}
		}
	}

	public void Init(string controlsName, string controlsDescription, string displayName)
	{
		currentControlsName = controlsName;
        currentDisplayName = displayName;
        currentControlsDescription = controlsDescription;
        currentCode = KeyButton.getValue(controlsName);
        drawVisuals(currentCode);
    }

	private void drawVisuals(KeyCode code) 
	{
        optionNameText.text = "<size=37>" + currentDisplayName + "|</size><i>" + currentControlsDescription + "</i>" + "\n<color=red>Press any key...</color>";
		currentKeyText.text = code.ToString();
    }
}
