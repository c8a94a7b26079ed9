/*
 * Runs a two-option switch. Awake finds the LeftSideOption and RightSideOption child images and
 * their texts. A click flips a private bool, colorize redraws both sides from it, and
 * onValueChanged reports the new side. OnValidate repeats the lookup and redraw in the editor, so
 * colour edits show in the inspector.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_Switch : MonoBehaviour, IPointerClickHandler
{
    public class UI_SwitchEvent : UnityEvent<bool> { };

    [Header("Visuals")]
    public Color optionBackgroundColor = Color.white;
    public Color leftOptionHighlightedColor = Color.red;
    public Color rightOptionHighlightedColor = Color.blue;
    public Color optionTextColor = Color.white;
    public Color leftOptionHighlightedTextColor = Color.white;
    public Color rightOptionHighlightedTextColor = Color.white;

    private Image leftSideOption;
    private Image rightSideOption;

    private Text leftText;
    private Text rightText;

    /// <summary>
    /// False selects the left option, which is the default for a new switch. True selects the right
    /// option.
    /// </summary>
    private bool value;

    public UI_SwitchEvent onValueChanged = new UI_SwitchEvent();


    /// <summary>
    /// isLeft is true when value is false, isRight when value is true: each matches its
    /// highlighted side.
    /// </summary>
    public bool isLeft { get { if (value == false) return true; else return false; } }
    public bool isRight { get { if (value == true) return true; else return false; } }

    private void Awake()
    {
        leftSideOption = gameObject.transform.FindChild("LeftSideOption").GetComponent<Image>();
        rightSideOption = gameObject.transform.FindChild("RightSideOption").GetComponent<Image>();

        leftText = leftSideOption.GetComponentInChildren<Text>();
        rightText = rightSideOption.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// This can run in the editor before Awake has filled the references, so it looks them up first
    /// to avoid null images in colorize.
    /// </summary>
    private void OnValidate()
    {
        if (leftSideOption == null)
        {
            Awake();
        }
        colorize();
    }

    /// <summary>
    /// Both sides are reset to the base colours and then only the selected side is highlighted, so
    /// each call fully redraws the switch.
    /// </summary>
    private void colorize()
    {
        leftSideOption.color = optionBackgroundColor;
        rightSideOption.color = optionBackgroundColor;

        leftText.color = optionTextColor;
        rightText.color = optionTextColor;

        if (isLeft)
        {
            leftSideOption.color = leftOptionHighlightedColor;
            leftText.color = leftOptionHighlightedTextColor;
        }
        else
        {
            rightSideOption.color = rightOptionHighlightedColor;
            rightText.color = rightOptionHighlightedTextColor;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        value = !value;

        colorize();

        if (onValueChanged != null)
        {
            // Listeners receive isLeft, which is the opposite of the internal value. For example,
            // after a click sets value to true they get false, meaning the right side is
            // highlighted.
            onValueChanged.Invoke(isLeft);
        }
    }
}
