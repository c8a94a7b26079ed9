/*
 * A rider that clears its elephant's rider reference when it is destroyed.
 */
using UnityEngine;

public class ElephantRider_AI : MonoBehaviour {



    public Unit elephant;




	
	void OnDestroy () {
        if (elephant != null)
        {
            elephant.GetComponent<Elephant_AI>().rider = null;
        }
	}

}
