/*
 * Tracks whether the pointer is over this UI object through EventSystem enter and exit events, and
 * exposes the flag read-only.
 */
using UnityEngine;
using UnityEngine.EventSystems; 

public class MouseHoverDetection : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    bool hovered = false;

    public bool IsMouseOverGameObject
    {
        get { return hovered; }
    }

    /// <summary>
    /// Clears the flag, so a re-enabled object reports no hover until the pointer enters again.
    /// </summary>
    void OnDisable()
    {
        hovered = false;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData data)
    {
        hovered = false;
    }
}
