// Stand-in for Unity's UnityEngine.Time (engine host; not rebuilt): frame clock advanced by Engine.Step.
namespace UnityEngine
{
    public class Time
    {
        static Time()
        {
            ResetState();
        }

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Here this grows only by the simulated step passed to Advance, exactly like time. In
        /// Unity it tracks real wall-clock seconds.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void ResetState()
        {
            time = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
            deltaTime = UnityStandIn.Engine.DeltaTime;
        }

        internal static void Advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            realtimeSinceStartup += seconds;
            frameCount++;
        }
    }
}
