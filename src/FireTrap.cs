/*
 * Turns the trap into a one-shot explosive when a character or weapon collider touches it: it
 * attaches a configured Grenade, arms it, hands over the same collision so it explodes at once,
 * then removes the trap.
 */
using System;
using UnityEngine;


public class FireTrap : MonoBehaviour
{
	public float hitDamage;
	public float impactDamage;
	public float impactDamageRange;
	public GameObject explosionParticlePrefab;

    bool snapped = false;
    int[] allowedLayers;

	void Awake()
    {
		allowedLayers = new int[]
        {
			LayerMask.NameToLayer("Character_ArmatureCollider"),
			LayerMask.NameToLayer("Character_MovementCollider"),
			LayerMask.NameToLayer("Weapon_HelpCollider")
		};
	}

	void OnCollisionEnter(Collision col)
    {
		if(SceneTimeFix.IsCustomBattleEditor)
        {
			return;
		}

		if(col.transform.root != null && Array.IndexOf(allowedLayers, col.transform.gameObject.layer) == -1)
        {
			return;
		}

		// snapped keeps any later contact that arrives before the deferred Destroy from spawning
		// another Grenade.
		if(snapped)
        {
			return;
		}

		snapped = true;

		Grenade grenade = gameObject.AddComponent<Grenade>();
		grenade.explosionParticlePrefab = explosionParticlePrefab;
		grenade.hitDamage = hitDamage;
		grenade.impactDamage = impactDamage;
		grenade.impactDamageRange = impactDamageRange;
		grenade.explosionUpForce = 0.75f;
		grenade.deactivated = false;

		grenade.OnCollisionEnter(col);

		Destroy(gameObject);
	}

}
