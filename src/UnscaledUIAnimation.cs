using UnityEngine;

[RequireComponent (typeof (Animation))]
public class UnscaledUIAnimation : MonoBehaviour {

	
	private Animation anim;
	private Coroutine playing;
	
	private void OnEnable () {
		anim = gameObject.GetComponent<Animation>();
		
		// Every call to Play makes a new enumerator, so the one started last time is kept to be
		// stopped.
		if (playing != null) StopCoroutine(playing);
		playing = StartCoroutine (anim.Play (anim.clip.name, false, null));
	}

}
