/*
 * A body part of an elephant that forwards its collisions to the parent Elephant_AI. It is pinned
 * to its starting local position with zero velocity on every physics step.
 */
using UnityEngine;

public class ElephantBodyPart : MonoBehaviour {

    Elephant_AI ai;
    Rigidbody rb;

    Vector3 startPos;


    void Start() {
        ai = gameObject.GetComponentInParent<Elephant_AI>();
        rb = gameObject.GetComponent<Rigidbody>();
        startPos = gameObject.transform.localPosition;
    }

    void OnCollisionEnter(Collision col) {
        if (ai != null) {
            ai.CollisionOccured(col);
        } else {
            Destroy(this);
        }
    }

    void FixedUpdate() {

        gameObject.transform.localPosition = startPos;
        rb.velocity = new Vector3(0, 0, 0);


    }

}
