using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_SwitchThreeItem : MonoBehaviour, IPointerClickHandler
{
    public bool interactable = true;

    public void setInteractable(bool interactable)
    {
        this.interactable = interactable;
        if (FindObjectOfType<UI_SwitchThree>() != null)
        {
            // Invoke finds colorize by name, so renaming that method silently stops the
            // recolouring.
            FindObjectOfType<UI_SwitchThree>().Invoke("colorize", 0);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (!interactable)
            return;
        if (FindObjectOfType<UI_SwitchThree>() != null)
        {
            // The selector identifies the chosen option by this GameObject's name.
            FindObjectOfType<UI_SwitchThree>().itemClicked(this.gameObject.name);
        }
    }
}
