/*
 * Snaps an armor piece to its stored local position and Euler rotation when it starts, but only if
 * it already has a parent.
 */
using UnityEngine;

public class Armor : MonoBehaviour
{
    public Vector3 defaultPosition;
    public Vector3 defaultRotation;

    public const float cutWeaponMultiplier = 0.3f;
    public const float hitWeaponMultiplier = 0.75f;

    // Use this for initialization
    void Start()
    {
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.localPosition = defaultPosition;
            gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
        }

    }
}
