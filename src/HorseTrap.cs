/*
 * Hurts horses that enter the trigger. When a collider whose root has Horse_AI and HealthComponent
 * enters, the damage call is handed to SuperInvoke with 0.2. If that damage kills the horse, every
 * rigidbody under the root is pushed along a direction fixed at entry.
 */
using UnityEngine;

public class HorseTrap : MonoBehaviour {

    public float damage;

    void OnTriggerEnter(Collider col)
    {
        if(col.transform.root != null && col.transform.root.GetComponent<Horse_AI>() != null && col.transform.root.GetComponent<HealthComponent>() != null)
        {
            Vector3 pushTo = col.transform.root.transform.position;
            float force = 300;


            // Sometimes there are -nan-erros from the forces
            if (col.transform.root.GetComponent<Horse_AI>().target != null)
            {
                pushTo = col.transform.root.GetComponent<Horse_AI>().target.transform.position;
            }
            else if (col.transform.root.GetComponent<Horse_AI>().moveTarget != Vector3.zero)
            {
                pushTo = col.transform.root.GetComponent<Horse_AI>().moveTarget;
                // A horse heading for a move point instead of a target is pushed with half force,
                // 150 instead of 300. With neither, pushTo is its own position, so the direction
                // is zero and normalizing leaves no push.
                force *= 0.5f;
            }
            Vector3 pushDir = pushTo - col.transform.root.transform.position;

            this.SuperInvoke(() =>
            {
                bool isStillAlive = col.transform.root.GetComponent<HealthComponent>().addDamage(damage);
                if (!isStillAlive)
                {
                    foreach (Rigidbody part in col.transform.root.GetComponentsInChildren<Rigidbody>())
                    {
                        part.AddForce(pushDir.normalized * force);
                    }
                }
            }, 0.2f);

        }
    }
}
