// Plain stand-in for the Unity engine (not the engine itself): the event system (pointer over UI, UI raycast, pointer handlers) and the host's UI driver UIHost.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>The base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        internal EventSystem eventSystem { get { return m_EventSystem; } }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    /// <summary>One UI object under the pointer.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>
    /// The scene's event system. current is the last one enabled (and still enabled). Where the
    /// pointer is comes from the host (UnityEngine.Hosting.UIHost.PointerOver).
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                for (int i = s_Enabled.Count - 1; i >= 0; i--)
                {
                    if (s_Enabled[i] == null)
                        s_Enabled.RemoveAt(i);
                    else
                        return s_Enabled[i];
                }
                return null;
            }
        }

        private void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        /// <summary>True when the pointer is over a UI object.</summary>
        public bool IsPointerOverGameObject()
        {
            return Hosting.UIHost.PointerOver != null;
        }

        /// <summary>
        /// Fills raycastResults (cleared first) with the UI objects under the pointer: the object the
        /// pointer is over, then each ancestor that is UI too (a Graphic or a Selectable), nearest first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GameObject over = Hosting.UIHost.PointerOver;
            if (over == null)
                return;
            raycastResults.Add(new RaycastResult { gameObject = over });
            for (Transform t = over.transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponent<Graphic>() != null || t.GetComponent<Selectable>() != null)
                    raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
            }
        }
    }
}

namespace UnityEngine.Hosting
{
    using UnityEngine.EventSystems;

    /// <summary>
    /// The host's side of the UI: where the pointer is, clicks and values set as a user would, and
    /// the UI as lines of text.
    /// </summary>
    public static class UIHost
    {
        private static GameObject s_PointerOver;

        /// <summary>
        /// The UI object under the pointer, or null when the pointer is over the world. Reads null
        /// once that object is destroyed or inactive. Setting it sends IPointerExitHandler to the
        /// objects the pointer leaves and IPointerEnterHandler to those it enters (the object and
        /// its ancestors).
        /// </summary>
        public static GameObject PointerOver
        {
            get
            {
                if (s_PointerOver == null || !s_PointerOver.activeInHierarchy)
                    return null;
                return s_PointerOver;
            }
            set
            {
                GameObject old = PointerOver;
                GameObject now = (value == null || !value.activeInHierarchy) ? null : value;
                s_PointerOver = now;
                if (ReferenceEquals(old, now))
                    return;
                List<GameObject> oldChain = Chain(old);
                List<GameObject> newChain = Chain(now);
                PointerEventData data = NewPointerData();
                foreach (GameObject go in oldChain)
                {
                    if (newChain.Contains(go))
                        continue;
                    foreach (Component c in Receivers(go))
                    {
                        IPointerExitHandler h = c as IPointerExitHandler;
                        if (h != null)
                            Call(() => h.OnPointerExit(data));
                    }
                }
                foreach (GameObject go in newChain)
                {
                    if (oldChain.Contains(go))
                        continue;
                    foreach (Component c in Receivers(go))
                    {
                        IPointerEnterHandler h = c as IPointerEnterHandler;
                        if (h != null)
                            Call(() => h.OnPointerEnter(data));
                    }
                }
            }
        }

        /// <summary>
        /// A pointer click on the active scene object named name: the pointer moves over it
        /// (enter messages), then the nearest object from it upward that has an
        /// IPointerClickHandler gets OnPointerClick on each such component (Button presses
        /// onClick if interactable and enabled; Toggle flips). False if no such object is active.
        /// The pointer stays over the object until the host moves it (PointerOver = null).
        /// </summary>
        public static bool Click(string name)
        {
            GameObject target = FindActive(name, go => FindClickReceiver(go) != null);
            if (target == null)
                return false;
            PointerOver = target;
            GameObject receiver = FindClickReceiver(target);
            if (receiver == null)
                return true;
            PointerEventData data = NewPointerData();
            foreach (Component c in Receivers(receiver))
            {
                IPointerClickHandler h = c as IPointerClickHandler;
                if (h != null)
                    Call(() => h.OnPointerClick(data));
            }
            return true;
        }

        /// <summary>
        /// Sets the active Toggle (on/off/true/false/1/0), Slider (a number), Dropdown (an index or
        /// an option's text) or InputField (any text) named name as a user would, so its
        /// onValueChanged fires on a change. False if none is found, it is not interactable, or
        /// the value does not fit.
        /// </summary>
        public static bool Set(string name, string value)
        {
            GameObject go = FindActive(name, g => ControlOf(g) != null);
            Selectable control = go == null ? null : ControlOf(go);
            if (control == null || !control.Usable)
                return false;
            value = value ?? "";

            Toggle toggle = control as Toggle;
            if (toggle != null)
            {
                string v = value.Trim().ToLowerInvariant();
                if (v == "on" || v == "true" || v == "1") toggle.isOn = true;
                else if (v == "off" || v == "false" || v == "0") toggle.isOn = false;
                else return false;
                return true;
            }

            Slider slider = control as Slider;
            if (slider != null)
            {
                float f;
                if (!float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                    return false;
                slider.value = f;
                return true;
            }

            Dropdown dropdown = control as Dropdown;
            if (dropdown != null)
            {
                int index = -1;
                for (int i = 0; i < dropdown.options.Count && index < 0; i++)
                    if (dropdown.options[i] != null && dropdown.options[i].text == value)
                        index = i;
                for (int i = 0; i < dropdown.options.Count && index < 0; i++)
                    if (dropdown.options[i] != null && string.Equals(dropdown.options[i].text, value.Trim(), StringComparison.OrdinalIgnoreCase))
                        index = i;
                int n;
                if (index < 0 && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    index = n;
                if (index < 0 || index >= dropdown.options.Count)
                    return false;
                dropdown.value = index;
                return true;
            }

            InputField input = control as InputField;
            if (input != null)
            {
                input.text = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The UI as text, one line per item, in hierarchy order: "button NAME", "toggle NAME on|off",
        /// "dropdown NAME = i (opt0|opt1|...)", "slider NAME = v", "input NAME = 'text'" (a control
        /// that is not interactable ends with " [disabled]"), and "text NAME: content" for every
        /// enabled Text and every TextMesh. Only active objects; line breaks in texts show as \n.
        /// </summary>
        public static IEnumerable<string> Describe()
        {
            List<string> lines = new List<string>();
            foreach (GameObject go in ActiveInOrder())
            {
                foreach (Component c in go.GetComponents<Component>())
                {
                    if (c == null)
                        continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.enabled)
                        continue;
                    string line = DescribeOne(go.name, c);
                    if (line != null)
                        lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>The GUI boxes drawn in the latest frame that drew any (GUI.Box).</summary>
        public static IReadOnlyList<KeyValuePair<Rect, string>> Boxes
        {
            get { return GUI.Boxes; }
        }

        private static string DescribeOne(string name, Component c)
        {
            string off = "";
            Selectable s = c as Selectable;
            if (s != null && !s.interactable)
                off = " [disabled]";

            if (c is Button)
                return "button " + name + off;
            Toggle toggle = c as Toggle;
            if (toggle != null)
                return "toggle " + name + " " + (toggle.isOn ? "on" : "off") + off;
            Dropdown dropdown = c as Dropdown;
            if (dropdown != null)
            {
                List<string> opts = new List<string>();
                foreach (Dropdown.OptionData o in dropdown.options)
                    opts.Add(o == null ? "" : OneLine(o.text));
                return "dropdown " + name + " = " + dropdown.value.ToString(CultureInfo.InvariantCulture) + " (" + string.Join("|", opts) + ")" + off;
            }
            Slider slider = c as Slider;
            if (slider != null)
                return "slider " + name + " = " + slider.value.ToString("0.###", CultureInfo.InvariantCulture) + off;
            InputField input = c as InputField;
            if (input != null)
                return "input " + name + " = '" + OneLine(input.text) + "'" + off;
            Text text = c as Text;
            if (text != null)
                return "text " + name + ": " + OneLine(text.text);
            TextMesh mesh = c as TextMesh;
            if (mesh != null)
                return "text " + name + ": " + OneLine(mesh.text);
            return null;
        }

        private static string OneLine(string s)
        {
            if (s == null)
                return "";
            return s.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>Active scene objects, roots first, each followed by its children in order.</summary>
        private static List<GameObject> ActiveInOrder()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go == null || go.transform.parent != null)
                    continue;
                AddActive(go.transform, result);
            }
            return result;
        }

        private static void AddActive(Transform t, List<GameObject> result)
        {
            if (t == null || !t.gameObject.activeSelf)
                return;
            result.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++)
                AddActive(t.GetChild(i), result);
        }

        /// <summary>The first active object named name (hierarchy order), preferring one that fits.</summary>
        private static GameObject FindActive(string name, Predicate<GameObject> fits)
        {
            GameObject first = null;
            foreach (GameObject go in ActiveInOrder())
            {
                if (go.name != name)
                    continue;
                if (fits(go))
                    return go;
                if (first == null)
                    first = go;
            }
            return first;
        }

        private static Selectable ControlOf(GameObject go)
        {
            foreach (Component c in go.GetComponents<Component>())
                if (c is Toggle || c is Slider || c is Dropdown || c is InputField)
                    return (Selectable)c;
            return null;
        }

        private static GameObject FindClickReceiver(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (Component c in Receivers(t.gameObject))
                    if (c is IPointerClickHandler)
                        return t.gameObject;
            }
            return null;
        }

        /// <summary>The components of go that take events: all but disabled Behaviours.</summary>
        private static List<Component> Receivers(GameObject go)
        {
            List<Component> list = new List<Component>();
            if (go == null || !go.activeInHierarchy)
                return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c == null)
                    continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.enabled)
                    continue;
                list.Add(c);
            }
            return list;
        }

        private static List<GameObject> Chain(GameObject go)
        {
            List<GameObject> chain = new List<GameObject>();
            if (go == null)
                return chain;
            for (Transform t = go.transform; t != null; t = t.parent)
                chain.Add(t.gameObject);
            return chain;
        }

        private static PointerEventData NewPointerData()
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = Input.mousePosition;
            return data;
        }

        /// <summary>An exception in a handler is logged; the other handlers still run.</summary>
        private static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString(), null);
            }
        }
    }
}
