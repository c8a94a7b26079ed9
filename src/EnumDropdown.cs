using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A class to display a dropdown list with a given enum.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Dropdown))]
public class EnumDropdown : MonoBehaviour {

	/// <summary>
	/// Name of the Enum, which should be displayed
	/// </summary>
	[Header ("The name of the enum, which should be displayed")]
	public string targetEnum;


	/// <summary>
	/// The name of the start value of the selected enum
	/// </summary>
	[Header ("The name of the start value of the selected enum")]
	public string startValue;

	void Awake () {

		// Type.GetType finds a type only by its full name within the calling assembly or mscorlib
		// unless the name is assembly-qualified. A null result makes Enum.GetValues throw.
		Type comparisonType = getEnumType ();
		List<UnityEngine.UI.Dropdown.OptionData> enumNames = new List<UnityEngine.UI.Dropdown.OptionData>();
		foreach(var value in Enum.GetValues(comparisonType)){
			// Option order matches Enum.GetValues, which sorts by underlying value.
			enumNames.Add(new UnityEngine.UI.Dropdown.OptionData(value.ToString()));
		}
		gameObject.GetComponent<UnityEngine.UI.Dropdown>().options = enumNames;

		 // This runs after the options are replaced, so the start value is matched against the new
		 // list.
		 setValueFromString(startValue);
	}

	/// <summary>
	/// Gets the enum type as UnityEngine type of the string.
	/// </summary>
	private Type getEnumType(){
		return Type.GetType (targetEnum);
	}


	private void setValueFromString(string optionName){
		// Set the value based on the string
		if (string.IsNullOrEmpty (optionName) != true) {

			// Loop through all possible Options
			for(int i=0; i < gameObject.GetComponent<UnityEngine.UI.Dropdown>().options.Count; i++){
				
				// MEchanism to set the newly selected option
				if(gameObject.GetComponent<UnityEngine.UI.Dropdown>().options[i].text == optionName) {
					// The first matching option is used. The warning below fires only when the
					// last option is reached without a match.
					gameObject.GetComponent<UnityEngine.UI.Dropdown>().value = i;
					break;
				}else {
					// Error Message in case no value was find.
					if(i == gameObject.GetComponent<UnityEngine.UI.Dropdown>().options.Count -1){
						Debug.LogWarning ("The enum \""+targetEnum+"\" doesn't contain the value \""+optionName+"\"");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the selected enum value.
	/// </summary>
	/// <typeparam name="TEnum">The generic enum type.</typeparam>
	public TEnum getEnumValue<TEnum>(){
		// The selected option's text is parsed as TEnum. TEnum is expected to be the enum named by
		// targetEnum, or at least to have a member with the same name.
		string selectedString = gameObject.GetComponent<UnityEngine.UI.Dropdown>().options [gameObject.GetComponent<UnityEngine.UI.Dropdown>().value].text;
		Type type = getEnumType ();
		
		foreach (var t in Enum.GetValues(type)) {
			if(t.ToString() == selectedString) return (TEnum)Enum.Parse (typeof(TEnum), t.ToString());
		}
		return (TEnum)Enum.Parse (typeof(TEnum), selectedString);
	}

	/// <summary>
	/// Method to select the displayed option from a string
	/// </summary>
	/// <param name="optionName">The name of the option to select as string</param>
	public void setDisplayValue(string optionName){
		setValueFromString (optionName);
	}


}
