// Plain stand-in for the Unity engine (not the engine itself): Time, advanced by the host's fixed frame time.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        static float frameDelta;
        static float unscaledDelta;
        internal static float fixedTimeInternal;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        /// <summary>The scaled length of this frame; inside FixedUpdate the fixed step.</summary>
        public static float deltaTime { get { return Hosting.Engine.InFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float time { get; private set; }
        public static float fixedTime { get { return fixedTimeInternal; } }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time; } }
        /// <summary>Unscaled seconds since the start, counted in the host's frames so that runs repeat.</summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float smoothDeltaTime { get { return frameDelta; } }

        internal static void BeginFrame(float unscaled)
        {
            unscaledDelta = unscaled;
            frameDelta = unscaled * scale;
            time += frameDelta;
            unscaledTime += unscaled;
        }

        internal static void EndFrame() { frameCount++; }

        internal static void Reset()
        {
            scale = 1f;
            frameDelta = unscaledDelta = 0f;
            fixedTimeInternal = 0f;
            time = 0f;
            unscaledTime = 0f;
            fixedDeltaTime = 0.02f;
        }
    }
}
