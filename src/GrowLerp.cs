using System.Collections;
using UnityEngine;

public class GrowLerp : MonoBehaviour
{
	Vector3 targetScale;
	float groundY;

	void Awake ()
    {
		// The scale set in the scene is the target. The object starts at 0.1 and grows to it.
		targetScale = gameObject.transform.localScale;
		// The height its base stands at, kept while it grows.
		groundY = gameObject.transform.position.y - gameObject.GetComponent<MeshRenderer>().bounds.extents.y;
		StartCoroutine(grow());
	}
	
	IEnumerator grow()
    {
		gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

		if(gameObject.GetComponent<Collider>() != null)
        {
			// The collider stays off while growing and is turned on only when growth finishes.
			gameObject.GetComponent<Collider>().enabled = false;
		}

		if(gameObject.GetComponent<Renderer>() != null)
		{
			gameObject.GetComponent<Renderer>().enabled = true;
		}

		//Wait till the engine is set up
		yield return null;

		// Lerping by deltaTime closes part of the gap each frame and never lands exactly. Growth
		// ends once every axis is within 0.01 of the target.
		while(true)
        {
			//Scale the object up till it reaches the saved scale
			gameObject.transform.localScale = Vector3.Lerp(gameObject.transform.localScale, targetScale, Time.deltaTime);

			//New position
			Vector3 pos = gameObject.transform.position;
			//The y coord now matches the surface (works for pointy objects)
			pos.y = groundY + gameObject.GetComponent<MeshRenderer>().bounds.extents.y;
			gameObject.transform.position = pos;

			if(Mathf.Abs(gameObject.transform.localScale.x - targetScale.x) < 0.01f)
			{
				if(Mathf.Abs(gameObject.transform.localScale.y - targetScale.y) < 0.01f)
				{
					if(Mathf.Abs(gameObject.transform.localScale.z - targetScale.z) < 0.01f)
					{
						if(gameObject.GetComponent<Collider>() != null)
						{
							gameObject.GetComponent<Collider>().enabled = true;
						}
						Destroy(this);
					}
				}
			}

			yield return null;
		}

	}
}
