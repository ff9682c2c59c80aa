// Stand-in for the Unity engine: QualitySettings.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int s_Level = 2;

        public static string[] names { get { return new string[] { "Low", "Medium", "High" }; } }
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 40f;
        public static float lodBias { get; set; } = 1f;

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }

        public static void IncreaseLevel() { SetQualityLevel(s_Level + 1); }

        public static void DecreaseLevel() { SetQualityLevel(s_Level - 1); }
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }
}
