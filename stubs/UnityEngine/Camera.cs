// Plain stand-in for the Unity engine (not the engine itself): Camera (one perspective projection), Screen, Cursor, GUI.Box and GUIStyle.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A camera: one projection used both ways, so ScreenPointToRay(WorldToScreenPoint(p)) passes
    /// through p. Screen pixels run from (0,0) at the bottom left to (Screen.width, Screen.height);
    /// a screen point's z is the distance along the camera's forward axis. The camera's scale is
    /// not part of the view.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; } = false;
        public float orthographicSize { get; set; } = 5f;

        /// <summary>Width over height of the screen.</summary>
        public float aspect
        {
            get { return Screen.height <= 0 ? 1f : (float)Screen.width / Screen.height; }
        }

        private static Camera s_Main;
        private static int s_MainFrame = -1;

        /// <summary>
        /// The newest enabled camera on an active object tagged "MainCamera", or null. Looked up
        /// once a frame, and again whenever the one found stops qualifying.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (s_MainFrame == Time.frameCount && IsMain(s_Main))
                    return s_Main;
                s_Main = null;
                // The newest one wins: a camera brought in later (the player's own) takes over.
                foreach (Camera c in Hosting.Engine.FindAll<Camera>(false))
                {
                    if (IsMain(c))
                        s_Main = c;
                }
                s_MainFrame = Time.frameCount;
                return s_Main;
            }
        }

        private static bool IsMain(Camera c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera";
        }

        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        private float HalfHeight
        {
            get
            {
                if (orthographic)
                    return orthographicSize;
                return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            }
        }

        /// <summary>The screen point (pixels, z = distance in front of the camera) of a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformDirection(position - transform.position);
            float hh = HalfHeight;
            float hw = hh * aspect;
            float nx, ny;
            if (orthographic)
            {
                nx = local.x / hw;
                ny = local.y / hh;
            }
            else
            {
                float z = local.z == 0f ? 1e-6f : local.z;
                nx = local.x / (z * hw);
                ny = local.y / (z * hh);
            }
            return new Vector3((nx * 0.5f + 0.5f) * Screen.width, (ny * 0.5f + 0.5f) * Screen.height, local.z);
        }

        /// <summary>The world point at a screen point, position.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local = ScreenLocal(position, position.z);
            return transform.position + transform.TransformDirection(local);
        }

        /// <summary>The ray from the near plane through a screen point (z ignored), direction of length 1.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 nearLocal = ScreenLocal(position, nearClipPlane);
            Vector3 origin = transform.position + transform.TransformDirection(nearLocal);
            Vector3 direction;
            if (orthographic)
                direction = transform.TransformDirection(new Vector3(0f, 0f, 1f));
            else
                direction = transform.TransformDirection(ScreenLocal(position, 1f));
            return new Ray(origin, direction.normalized);
        }

        // Camera-space point (x right, y up, z forward) of a screen point at distance z.
        private Vector3 ScreenLocal(Vector3 screen, float z)
        {
            float hh = HalfHeight;
            float hw = hh * aspect;
            float nx = Screen.width <= 0 ? 0f : screen.x / Screen.width * 2f - 1f;
            float ny = Screen.height <= 0 ? 0f : screen.y / Screen.height * 2f - 1f;
            if (orthographic)
                return new Vector3(nx * hw, ny * hh, z);
            return new Vector3(nx * hw * z, ny * hh * z, z);
        }
    }

    /// <summary>The screen size in pixels (1920 x 1080 unless the host sets another).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    /// <summary>The mouse cursor's lock and visibility, held as set.</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    /// <summary>A GUI style; only passed along.</summary>
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn; the boxes of the latest frame that drew are kept for the host.</summary>
    public static class GUI
    {
        private static readonly List<KeyValuePair<Rect, string>> s_Boxes = new List<KeyValuePair<Rect, string>>();
        private static int s_Frame = -1;

        internal static IReadOnlyList<KeyValuePair<Rect, string>> Boxes { get { return s_Boxes; } }

        public static void Box(Rect position, string text)
        {
            if (s_Frame != Time.frameCount)
            {
                s_Boxes.Clear();
                s_Frame = Time.frameCount;
            }
            s_Boxes.Add(new KeyValuePair<Rect, string>(position, text ?? ""));
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Box(position, text);
        }
    }
}
