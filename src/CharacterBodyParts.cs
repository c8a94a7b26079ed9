using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The hands of a character and its death: createCompleteRagdoll turns the character into a limp
/// body that no longer fights, moves or counts as a unit.
/// </summary>
public class CharacterBodyParts : MonoBehaviour
{
    /// <summary>
    /// Hand bones; held weapons and shields are parented to them.
    /// </summary>
    public GameObject rightHand;
    public GameObject leftHand;

    /// <summary>
    /// Raised once, when the ragdoll is created (mounts pass their death on to the rider).
    /// </summary>
    public UnityEvent onCreateCompleteRagdoll = new UnityEvent();

    private bool ragdollCreated;

    /// <summary>
    /// Kills the character. Its AI goes (HealthComponent then counts the kill) and its Unit goes
    /// (the unit managers and the end-of-game checks stop counting it). The character controller
    /// and the animator are switched off so it stops moving and swinging, and the body's limbs are
    /// left to gravity. Later calls do nothing, so callers may repeat it every frame.
    /// </summary>
    public void createCompleteRagdoll()
    {
        if (ragdollCreated)
        {
            return;
        }
        ragdollCreated = true;

        if (gameObject.GetComponent<AI>() != null)
        {
            Destroy(gameObject.GetComponent<AI>());
        }
        if (gameObject.GetComponent<Unit>() != null)
        {
            Destroy(gameObject.GetComponent<Unit>());
        }

        if (gameObject.GetComponent<CharacterController>() != null)
        {
            gameObject.GetComponent<CharacterController>().enabled = false;
        }

        Animator an = gameObject.GetComponent<Animator>();
        if (an != null)
        {
            an.SetInteger("IsAttacking", 0);
            an.SetBool("IsWalking", false);
            an.enabled = false;
        }

        // The limbs fall; held weapons and shields keep their own state.
        foreach (Rigidbody rb in gameObject.GetComponentsInChildren<Rigidbody>())
        {
            if (rb.GetComponentInParent<Weapon>() != null || rb.GetComponentInParent<Shield>() != null)
            {
                continue;
            }
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.constraints = RigidbodyConstraints.None;
        }

        onCreateCompleteRagdoll.Invoke();
    }
}
