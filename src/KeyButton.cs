/*
 * One button in the key-binding menu, tied by name to a static KeyCode field of Controls. getValue
 * and setValue reach that field through reflection; a name with no matching field is logged and
 * reads as KeyCode 0, which is None. Clicking opens the KeyListener panel with texts taken from
 * the parent object.
 */
using UnityEngine;
using System.Reflection;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class KeyButton : MonoBehaviour 
{

	public string controlsName;
    public KeyListener keyListenerPanel;
    public bool gameButton;
    public bool requireOtherKey;

    void Start()	
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            keyListenerPanel.gameObject.SetActive(true);
            // The parent supplies both texts: its TextTooltip gives the description and its Text
            // gives the display name.
            keyListenerPanel.Init(controlsName, gameObject.transform.parent.GetComponent<TextTooltip>().text, gameObject.transform.parent.GetComponent<Text>().text);
        });

        updateVisuals();
    }

    public void updateVisuals()
    {
        gameObject.GetComponentInChildren<Text>().text = getValue(controlsName).ToString();
    }

    public static KeyCode getValue(string controlsName)
    {
        // Get the controls names
        FieldInfo fi = typeof(Controls).GetField(controlsName);

		if (fi == null) 
		{
			print(controlsName + " does not exist!");
			return 0;
		}

        return (KeyCode)fi.GetValue(null);
    }

	public static void setValue(KeyCode value, string controlsName)
	{
		// Get the controls names
		FieldInfo fi = typeof(Controls).GetField(controlsName);
		
		if (fi == null) 
		{
			print(controlsName + " does not exist!");
			return;
		}

        fi.SetValue(null, value);
    }
}
