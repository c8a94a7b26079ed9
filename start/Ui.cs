// Helpers for the start program's scene builders: world objects and UI controls, named as the
// game's code and the `click`/`set` commands find them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Objects with a parent are attached with worldPositionStays false, so they keep their default
/// local position, rotation and scale under the parent. Objects with no parent become scene roots.
/// </summary>
public static class Ui
{
    public static GameObject Obj(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Obj<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>A UI object: a GameObject with a RectTransform under parent.</summary>
    public static GameObject Rect(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        // The RectTransform is added before parenting, so the object is attached as a UI rect
        // rather than as a plain Transform.
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        // Layer 5 is Unity's built-in UI layer.
        go.layer = 5;
        // Deactivation comes last, so callers can still add components and children to an object
        // that starts hidden.
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Rect<T>(string name, Transform parent) where T : Component
    {
        return Rect(name, parent).AddComponent<T>();
    }

    public static Transform Canvas(string name = "Canvas")
    {
        // This gives a parentless root with only a RectTransform, named "Canvas" by default.
        return Rect(name, null).transform;
    }

    public static Text Text(string name, Transform parent, string text = "")
    {
        Text t = Rect<Text>(name, parent);
        t.text = text;
        return t;
    }

    public static Button Button(string name, Transform parent, string label = null)
    {
        GameObject go = Rect(name, parent);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        // Only a null label skips the child Text; an empty string still creates one named name +
        // "Text".
        if (label != null) Text(name + "Text", go.transform, label);
        return b;
    }

    public static Toggle Toggle(string name, Transform parent, bool on = false)
    {
        Toggle t = Rect<Toggle>(name, parent);
        t.isOn = on;
        return t;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, float value, bool whole = false)
    {
        Slider s = Rect<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        // The value is set after the range and wholeNumbers, so it is checked against the final
        // settings. For example, min 0, max 10, whole true and value 3.6 gives 4.
        s.value = value;
        return s;
    }

    public static Dropdown Dropdown(string name, Transform parent, params string[] options)
    {
        Dropdown d = Rect<Dropdown>(name, parent);
        // Options are appended in argument order, so each option's index matches its position in
        // the call.
        foreach (string o in options) d.options.Add(new Dropdown.OptionData(o));
        return d;
    }

    public static InputField Input(string name, Transform parent, string text = "")
    {
        InputField f = Rect<InputField>(name, parent);
        f.text = text;
        return f;
    }

    public static Image Image(string name, Transform parent)
    {
        return Rect<Image>(name, parent);
    }

    /// <summary>The camera the game finds as Camera.main.</summary>
    public static Camera MainCamera(Vector3 position, Vector3 euler)
    {
        GameObject go = Obj("Main Camera");
        // Camera.main finds a camera by this tag, so the tag must be set for the game to find this
        // camera.
        go.tag = "MainCamera";
        go.transform.position = position;
        go.transform.eulerAngles = euler;
        go.AddComponent<AudioListener>();
        return go.AddComponent<Camera>();
    }

    public static Light DirectionalLight()
    {
        GameObject go = Obj("Directional Light");
        go.transform.eulerAngles = new Vector3(50, -30, 0);
        return go.AddComponent<Light>();
    }

    public static EventSystem EventSystem()
    {
        return Obj<EventSystem>("EventSystem");
    }
}
