using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message to the player for a number of seconds. A new message replaces the one
/// shown. The time counts unscaled, so messages also go away while the game is paused.
/// </summary>
public class MessageSystem : MonoBehaviour
{
    /// <summary>
    /// The panel shown with the message (optional); messageText, or else the panel's first Text,
    /// carries the message. This component itself stays active so its timer keeps running.
    /// </summary>
    public GameObject messagePanel;
    public Text messageText;

    private Coroutine hideRoutine;

    void Awake()
    {
        if (messageText == null && messagePanel != null)
        {
            Text[] texts = messagePanel.GetComponentsInChildren<Text>(true);
            if (texts.Length > 0)
            {
                messageText = texts[0];
            }
        }

        setVisible(false);
    }

    public void showMessage(string message, float seconds)
    {
        if (hideRoutine != null)
        {
            StopCoroutine(hideRoutine);
            hideRoutine = null;
        }

        messageText.text = message;
        setVisible(true);

        hideRoutine = StartCoroutine(hideAfter(seconds));
    }

    private IEnumerator hideAfter(float seconds)
    {
        float elapsed = 0;
        while (elapsed < seconds)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        setVisible(false);
        messageText.text = "";
        hideRoutine = null;
    }

    private void setVisible(bool visible)
    {
        if (messagePanel != null && messagePanel != gameObject)
        {
            messagePanel.SetActive(visible);
        }

        if (messageText != null && messageText.gameObject != gameObject)
        {
            messageText.gameObject.SetActive(visible);
        }
    }
}
