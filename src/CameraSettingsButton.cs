/*
 * Makes a held button repeat: each frame it raycasts the UI under the mouse and, while the left
 * button is down over this object, invokes onClick on top of the Button's own click event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CameraSettingsButton : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, hits);
        for (int i = 0; i < hits.Count; i++)
        {
            if (hits[i].gameObject == this.gameObject && Input.GetKey(KeyCode.Mouse0))
            {
                gameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }
}
