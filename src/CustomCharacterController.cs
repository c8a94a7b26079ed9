/*
 * Declares an empty behaviour whose attribute makes Unity add a CapsuleCollider to its object.
 */
using UnityEngine;


[RequireComponent(typeof(CapsuleCollider))]
public class CustomCharacterController : MonoBehaviour { }
