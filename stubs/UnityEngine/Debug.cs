// Plain stand-in for the Unity engine (not the engine itself): Debug, logging to the host's log sink.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logs text with a level prefix to the host log; context is ignored and the Draw methods draw
    /// nothing.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Hosting.Engine.Log("" + message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Hosting.Engine.Log("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Hosting.Engine.Log("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Hosting.Engine.Log("Exception: " + e); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
