using UnityEngine;

public class UnitFormation
{
	public enum FormationType
	{
		Square,
		Circle,
		Diamond,
		Row
	}

	public GameObject leader;
	/// <summary>
	/// Holds every unit that the leader has claimed.
	/// </summary>
	public GameObject[] units;//alle units, die sich der leader gesichert hat
	public int rowWidth;
	/// <summary>
	/// Spacing between units in the formation.
	/// </summary>
	public float unitDistance;

	public FormationType formationType;

	public Vector3 getTargetPosition(GameObject unit)
	{
		return new Vector3(0, 0, 0);
	}
}
