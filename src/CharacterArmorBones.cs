using UnityEngine;

/// <summary>
/// The bones armour pieces are attached to (helmet on head_end, chest plates on middle, arm and leg
/// pieces on their limbs). The first-person camera is parented to head_end.
/// </summary>
public class CharacterArmorBones : MonoBehaviour
{
    public GameObject head_end;
    public GameObject middle;
    public GameObject rightArm;
    public GameObject leftArm;
    public GameObject rightLeg;
    public GameObject leftLeg;
}
