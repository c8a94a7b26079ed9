using UnityEngine;

/// <summary>
/// A shield. Projectiles and weapons that hit it do no damage (Projectile, Weapon, Elephant_AI
/// check for this component). A loose shield (no parent, tag "Shield") can be picked up.
/// </summary>
public class Shield : MonoBehaviour
{
    /// <summary>
    /// Local pose under the left hand bone's first child.
    /// </summary>
    public Vector3 defaultHoldPosition;
    public Vector3 defaultHoldRotation;

    /// <summary>
    /// Called by the holder after it has put the shield in its hand and frozen its body. The
    /// shield keeps blocking but no longer collides with the one carrying it.
    /// </summary>
    public void pickedUpShield()
    {
        if (gameObject.GetComponent<Collider>() != null)
        {
            gameObject.GetComponent<Collider>().enabled = true;
        }

        Transform holder = gameObject.transform.root;
        if (holder == gameObject.transform)
        {
            return;
        }
        foreach (Collider own in gameObject.GetComponentsInChildren<Collider>())
        {
            foreach (Collider body in holder.GetComponentsInChildren<Collider>())
            {
                if (body.GetComponentInParent<Shield>() == null)
                {
                    Physics.IgnoreCollision(own, body);
                }
            }
        }
    }

    /// <summary>
    /// Drops the shield: it is unparented and falls freely, then lies on the ground to be picked
    /// up again.
    /// </summary>
    public void resetShield()
    {
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.SetParent(null);
        }
        if (gameObject.GetComponent<Rigidbody>() == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        if (gameObject.GetComponent<Collider>() != null)
        {
            gameObject.GetComponent<Collider>().enabled = true;
        }
    }
}
