/*
 * Clears its horse's Horse_AI rider link when this rider is destroyed.
 */
using UnityEngine;

public class Rider_AI : MonoBehaviour
{
    public Unit horse;

    private void OnDestroy()
    {
        if(horse != null)
            horse.GetComponent<Horse_AI>().rider = null;
    }

}
