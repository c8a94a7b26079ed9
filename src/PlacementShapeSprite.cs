using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// One button of the battle editor's formation shapes. A click on it hands its shape to onClick.
/// </summary>
public class PlacementShapeSprite : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class PlacementShapeEvent : UnityEvent<CustomBattleEditor.PlacementShape> { }

    /// <summary>
    /// The formation this button stands for.
    /// </summary>
    public CustomBattleEditor.PlacementShape shape;

    /// <summary>
    /// Invoked with shape when the button is clicked.
    /// </summary>
    public PlacementShapeEvent onClick = new PlacementShapeEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke(shape);
    }
}
