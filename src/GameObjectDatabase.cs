/*
 * Asset that holds an editable list of GameObjects for other code.
 */
using UnityEngine;

public class GameObjectDatabase : ScriptableObject
{
	public GameObject[] objects;

}
