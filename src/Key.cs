/*
 * Key pickup: each frame it finds a CharacterMovementController and, once that is within 2 units,
 * adds KeyOwner to it, shows the HUD key notice if it can, and removes itself.
 */
using UnityEngine;

public class Key : MonoBehaviour {

	// Update is called once per frame
	void Update () {
	
		CharacterMovementController characterController = GameObject.FindObjectOfType<CharacterMovementController> ();

		if (characterController != null && Vector3.Distance (gameObject.transform.position, characterController.transform.position) < 2) {
			characterController.gameObject.AddComponent<KeyOwner> ();

            try
            {
                GameObject.FindObjectOfType<HUD>().showKeyNotice();
            }
            catch { }

            Destroy (gameObject);
		}
	}
}
