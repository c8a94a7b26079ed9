using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// One entry of the battle editor's troop lists (an Image slot the editor fills from the enemy
/// database). A click on it hands the unit to place to onClick.
/// </summary>
public class TroopSelectionImage : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class TroopSelectionEvent : UnityEvent<GameObject, int, bool> { }

    /// <summary>
    /// The unit prefab of this entry.
    /// </summary>
    public GameObject prefab;

    /// <summary>
    /// The unit's id in the enemy database.
    /// </summary>
    public int troopId;

    /// <summary>
    /// Whether the unit is placed facing forward.
    /// </summary>
    public bool placeForwardDirection = true;

    /// <summary>
    /// Invoked with prefab, troopId and placeForwardDirection when the entry is clicked.
    /// </summary>
    public TroopSelectionEvent onClick = new TroopSelectionEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        // An empty slot has nothing to place.
        if (prefab == null)
        {
            return;
        }

        onClick.Invoke(prefab, troopId, placeForwardDirection);
    }
}
