/*
 * Models a destructible tower whose top areas carry units. On Start it can strip
 * BuildingCollider-layer objects in custom battles and merge the remaining renderers through
 * DynamicMeshCombiner. It then measures each placement area's collider and registers every Unit
 * standing on one, rescaling that unit's AI ranges. addDamage lowers health and, at zero or below,
 * calls DestroyTower, which turns the parts into falling rigidbodies, removes the area colliders
 * and combined meshes, ragdolls the registered units and plays a break sound. unitsOnTop is filled
 * only in Start, so DestroyTower acts on the units that were found then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Tower : MonoBehaviour
{
	

	[System.Serializable]
	public class UnitPlacementArea
	{
		public GameObject colliderObject;
		public int height;	//0 = bodentruppe, 1 = secondence, 2 = third
		/// <summary>
		/// Half-sizes of the area's world bounds on X and Z, set in Start and used as the limits of
		/// the on-top test.
		/// </summary>
		[HideInInspector]
		public float distanceX;

		[HideInInspector]
		public float distanceZ;

	}
	public GameObject[] parts;
	public UnitPlacementArea[] unitPlacementAreas;
	public bool combineMeshes;
	private GameObject[] combinedMeshes;
	public List<Unit> unitsOnTop = new List<Unit>();

	public float health = 200;

	public bool wood = true;

	private bool destroyed;

	// Use this for initialization
	void Start()
	{
		// Unity's Destroy takes effect at the end of the frame, so the renderer scan below can
		// still find these objects; the layer filter there keeps them out of the merge anyway.
		if (SceneTimeFix.IsCustomBattleRuntime)
		{
			destroyBuildingColliders();
		}
		if (combineMeshes)
		{
			List<GameObject> renderedParts = new List<GameObject>();
			foreach (Renderer r in gameObject.GetComponentsInChildren<Renderer>())
			{
				if(r.gameObject.layer!=LayerMask.NameToLayer("BuildingCollider"))
				renderedParts.Add(r.gameObject);
			}
			combinedMeshes = DynamicMeshCombiner.combineObjects(renderedParts.ToArray(), gameObject, false, false, true, false, false);
		}

		//we calculagte the distance
		for(int i = 0; i < unitPlacementAreas.Length;i++)
		{
			// bounds are world-space and axis-aligned, and extents are half the size: a 4 by 6 box
			// gives distanceX 2 and distanceZ 3.
			unitPlacementAreas[i].distanceX = unitPlacementAreas[i].colliderObject.GetComponent<Collider>().bounds.extents.x;
			unitPlacementAreas[i].distanceZ = unitPlacementAreas[i].colliderObject.GetComponent<Collider>().bounds.extents.z;
		}
		// This private scan runs only here, so units that reach the tower later are never
		// registered.
		checkUnitsOnMe();
	}

	void checkUnitsOnMe()
	{
		unitsOnTop.Clear();
		Unit[] units = FindObjectsOfType<Unit>();
		// A unit that passes the test for two areas is added once per area, and its ranges are
		// scaled each time.
		for (int i = 0; i < unitPlacementAreas.Length; i++)

			for (int j = 0; j < units.Length; j++)
			{
				// The area object's pivot in world space. Example: pivot (10,5,10) with extents 2
				// and 3, and a unit at (11.5,5.4,7.5): the height gap is 0.4 < 1, and the offsets
				// 1.5 ≤ 2 and 2.5 ≤ 3, so the unit counts as on top.
				Vector3 midPos = unitPlacementAreas[i].colliderObject.transform.TransformPoint(Vector3.zero);
				if (units[j]!=null && Mathf.Abs(units[j].transform.position.y - midPos.y) < 1 && flatDistanceCheck(midPos, units[j].transform.position, unitPlacementAreas[i].distanceX, unitPlacementAreas[i].distanceZ))
				{
					unitsOnTop.Add(units[j]);
					if (units[j].GetComponent<AI>() != null)
					{
						units[j].GetComponent<AI>().isOnPlatform = true;
						units[j].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;
						if (units[j].GetComponent<Distance_AI>() != null)
						{
							units[j].GetComponent<Distance_AI>().setupLowLevelMode();
						}
						// Heights 1 and below, negative ones included, take this branch. A
						// Distance_AI with followDistance 20 goes to 30. Another non-siege AI goes
						// to 0.2, so UnitManager almost never finds an enemy inside its follow
						// range.
						if (unitPlacementAreas[i].height <= 1) //auf bodentruppen platziert
						{
							if (units[j].GetComponent<Distance_AI>() != null)
							{
								units[j].GetComponent<Distance_AI>().minAttackDistance = 7;
							units[j].GetComponent<Distance_AI>().attackDistance *= 1.5f;
							units[j].GetComponent<Distance_AI>().followDistance *= 1.5f;
							}
							else if (units[j].GetComponent<ISiegeWeapon>() == null) //damit bollwerkpunkte nicht fkaputt gehen 
							{

								units[j].GetComponent<AI>().followDistance *= 0.01f;
							}
						}
						else if (unitPlacementAreas[i].height >= 2)
						{
							if (units[j].GetComponent<Distance_AI>() != null)
							{
								units[j].GetComponent<Distance_AI>().minAttackDistance = 7;
							units[j].GetComponent<Distance_AI>().attackDistance *= 2;
							units[j].GetComponent<Distance_AI>().followDistance *= 2;
							}
							else if (units[j].GetComponent<ISiegeWeapon>() == null)
							{

								units[j].GetComponent<AI>().followDistance *= 0.01f; //damit bollwerkpunkte nicht fkaputt gehen 
							}
						}
					}
				}
			}


	}

	/// <summary>
	/// Inclusive rectangle test in the XZ plane; height is checked separately by the caller.
	/// </summary>
	bool flatDistanceCheck(Vector3 midPos, Vector3 pos, float distanceX, float distanceZ)
	{
		if (Mathf.Abs(midPos.x - pos.x) <= distanceX && Mathf.Abs(midPos.z - pos.z) <= distanceZ)
		{
			return true;
		}
		return false;
	}

	public void DestroyTower()
	{
		// A tower falls once; later hits find it already down.
		if (destroyed)
			return;
		destroyed = true;
		for (int i = 0; i < parts.Length;i++)
		{
			if(parts[i].GetComponent<Rigidbody>()==null)
			parts[i].AddComponent<Rigidbody>();

			parts[i].GetComponent<Rigidbody>().useGravity = true;
			parts[i].GetComponent<Rigidbody>().isKinematic = false;
			parts[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
			// Continuous dynamic detection stops fast-falling pieces from passing through thin
			// colliders.
			parts[i].GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			if(combineMeshes)
			{
				// The combined objects are destroyed below, so each part's own renderer is turned
				// on to keep the falling pieces visible.
				if(parts[i].GetComponent<MeshRenderer>()!=null)
					parts[i].GetComponent<MeshRenderer>().enabled = true;
			}
			// A random 15 to 20 second delay per part, so the debris does not vanish all at once.
			Destroy(parts[i], Random.Range(15f, 20f));
		}
		for(int i = 0; i < unitPlacementAreas.Length;i++)
		{
			Destroy(unitPlacementAreas[i].colliderObject);

		}
		if(combineMeshes && combinedMeshes!=null)
		{
			for (int i = 0; i < combinedMeshes.Length; i++)
			{
				Destroy(combinedMeshes[i]);
			}
		}
		
		for(int i = 0; i < unitsOnTop.Count;i++)
		{
			// A unit without CharacterBodyParts has no ragdoll to fall with.
			if (unitsOnTop[i] != null && unitsOnTop[i].GetComponent<CharacterBodyParts>() != null)
			{
				unitsOnTop[i].GetComponent<CharacterBodyParts>().createCompleteRagdoll();
			}
		}
		if(wood)
		{
			//play wood sound
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.tower_break, gameObject.transform.position, 1f);
		}
		else
		{
			//play stone sound
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.castle_break, gameObject.transform.position, 1f);
		}
	}

	public void addDamage(float value)
	{
		// Health is not clamped: 200 minus hits of 150 and 60 gives -10 and destroys the tower,
		// and later hits only push it lower and return early in DestroyTower.
		health -= value;
		if (health <= 0)
		{
			DestroyTower();
		}
	}

	private void destroyBuildingColliders()
	{
		foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
		{
			// The whole GameObject on that layer is removed, including any renderer on it.
			if (c.gameObject.layer == LayerMask.NameToLayer("BuildingCollider"))
			{
				Destroy(c.gameObject);
			}
		}
	}
}
