/*
 * A scene component that tags a unit with a team colour and a player flag; Tower and UnitManager
 * find units through it.
 */
using UnityEngine;
using System;

public class Unit : MonoBehaviour
{

	public Unit.UnitType unitType;
	public bool isPlayer;

	#region enums
	public enum UnitType
	{
		Blue,
		Red
	}

	enum AIType
	{
		Distance,
		Melee
	}

	#endregion

	private float Distance(Vector3 a, Vector3 b)
	{
		return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2) + Math.Pow(a.z - b.z, 2));
	}

	
}
