using UnityEngine;
using System.Linq;


/// <summary>
/// A class that contains a list of all possible enemies</br>
/// </summary>
public class EnemyDatabase : ScriptableObject
{
	/// <summary>
	/// A array with all enemy units.
	/// </summary>
    public EnemyDatabaseEnemy[] enemies;


	/// <summary>
	/// Gets all enemies with the type red (blue units will be ignored).
	/// </summary>
	public EnemyDatabaseEnemy[] getRedUnits(){
		// Entries without a prefab are left out of every team and mode list.
		return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null).ToArray();
	}

	/// <summary>
	/// Gets all enemies with the type blue (red units will be ignored).
	/// </summary>
	public EnemyDatabaseEnemy[] getBlueUnits(){
		return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null).ToArray();
	}

	/// <summary>
	/// Gets the red units which are allowed to use in the king of the hill gamemode
	/// </summary>
	public EnemyDatabaseEnemy[] getKingOfTheHillRedUnits(){
		// Each list is filtered by team, prefab and one mode flag. No list here checks
		// allowInArena, allowInMultiplayer or allowInBeta.
		return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null && n.allowInKingOfTheHill == true).ToArray();
	}

	/// <summary>
	/// Gets the blue units which are allowed to use in the king of the hill gamemode 
	/// </summary>
	public EnemyDatabaseEnemy[] getKingOfTheHillBlueUnits(){
		return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null && n.allowInKingOfTheHill == true).ToArray();
	}


	/// <summary>
	/// Gets the red units which are allowed to use in the conquer gamemode
	/// </summary>
	public EnemyDatabaseEnemy[] getConquestRedUnits(){
		return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null && n.allowInConquest == true).ToArray();
	}
	
	/// <summary>
	/// Gets the blue units which are allowed to use in the conquer gamemode 
	/// </summary>
	public EnemyDatabaseEnemy[] getConquestBlueUnits(){
		return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null && n.allowInConquest == true).ToArray();
	}


	/// <summary>
	/// Gets the prefab based on a selected id.
	/// </summary>
	/// <returns>The prefab.</returns>
	public GameObject getPrefab(int id){
		// The first entry with the id wins if ids repeat. An unknown id gives null from
		// FirstOrDefault, and reading prefab from it then throws.
		var u = enemies.FirstOrDefault(n => n.id == id); 
		return u.prefab;
	}



	/// <summary>
	/// Enemy database enemy.
	/// </summary>
	[System.Serializable]
	public class EnemyDatabaseEnemy {
		/// <summary>
		/// The enemy prefab.
		/// </summary>
		public GameObject prefab;

		/// <summary>
		/// The enemy icon.
		/// </summary>
		public Sprite icon;

		/// <summary>
		/// The enemy database id.
		/// </summary>
		public int id;

		/// <summary>
		/// The enemy desription.
		/// </summary>
		public string description;

		/// <summary>
		/// The team of the enemy.
		/// </summary>
		public Unit.UnitType type;

		/// <summary>
		/// Value if the enemy should be allowed in beta builds. This is usually dissabled</br>
		/// </summary>
		public bool allowInBeta;

		/// <summary>
		/// Value if the enemy should be showed in Arena
		/// </summary>
		public bool allowInArena = true;

		/// <summary>
		/// Value if the enemy should be showed in Conquer mode.
		/// </summary>
		public bool allowInConquest = true;

		/// <summary>
		/// Value if the enemy should be showed in King Of The Hill Mode.
		/// </summary>
		public bool allowInKingOfTheHill = true;

		/// <summary>
		/// Value if the enemy should be showed in Multiplayer Modes.
		/// </summary>
		public bool allowInMultiplayer = true;

		/// <summary>
		///  Value if the enemy should be facing to forward direction, when placed.
		/// </summary>
		public bool placeForwardDirection = true;
	}

}
