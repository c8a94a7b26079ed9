/*
 * Runs a three-option selector whose int value is 0 for left, 1 for middle and 2 for right. Awake
 * fills the option images and texts from named children. itemClicked and setValue both set the
 * value, call colorize and fire onValueChanged. colorize highlights the chosen option and dims any
 * option whose UI_SwitchThreeItem is not interactable.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class UI_SwitchThree : MonoBehaviour
{
    public class UI_SwitchEvent : UnityEvent<int> { };

    [Header("Visuals")]
    public Color optionBackgroundColor = Color.white;
    public Color optionTextColor = Color.white;
    public Color optionHighlightedColor = Color.gray;
    public Color optionHighlightedTextColor = Color.gray;

    /// <summary>
    /// These public images are overwritten by the named-child lookup in Awake.
    /// </summary>
    public Image leftSideOption;
    public Image rightSideOption;
    public Image middleSideOption;

    private Text leftText;
    private Text rightText;
    private Text middleText;

    private int value;

    public UI_SwitchEvent onValueChanged = new UI_SwitchEvent();


    public int Value { get { return value; } }

    private void Awake()
    {
        leftSideOption = gameObject.transform.FindChild("LeftSideOption").GetComponent<Image>();
        rightSideOption = gameObject.transform.FindChild("RightSideOption").GetComponent<Image>();
        middleSideOption = gameObject.transform.FindChild("MiddleSideOption").GetComponent<Image>();

        leftText = leftSideOption.GetComponentInChildren<Text>();
        rightText = rightSideOption.GetComponentInChildren<Text>();
        middleText = middleSideOption.GetComponentInChildren<Text>();
    }

    private void OnValidate()
    {
        if (leftSideOption == null)
        {
            Awake();
        }
        colorize();
    }

    /// <summary>
    /// This goes through itemClicked, so the redraw and the event match a click. Values other than
    /// 0, 1 and 2 do nothing.
    /// </summary>
    public void setValue(int value)
    {
        if (value == 0)
        {
            itemClicked("LeftSideOption");
        }
        else if (value == 1)
        {
            itemClicked("MiddleSideOption");
        }
        else if (value == 2)
        {
            itemClicked("RightSideOption");
        }
    }

    private void colorize()
    {
        // colorize can be reached from setValue or OnValidate before Awake, so it fills the
        // references lazily.
        if (leftText == null)
        {
            Awake();
        }

        leftSideOption.color = optionBackgroundColor;
        rightSideOption.color = optionBackgroundColor;
        middleSideOption.color = optionBackgroundColor;

        leftText.color = optionTextColor;
        rightText.color = optionTextColor;
        middleText.color = optionTextColor;

        switch (value)
        {
            case 0:
                leftSideOption.color = optionHighlightedColor;
                leftText.color = optionHighlightedTextColor;
                break;
            case 1:
                middleSideOption.color = optionHighlightedColor;
                middleText.color = optionHighlightedTextColor;
                break;
            case 2:
                rightSideOption.color = optionHighlightedColor;
                rightText.color = optionHighlightedTextColor;
                break;
        }

        // A disabled option gets the background colour at half alpha, even if it is the selected
        // one. For example, an alpha of 1 becomes 0.5. Each option image must carry a
        // UI_SwitchThreeItem, or this line throws.
        if (!rightSideOption.GetComponent<UI_SwitchThreeItem>().interactable)
        {
            rightSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
        }
        if (!middleSideOption.GetComponent<UI_SwitchThreeItem>().interactable)
        {
            middleSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
        }
        if (!leftSideOption.GetComponent<UI_SwitchThreeItem>().interactable)
        {
            leftSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
        }
    }

    /// <summary>
    /// An unknown name leaves the value as it is, but the option is still redrawn and the event
    /// still fires with the old value.
    /// </summary>
    public void itemClicked(string itemName)
    {
        if (itemName == "LeftSideOption")
        {
            value = 0;
        }
        else if (itemName == "MiddleSideOption")
        {
            value = 1;
        }
        else if (itemName == "RightSideOption")
        {
            value = 2;
        }

        colorize();

        if (onValueChanged != null)
        {
            onValueChanged.Invoke(value);
        }
    }
}
