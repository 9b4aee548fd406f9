// Stand-in for Unity's Time (UnityEngine): frame clock advanced by EngineLoop.RunFrame.

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // Unlike Unity, dt is not capped at maximumDeltaTime.
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}
