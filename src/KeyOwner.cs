/*
 * Once its object no longer has a Unit component, spawns the key prefab from Resources 1 unit
 * above the object and removes itself.
 */
using UnityEngine;

public class KeyOwner : MonoBehaviour {
	private static readonly string keyPrefabPath = "Prefabs/CampaignKey";
	
	// Update is called once per frame
	void Update () {
		if (gameObject.GetComponent<Unit> () == null) {

			Vector3 ppos = gameObject.transform.position;
			ppos.y += 1f;
			GameObject newKeyObject = GameObject.Instantiate (Resources.Load<GameObject> (keyPrefabPath), ppos,Quaternion.identity);
			Destroy (this);
		}
	}
}
