/*
 * Runs the gladiator arena round: counts kills from the static kill event, updates the kill label,
 * and removes the player's Shield at start. Update watches for the player losing its
 * CharacterMovementController, then once shows the end panel, which saves a new highscore to
 * PlayerPrefs, colours the background, slows time and frees the cursor for the pause menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GladiatorArenaScreen : MonoBehaviour
{
	[Header("UI")]
	public Image backgroundImage;
	public Text scoreText;
	public Image newHighscoreImage;
	public Image dedicatedPauseMenu;

	[Header("Scene Object")]
	public GameObject player;
	public TimeController timeController;
	public CursorController cursorController;

	[Header("KillCount")]
	public Text killCountText;
	[HideInInspector]
	public int kills = 0;
	/// <summary>
	/// end makes the end panel run only once.
	/// </summary>
	bool end = false;

	[Header("Visuals")]
	public Color badColor = Color.white;
	public Color goodColor = Color.white;

	void Start ()
	{
		backgroundImage.gameObject.SetActive(false);
		newHighscoreImage.gameObject.SetActive(false);
		dedicatedPauseMenu.gameObject.SetActive(false);

		KillNotifier.onEnemyKilled += KillNotifier_onEnemyKilled;

		if(player.GetComponentInChildren<Shield>() != null)
		{
			Destroy(player.GetComponentInChildren<Shield>().gameObject);
		}

		killCountText.text = "Kills: " + kills;
	}

	void OnDestroy()
	{
		KillNotifier.onEnemyKilled -= KillNotifier_onEnemyKilled;
	}

	void Update()
	{
		if(!end)
		{
			if(player.GetComponent<CharacterMovementController>() == null)
			{
				end = true;
				endGamePanel();
			}
		}
	}

	private void KillNotifier_onEnemyKilled(object sender, EventArgs e)
	{
		kills++;

		if(killCountText != null)
		{
			killCountText.text = "Kills: " + kills;
		}
	}

	void endGamePanel()
	{
		// A missing key reads as 0, so the first round with any kill sets a record.
		int highscore = PlayerPrefs.GetInt("gladiatorArenaHighscore");

		backgroundImage.gameObject.SetActive(true);

		// Strictly greater: tying the highscore shows badColor and saves nothing.
		if(kills > highscore)
		{
			highscore = kills;
			PlayerPrefs.SetInt("gladiatorArenaHighscore", highscore);

			backgroundImage.color = goodColor;
			newHighscoreImage.gameObject.SetActive(true);
		}
		else
		{
			backgroundImage.color = badColor;
		}

		scoreText.text = "Score:\t\t\t" + kills + "\nHighscore:\t" + highscore;

		timeController.lerpToEnd();
		dedicatedPauseMenu.gameObject.SetActive(true);
		cursorController.keepCursorUnlocked = true;
	}
}
