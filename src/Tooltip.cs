using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one tooltip panel of a menu. A TextTooltip under the pointer shows its text here; the
/// panel follows the pointer while shown.
/// </summary>
public class Tooltip : MonoBehaviour
{
    /// <summary>
    /// The panel shown and hidden; this component itself stays active, so it can always be found.
    /// </summary>
    public GameObject tooltipPanel;
    public Text tooltipText;

    /// <summary>
    /// Screen offset of the panel from the pointer.
    /// </summary>
    public Vector2 pointerOffset = new Vector2(16, -16);

    private TextTooltip currentSource;

    void Awake()
    {
        if (tooltipText == null && tooltipPanel != null)
        {
            Text[] texts = tooltipPanel.GetComponentsInChildren<Text>(true);
            if (texts.Length > 0)
            {
                tooltipText = texts[0];
            }
        }

        hideTooltip();
    }

    void Update()
    {
        if (currentSource == null)
        {
            // The element that opened the tooltip is gone.
            if (isShown())
            {
                hideTooltip();
            }
            return;
        }

        if (tooltipPanel != null && tooltipPanel != gameObject)
        {
            Vector3 pointer = Input.mousePosition;
            tooltipPanel.transform.position = new Vector3(pointer.x + pointerOffset.x, pointer.y + pointerOffset.y, tooltipPanel.transform.position.z);
        }
    }

    /// <summary>
    /// Shows the text of the given element; empty texts show nothing.
    /// </summary>
    public void showTooltip(TextTooltip source)
    {
        if (source == null || string.IsNullOrEmpty(source.text) || tooltipText == null)
        {
            hideTooltip();
            return;
        }

        currentSource = source;
        tooltipText.text = source.text;
        setVisible(true);
    }

    /// <summary>
    /// Hides the tooltip whatever element opened it.
    /// </summary>
    public void hideTooltip()
    {
        currentSource = null;
        if (tooltipText != null)
        {
            tooltipText.text = "";
        }
        setVisible(false);
    }

    /// <summary>
    /// Hides the tooltip only if the given element is the one shown.
    /// </summary>
    public void hideTooltip(TextTooltip source)
    {
        if (currentSource == source)
        {
            hideTooltip();
        }
    }

    private bool isShown()
    {
        if (tooltipPanel != null && tooltipPanel != gameObject)
        {
            return tooltipPanel.activeSelf;
        }
        return tooltipText != null && !string.IsNullOrEmpty(tooltipText.text);
    }

    private void setVisible(bool visible)
    {
        if (tooltipPanel != null && tooltipPanel != gameObject)
        {
            tooltipPanel.SetActive(visible);
        }
        else if (tooltipText != null && tooltipText.gameObject != gameObject)
        {
            tooltipText.gameObject.SetActive(visible);
        }
    }
}
