using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// One entry of the battle editor's object list (walls, towers, castle parts, traps), filled from
/// the object database. A click on it hands the object to place to onClick.
/// </summary>
public class ObjectSelectionImage : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class ObjectSelectionEvent : UnityEvent<GameObject, int> { }

    /// <summary>
    /// The object prefab of this entry.
    /// </summary>
    public GameObject prefab;

    /// <summary>
    /// The object's id in the object database.
    /// </summary>
    public int objectId;

    /// <summary>
    /// Invoked with prefab and objectId when the entry is clicked.
    /// </summary>
    public ObjectSelectionEvent onClick = new ObjectSelectionEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        // An empty slot has nothing to place.
        if (prefab == null)
        {
            return;
        }

        onClick.Invoke(prefab, objectId);
    }
}
