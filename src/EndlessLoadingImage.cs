using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class EndlessLoadingImage : MonoBehaviour {

	/// <summary>
	/// Speed in which the object is rotating around the local Z axis.
	/// </summary>
	public float speed;
	
	/// <summary>
	/// Uses Time.deltaTime inside FixedUpdate, which there gives the fixed step, so the turn rate
	/// follows scaled time and stops while timeScale is 0.
	/// </summary>
	private void FixedUpdate () {
		// Rotate the attached gameobject with negative values of the given speed, because we want to rotate clockwise
		gameObject.transform.localRotation = Quaternion.Euler ( 0, 0, gameObject.transform.localRotation.eulerAngles.z - Time.deltaTime * speed);
	}
}
