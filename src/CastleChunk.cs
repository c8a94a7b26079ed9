/*
 * Destructible chunk as its own component: on start it merges its parts' meshes through
 * DynamicMeshCombiner, sizes its standing area from unitSpawnMiddle's collider and records the
 * units on it, changing their AI. Damage lowers health; at zero the chunk collapses once, freeing
 * parts as physics objects, removing the merged meshes and standing area, ragdolling recorded
 * characters and playing a break sound.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CastleChunk : MonoBehaviour {

	public GameObject [] parts;	
	public GameObject unitSpawnMiddle;
	/// <summary>
	/// Merged mesh objects from the combiner, destroyed on collapse.
	/// </summary>
	private GameObject[] combinedMeshes;

	public float health=500;

	/// <summary>
	/// checkUnitsOnMe fills this once at start; DestroyChunk ragdolls only these units.
	/// </summary>
	public List<Unit> unitsOnTop=new List<Unit>();

	/// <summary>
	/// Half-widths of the standing area; 3 unless unitSpawnMiddle's collider extents replace them.
	/// </summary>
	private float distanceX=3;
	private float distanceZ=3;

	private bool destroyed;

	void Start () {
		combinedMeshes=DynamicMeshCombiner.combineObjects (parts,gameObject,false,false,true,false,false);

		if (unitSpawnMiddle != null) {
			distanceX=unitSpawnMiddle.GetComponent<Collider>().bounds.extents.x;
			distanceZ=unitSpawnMiddle.GetComponent<Collider>().bounds.extents.z;
		}

		checkUnitsOnMe ();
	}

	private void checkUnitsOnMe(){
		// With no standing area no units are recorded, so a collapse ragdolls none.
		if (unitSpawnMiddle == null) {
			return;
		}

		unitsOnTop.Clear ();

		Unit[] units = GameObject.FindObjectsOfType<Unit> ();
		for(int j=0; j<units.Length; j++){
			if(units[j]!=null){

				// On top means within 1 unit of the area centre's height and inside the x/z
				// half-widths.
				if(Mathf.Abs(units[j].transform.position.y - unitSpawnMiddle.transform.TransformPoint(Vector3.zero).y)<=1 && this.flatDistanceCheck(unitSpawnMiddle.transform.TransformPoint(Vector3.zero), units[j].transform.position)){
					unitsOnTop.Add(units[j]);

			        if (units[j].GetComponent<AI>() != null)
			        {
			            units[j].GetComponent<AI>().isOnPlatform = true;
			            units[j].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;

						if (units[j].GetComponent<Distance_AI>() != null)
						{
							// Ranged units get 1.5 times attack and follow distance, e.g. 20
							// becomes 30, and a minimum attack distance of 7.
							units[j].GetComponent<Distance_AI> ().minAttackDistance = 7;

							units [j].GetComponent<Distance_AI> ().attackDistance = units [j].GetComponent<Distance_AI> ().attackDistance * 1.5f;
							units [j].GetComponent<Distance_AI> ().followDistance = units [j].GetComponent<Distance_AI> ().followDistance * 1.5f;
							units [j].GetComponent<Distance_AI> ().setupLowLevelMode();
						}
			            else
			            {
			                //PLAYER ONLY 
			                units[j].GetComponent<AI>().followDistance = units[j].GetComponent<AI>().followDistance * 0.1f;
			            }
			        }
				}
			}
		}
	}

	private bool flatDistanceCheck(Vector3 midPos, Vector3 pos){
		if (Mathf.Abs(midPos.x - pos.x) <= distanceX && Mathf.Abs(midPos.z-pos.z) <= distanceZ)
		{
			return true;
		}

		return false;
	}

	public void DestroyChunk(){
		// A chunk collapses once; later hits find it already down.
		if (destroyed)
			return;
		destroyed = true;
		for (int i = 0; i < parts.Length; i++) {

			if (parts [i] != null) {
				if(parts[i].GetComponent<Rigidbody>()==null){
					parts[i].AddComponent<Rigidbody>();
				}

				parts[i].GetComponent<Rigidbody>().useGravity = true;
				parts[i].GetComponent<Rigidbody>().isKinematic = false;
				parts[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
				parts[i].GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;

				if(parts[i].GetComponent<MeshRenderer>()!=null)
					parts[i].GetComponent<MeshRenderer>().enabled=true;

				// Each part is removed at a random time 15 to 20 seconds later.
				Destroy (parts [i], UnityEngine.Random.Range (15f, 20f));
			}
		}

		if (unitSpawnMiddle != null) {
			Destroy (unitSpawnMiddle);
		}

		if (combinedMeshes != null) {
			for (int i = 0; i < combinedMeshes.Length; i++) {
				Destroy (combinedMeshes [i]);
			}
		}

		// Units destroyed since start compare equal to null in Unity and are skipped.
		for (int i = 0; i < unitsOnTop.Count; i++) {
			if(unitsOnTop[i]!=null && unitsOnTop[i].GetComponent<CharacterBodyParts>()!=null){
				unitsOnTop[i].GetComponent<CharacterBodyParts>().createCompleteRagdoll();
			}

		}

		SoundEffectController.playSoundEffect (SoundEffectController.EffectType.castle_break, gameObject.transform.position, 1);
	}

	public void addDamage(float value){
		health -= value;

		// Hits after health reaches zero find the chunk already down.
		if (health <= 0) {
			DestroyChunk();
		}
	}
}
