using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Gives a UI element a tooltip text: while the pointer is over the element the scene's Tooltip
/// shows the text.
/// </summary>
public class TextTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [TextArea(3, 10)]
    public string text;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Tooltip tooltip = FindObjectOfType<Tooltip>();
        if (tooltip != null)
        {
            tooltip.showTooltip(this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hide();
    }

    /// <summary>
    /// No exit event arrives once the element is hidden, so its tooltip goes with it.
    /// </summary>
    void OnDisable()
    {
        hide();
    }

    private void hide()
    {
        Tooltip tooltip = FindObjectOfType<Tooltip>();
        if (tooltip != null)
        {
            tooltip.hideTooltip(this);
        }
    }
}
