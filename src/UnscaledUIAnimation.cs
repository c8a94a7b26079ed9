using UnityEngine;

[RequireComponent (typeof (Animation))]
public class UnscaledUIAnimation : MonoBehaviour {

	
	private Animation anim;
	
	private void OnEnable () {
		anim = gameObject.GetComponent<Animation>();
		
		// Every call to Play makes a new enumerator, so this stop call refers to an instance that
		// was never started.
		StopCoroutine(anim.Play(anim.clip.name, false, null));
		StartCoroutine (anim.Play (anim.clip.name, false, null));
	}

}
