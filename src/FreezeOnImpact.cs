/*
 * Sticks a thrown object where it lands: on first collision it freezes, parents itself to what it
 * hit, drops its collider and Rigidbody, and passes the hit once to any Weapon before disarming
 * it.
 */
using System;
using UnityEngine;

public class FreezeOnImpact : MonoBehaviour
{
	public void OnCollisionEnter(Collision col)
	{
		gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		gameObject.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
		gameObject.transform.SetParent(col.transform);
		gameObject.GetComponent<Collider>().enabled = false;
		Destroy(gameObject.GetComponent<Rigidbody>());

		/*
		Cleanup disabling components which might hurt the game or which are just unnecessary
		*/
		if(gameObject.GetComponent<Weapon>() != null)
        {
			gameObject.GetComponent<Weapon>().OnCollisionEnter(col);
			gameObject.GetComponent<Weapon>().deactivated = true;
		}

		Destroy(this);
		// The stuck object lingers a random 3 to 6 seconds before removal.
		Destroy(gameObject, UnityEngine.Random.Range(3.0f, 6.0f));
	}

}
