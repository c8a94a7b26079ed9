/*
 * Runs a particle system's emission for a set time, then turns it off and destroys the object two
 * seconds later; emission starts off in Awake.
 */
using UnityEngine;

public class ParticleOneTimeEmit : MonoBehaviour {


	public float time;
    public bool emitOnEnable = false;

    private void Awake()
    {
        SetEmission(false);
    }

    private void OnEnable()
    {
        if (emitOnEnable)
        {
            Emit();
        }
    }

	public void Emit()
	{
        SetEmission(true);

		// Stop is invoked by name, so renaming it breaks this call.
		Invoke("Stop", time);
	}

    private void Stop()
    {
        SetEmission(false);
        Destroy(gameObject, 2f);
    }

    private void SetEmission(bool enabled)
    {
        var emission = gameObject.GetComponent<ParticleSystem>().emission;
        emission.enabled = enabled;
    }
}
