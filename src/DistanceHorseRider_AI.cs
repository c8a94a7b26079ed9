/*
 * Empty component: its Start and Update do nothing.
 */
using UnityEngine;

public class DistanceHorseRider_AI : MonoBehaviour {




    void Start() {


    }


    void Update() {

    }
}
