/*
 * Unity component that stores one integer index on its GameObject.
 */
using UnityEngine;

public class BoneIndex : MonoBehaviour
{
    /// <summary>
    /// Defaults to -1; being public, Unity serializes it and shows it in the Inspector.
    /// </summary>
    public int index = -1;
}
