/*
 * Splits a castle into chunks of parts with health. On start it merges each chunk's wood and stone
 * meshes into two combined objects and finds units standing on the chunks' placement areas,
 * marking them as on a platform and changing their ranges. Damage to a part lowers its chunk's
 * health, and at zero the chunk falls: the merged meshes go, the parts become falling rigidbodies,
 * units on it are ragdolled or dropped, and a break sound plays.
 */
using UnityEngine;
using System.Linq;
using System;

[Obsolete("This class should not be used anymore. Use buildingpart instead")]
public class Castle : MonoBehaviour {

	/// <summary>
	/// One destructible section: its part objects, remaining health, the merged wood and stone
	/// objects built in Start, and the areas units stand on.
	/// </summary>
	[Serializable]
	public class CastleChunk{
		public GameObject[] parts;
		public float health;

        public GameObject combinedObject1;
        public GameObject combinedObject2;
		public UnitPositionCollider[] unitPlacementAreas;
    }

    [Serializable]
	public class UnitPositionCollider{
		public GameObject positionObject;
		public float xWidth=3;
		public float zWidth=3;

		/// <summary>
		/// Tests only x and z against the centre's world position, so height is checked by callers.
		/// Centre x 10 with xWidth 3 passes x from 7 to 13.
		/// </summary>
		public bool flatRegionCheck(Vector3 pos){
			Vector3 posObjPos = positionObject.transform.TransformPoint (Vector3.zero);

            if(Mathf.Abs(posObjPos.x - pos.x) <= xWidth && Mathf.Abs(posObjPos.z-pos.z) <= zWidth)
            {
                return true;
            }

            return false;
		}
	}

	public CastleChunk[] chunks;

    public Material castleWoodMaterial;
    public Material castleStoneMaterial;

	void Start () {
		foreach (CastleChunk chunk in chunks) {

			for (int i = 0; i < chunk.unitPlacementAreas.Length; i++) {
				if (chunk.unitPlacementAreas[i].positionObject!=null) {
					// Bounds extents are half the box size in world space, matching the half-width
					// test; every assigned position object needs a BoxCollider.
					chunk.unitPlacementAreas[i].xWidth = chunk.unitPlacementAreas[i].positionObject.GetComponent<BoxCollider> ().bounds.extents.x;
					chunk.unitPlacementAreas[i].zWidth = chunk.unitPlacementAreas[i].positionObject.GetComponent<BoxCollider> ().bounds.extents.z;
				}
			}

            var woodMeshes = new System.Collections.Generic.List<MeshRenderer>();
            var stoneMeshes = new System.Collections.Generic.List<MeshRenderer>();

            // Parts whose shared material is the wood material are grouped as wood, any other
            // renderer as stone; parts without a Renderer are in neither group.
            foreach (GameObject go in chunk.parts)
            {
                if (go.GetComponent<Renderer>()!=null)
                {
                    if(go.GetComponent<Renderer>().sharedMaterial == castleWoodMaterial)
                    {
                        woodMeshes.Add(go.GetComponent<MeshRenderer>());
                    }
                    else
                    {
                        stoneMeshes.Add(go.GetComponent<MeshRenderer>());
                    }

                }
            }

            if (woodMeshes.Count > 0)
            {
                var woodCombine = new CombineInstance[woodMeshes.Count];

                for (int i = 0; i < woodMeshes.Count; i++)
                {
                    var ci = new CombineInstance();
                    ci.mesh = woodMeshes[i].GetComponent<MeshFilter>().sharedMesh;
                    // Maps each part's mesh into the castle's local space, so the merged object,
                    // placed at the castle's origin with identity rotation and scale, draws each
                    // part where it stood.
                    ci.transform = this.gameObject.transform.worldToLocalMatrix * woodMeshes[i].transform.localToWorldMatrix;
                    woodCombine[i] = ci;
                    // Originals are hidden, not removed; destroyChunk turns them back on when the
                    // chunk falls.
                    woodMeshes[i].enabled = false;
                }

                GameObject combinedWood = new GameObject("CombinedObject");
                combinedWood.transform.SetParent(this.gameObject.transform);
                combinedWood.transform.localScale = new Vector3(1f,1f,1f);
                combinedWood.transform.localPosition = new Vector3(0, 0, 0);
                combinedWood.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);


                // A fresh Mesh receives the merged geometry; by default CombineMeshes merges it
                // into one submesh, matching the single material set next.
                combinedWood.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                combinedWood.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(woodCombine);

                combinedWood.AddComponent<MeshRenderer>().sharedMaterial = castleWoodMaterial;

                // Kept so destroyChunk can remove the merged wood when this chunk falls.
                chunk.combinedObject1 = combinedWood;
            }


            // Same steps for stone, kept in combinedObject2.
            if (stoneMeshes.Count > 0)
            {
                var stoneCombine = new CombineInstance[stoneMeshes.Count];
                for (int i = 0; i < stoneMeshes.Count; i++)
                {
                    var ci = new CombineInstance();
                    ci.mesh = stoneMeshes[i].GetComponent<MeshFilter>().sharedMesh;
                    ci.transform = this.gameObject.transform.worldToLocalMatrix * stoneMeshes[i].transform.localToWorldMatrix;
                    stoneCombine[i] = ci;
                    stoneMeshes[i].enabled = false;
                }

                GameObject combinedStone = new GameObject("CombinedObject");
                combinedStone.transform.SetParent(this.gameObject.transform);
                combinedStone.transform.localScale = new Vector3(1f, 1f, 1f);
                combinedStone.transform.localPosition = new Vector3(0, 0, 0);
                combinedStone.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);


                combinedStone.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                combinedStone.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(stoneCombine);

                combinedStone.AddComponent<MeshRenderer>().sharedMaterial = castleStoneMaterial;

                chunk.combinedObject2 = combinedStone;
            }

        }


        // Every unit is tested against every placement area of every chunk, so a unit inside
        // several areas has its ranges changed once per matching area.
        Unit[] units = GameObject.FindObjectsOfType<Unit> ();
		for(int j=0; j<units.Length; j++){
			for (int i = 0; i < chunks.Length; i++) {
				for(int ii=0; ii<chunks[i].unitPlacementAreas.Length; ii++){
					if(units[j]!=null){
                        // A unit counts as on the platform when it is within 1 unit of the area's
                        // height and inside its x/z bounds. Areas without a position object are
                        // skipped, as when sizing.
                        if (chunks[i].unitPlacementAreas[ii].positionObject != null && Mathf.Abs(units[j].transform.position.y - chunks[i].unitPlacementAreas[ii].positionObject.transform.TransformPoint(Vector3.zero).y) <= 1 && chunks[i].unitPlacementAreas[ii].flatRegionCheck(units[j].transform.position) && units[j].GetComponent<AI>() != null)
                        {
                            units[j].GetComponent<AI>().isOnPlatform = true;
                            units[j].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;

                            // Ranged units get longer ranges; units whose AI is none of the ranged
                            // or siege types have followDistance cut to a tenth, e.g. 10 becomes
                            // 1, and siege units keep theirs.
                            if (units[j].GetComponent<Distance_AI>() != null)
                            {
                                // The second placement area of a chunk gives 1.5 times range and a
                                // minimum of 15; other areas give double and a minimum of 7.
                                // attackDistance 20 becomes 30 or 40.
                                if (ii == 1)
                                {
                                    units[j].GetComponent<Distance_AI>().attackDistance = units[j].GetComponent<Distance_AI>().attackDistance * 1.5f;
                                    units[j].GetComponent<Distance_AI>().followDistance = units[j].GetComponent<Distance_AI>().followDistance * 1.5f;
                                    units [j].GetComponent<Distance_AI> ().minAttackDistance = 15;
                                }
                                else
                                {
                                    units[j].GetComponent<Distance_AI>().attackDistance = units[j].GetComponent<Distance_AI>().attackDistance * 2f;
                                    units[j].GetComponent<Distance_AI>().followDistance = units[j].GetComponent<Distance_AI>().followDistance * 2f;
                                    units [j].GetComponent<Distance_AI> ().minAttackDistance = 7;
                                }
                            }
                            else if (units[j].GetComponent<Ballista_AI>() == null && units[j].GetComponent<Catapult_AI>() == null && units[j].GetComponent<Hwacha_AI>() == null)
                            {
                                //PLAYER ONLY 
                                units[j].GetComponent<AI>().followDistance = units[j].GetComponent<AI>().followDistance * 0.1f;
                            }
                        }
                    }
				}
			}

		}

    }
	
    /// <summary>
    /// A hit on an object that belongs to no chunk, or to a chunk already brought down, is ignored.
    /// </summary>
    public void addDamage(GameObject hitGameObject, float damage){
		// Looks for the chunk whose parts contain the hit object; if an object is listed in two
		// chunks, only the first is damaged.
		CastleChunk ch = chunks.FirstOrDefault (n => Array.IndexOf (n.parts, hitGameObject) != -1);

		if (ch == null || ch.health <= 0)
			return;

		// Health 100 hit for 120 leaves -20, which brings the chunk down once.
		ch.health -= damage;

		if (ch.health <= 0) {
			destroyChunk (ch);
		}
	}
    
    /// <summary>
    /// Also callable directly; the extra chunk it brings down collapses fully before this chunk's
    /// own parts are freed.
    /// </summary>
    public void destroyChunk(CastleChunk chunk){
		// A chunk brought down has no health left, so it is not brought down again.
		chunk.health = 0;
		for (int i = 0; i < chunks.Length; i++) {
			if (chunks [i] == chunk) {
				int chunkIndex = i;

                // Destroying chunk 0 or 3 also brings down the last chunk, unless that one is
                // already down (as it is when chunk 0 or 3 is itself the last chunk).
                if ((chunkIndex == 0 || chunkIndex == 3) && chunks[chunks.Length - 1].health > 0)
                {
					destroyChunk (chunks[chunks.Length-1]);
				}
				break;
			}
		}

        // Removes the merged meshes so the individual parts, turned back on below, are drawn
        // instead.
        Destroy(chunk.combinedObject1);
        Destroy(chunk.combinedObject2);

        for (int i = 0; i < chunk.parts.Length; i++)
        {
            if (chunk.parts[i] != null)
            {
                chunk.parts[i].GetComponent<MeshRenderer>().enabled = true;

                // A Rigidbody is added if missing and freed to fall and tumble; continuous
                // collision detection keeps fast pieces from passing through colliders.
                if (chunk.parts[i].GetComponent<Rigidbody>() == null)
                {
                    chunk.parts[i].AddComponent<Rigidbody>();
                }

                chunk.parts[i].GetComponent<Rigidbody>().useGravity = true;
                chunk.parts[i].GetComponent<Rigidbody>().isKinematic = false;
                chunk.parts[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                chunk.parts[i].GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
                // Each falling part is removed at a random time 40 to 50 seconds later.
                Destroy(chunk.parts[i], UnityEngine.Random.Range(40f, 50f));
            }
        }

        // Units on this chunk are found with the same height and x/z test used in Start.
        Unit[] units = GameObject.FindObjectsOfType<Unit>();
        for (int j = 0; j < units.Length; j++)
        {
            if (units[j] != null)
            {
                for (int i = 0; i < chunk.unitPlacementAreas.Length; i++)
                {
                    if (chunk.unitPlacementAreas[i].positionObject != null && Mathf.Abs(units[j].transform.position.y - chunk.unitPlacementAreas[i].positionObject.transform.TransformPoint(Vector3.zero).y) <= 1 && chunk.unitPlacementAreas[i].flatRegionCheck(units[j].transform.position))
                    {
                        // Characters become full ragdolls; catapults, ballistas and hwachas get a
                        // Rigidbody, are destroyed 10 to 15 seconds later, and ragdoll their
                        // controlUnit if it has body parts.
                        if (units[j].GetComponent<CharacterBodyParts>() != null)
                        {
                            units[j].GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                        }
                        else
                        {
                            if (units[j].GetComponent<Catapult_AI>() != null)
                            {
                                units[j].gameObject.AddComponent<Rigidbody>();

                                // Made convex because Unity needs convex mesh colliders on a
                                // non-kinematic Rigidbody.
                                MeshCollider[] cols = units[j].GetComponentsInChildren<MeshCollider>();
                                for (int k = 0; k < cols.Length; k++)
                                {
                                    cols[k].convex = true;
                                }

                                Destroy(units[j].gameObject, UnityEngine.Random.Range(10f, 15f));
                                if (units[j].GetComponent<Catapult_AI>().controlUnit != null && units[j].GetComponent<Catapult_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                {
                                    units[j].GetComponent<Catapult_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                }
                            }
                            if (units[j].GetComponent<Ballista_AI>() != null)
                            {
                                units[j].gameObject.AddComponent<Rigidbody>();

                                MeshCollider[] cols = units[j].GetComponentsInChildren<MeshCollider>();
                                for (int k = 0; k < cols.Length; k++)
                                {
                                    cols[k].convex = true;
                                }

                                Destroy(units[j].gameObject, UnityEngine.Random.Range(10f, 15f));
                                if (units[j].GetComponent<Ballista_AI>().controlUnit != null && units[j].GetComponent<Ballista_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                {
                                    units[j].GetComponent<Ballista_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                }
                            }
                            if (units[j].GetComponent<Hwacha_AI>() != null)
                            {
                                units[j].gameObject.AddComponent<Rigidbody>();
                                Destroy(units[j].gameObject, UnityEngine.Random.Range(10f, 15f));
                                if (units[j].GetComponent<Hwacha_AI>().controlUnit != null && units[j].GetComponent<Hwacha_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                {
                                    units[j].GetComponent<Hwacha_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                }
                            }
                        }
                    }
                }
            }
        }

        // Played after the parts are freed; if an extra chunk was brought down too, its sound
        // plays first.
        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.castle_break, chunk.parts[0].transform.TransformPoint(Vector3.zero), 1f);
    }
}
