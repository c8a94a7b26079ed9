/*
 * Explodes a grenade once on collision, but only after something sets deactivated to false, since
 * it starts disarmed. It spawns a short-lived effect at the first contact point, deals hitDamage
 * to the struck root's HealthComponent, then damages and pushes what lies within impactDamageRange
 * with linear falloff. Siege weapons take damage through their control unit, other rigidbodies are
 * only pushed; a sound plays and the grenade is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grenade : MonoBehaviour
{
	public float hitDamage;
	public float impactDamage;
	public float impactDamageRange;
	public GameObject explosionParticlePrefab;

	[HideInInspector]
	public bool deactivated = true;
	[HideInInspector]
	public float explosionUpForce = 10.0f;

	public void OnCollisionEnter(Collision col)
	{
		if(!this.deactivated)
		{
			// Disarming first keeps further contacts before the deferred Destroy from exploding
			// again.
			this.deactivated = true;

			// Needs at least one contact point; the effect is removed after 3 seconds.
			GameObject explosion = Instantiate(explosionParticlePrefab, col.contacts[0].point, Quaternion.Euler(-90, 0, 0));
			Destroy(explosion, 3f);

			if(col.transform.root != null && col.transform.root.GetComponent<HealthComponent>() != null)
			{
				col.transform.root.GetComponent<HealthComponent>().addDamage(hitDamage);
			}

			// This is a layer index, not a mask. It is compared directly with
			// nearbyCollider.gameObject.layer.
			int armatureColliderLayer = LayerMask.NameToLayer("Character_ArmatureCollider");
			// A siege weapon's control unit takes the blast once, however many of its colliders lie in it.
			HashSet<Transform> siegeRoots = new HashSet<Transform>();

			foreach(Collider nearbyCollider in Physics.OverlapSphere(gameObject.transform.position, impactDamageRange))
			{
				Rigidbody[] rbs;

				if(nearbyCollider.GetComponent<HealthComponent>() != null)
				{
					// Damage is impactDamage * (range - distance) / range. With range 4 and
					// distance 2, that is impactDamage * 0.5; beyond the range it is 0.
					nearbyCollider.GetComponent<HealthComponent>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, nearbyCollider.transform.position)) / impactDamageRange);
					rbs = nearbyCollider.GetComponentsInChildren<Rigidbody>();
					foreach(Rigidbody r in rbs)
					{
						// Bodies under a HealthComponent collider get force 500 with half the up
						// force.
						r.AddExplosionForce(500.0f, explosion.transform.position, impactDamageRange, explosionUpForce * 0.5f);
					}
				}
				else
				{
					if(nearbyCollider.transform.root != null && nearbyCollider.transform.root.GetComponent<ISiegeWeapon>() != null && siegeRoots.Add(nearbyCollider.transform.root))
					{
						GameObject controlUnit = nearbyCollider.transform.root.GetComponent<ISiegeWeapon>().getControlUnit();
						if(controlUnit != null)
						{
							// The control unit must carry a HealthComponent; falloff uses this
							// collider's distance, not the control unit's.
							controlUnit.GetComponent<HealthComponent>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, nearbyCollider.transform.position)) / impactDamageRange);
							rbs = nearbyCollider.GetComponentsInChildren<Rigidbody>();
							foreach(Rigidbody r in rbs)
							{
								// Siege parts get double force and the full up force.
								r.AddExplosionForce(1000.0f, explosion.transform.position, impactDamageRange, explosionUpForce);
							}
						}
					}

					// Only reached for colliders without a HealthComponent; armature-layer bodies
					// are left out of this push.
					if(nearbyCollider.gameObject.layer != armatureColliderLayer && nearbyCollider.GetComponent<Rigidbody>() != null)
					{
						nearbyCollider.GetComponent<Rigidbody>().AddExplosionForce(500.0f, explosion.transform.position, impactDamageRange, explosionUpForce * 0.25f);
					}
				}
			}

			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.mortar_Explosion, col.contacts[0].point, 0.3f);

			Destroy(gameObject);
		}
	}
}
