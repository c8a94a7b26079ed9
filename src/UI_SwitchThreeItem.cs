/*
 * Clickable item that reports clicks by its GameObject name to the nearest parent UI_SwitchThree,
 * and asks that parent to recolour when its interactable flag changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_SwitchThreeItem : MonoBehaviour, IPointerClickHandler
{
    public bool interactable = true;

    public void setInteractable(bool interactable)
    {
        this.interactable = interactable;
        if (GetComponentInParent<UI_SwitchThree>() != null)
        {
            // Unity's Invoke calls colorize by name with zero delay, after the new flag is set.
            GetComponentInParent<UI_SwitchThree>().Invoke("colorize", 0);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        // Disabled items drop clicks without telling the parent.
        if (!interactable)
            return;
        if (GetComponentInParent<UI_SwitchThree>() != null)
        {
            GetComponentInParent<UI_SwitchThree>().itemClicked(this.gameObject.name);
        }
    }
}
