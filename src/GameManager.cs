/*
 * Every frame locks the cursor to the game view and hides it.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
	void Start ()
	{

	}
	
	void Update () {
		showInGameCursor();
	}

	void showInGameCursor()
    {
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	void showDefaultCursor()
    {
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}
}
