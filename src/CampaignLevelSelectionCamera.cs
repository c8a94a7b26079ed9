/*
 * Scrolls the level-selection camera sideways with the horizontal input axis, clamped between
 * minPos.x and maxPos.x, and on a left click that raycasts onto an unlocked level node asks
 * CampaignLevelSelection to preview it.
 */
using UnityEngine;

public class CampaignLevelSelectionCamera : MonoBehaviour {

    public Vector3 minPos;
    public Vector3 maxPos;

    private const float speed=1f;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 position = gameObject.transform.position;

        position.x += Input.GetAxis("Horizontal") * speed;

        if(position.x < minPos.x)
        {
            position.x = minPos.x;
        }
        if (position.x > maxPos.x)
        {
            position.x = maxPos.x;
        }

        gameObject.transform.position = position;

		RaycastHit hit;
		if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 1000)) {
			// GetComponentInParent lets a hit on any child collider of a node count; clicks on
			// locked nodes do nothing.
			if (Input.GetKeyDown (KeyCode.Mouse0) && hit.transform.GetComponentInParent<CampaignLevelNode> () != null && !hit.transform.GetComponentInParent<CampaignLevelNode> ().locked) {
				GameObject.FindObjectOfType<CampaignLevelSelection> ().Play (hit.transform.GetComponentInParent<CampaignLevelNode> ());
            }
        }
    }
}
