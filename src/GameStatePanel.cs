/*
 * Shows live unit counts: finds the object named "UnitManager" at start, then copies its blue and
 * red totals into two labels every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStatePanel : MonoBehaviour
{
	public Text blueAmountText;
	public Text redAmountText;
	UnitManager unitManager;

	void Start ()
	{
		unitManager = GameObject.Find("UnitManager").GetComponent<UnitManager>();

	}
	
	void Update ()
    {
		blueAmountText.text = unitManager.blueUnitsAmount.ToString();
		redAmountText.text = unitManager.redUnitsAmount.ToString();
	}
}
