// Stand-in for the node-graph editor framework: its frame-rate counter.
using System.Diagnostics;

namespace NodeEditorFramework.Utilities
{
    public static class FPSCounter
    {
        public static float currentFPS;
        private static Stopwatch s_Stopwatch;
        private static int s_Frames;

        public static void Create()
        {
            s_Stopwatch = Stopwatch.StartNew();
            s_Frames = 0;
            currentFPS = 0f;
        }

        /// <summary>
        /// Counts a frame; the rate is refreshed every half second.
        /// </summary>
        public static void Update()
        {
            if (s_Stopwatch == null)
            {
                Create();
            }
            s_Frames++;
            double lElapsed = s_Stopwatch.Elapsed.TotalSeconds;
            if (lElapsed >= 0.5)
            {
                currentFPS = (float)(s_Frames / lElapsed);
                s_Frames = 0;
                s_Stopwatch.Restart();
            }
        }
    }
}
