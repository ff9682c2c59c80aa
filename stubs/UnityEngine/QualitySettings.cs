// Stand-in for the Unity engine: QualitySettings. The level chosen is kept in PlayerPrefs, as the engine keeps it
// between runs.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private const string LEVEL_KEY = "UnityGraphicsQuality";

        public static string[] names { get { return new string[] { "Low", "Medium", "High" }; } }
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 40f;
        public static float lodBias { get; set; } = 1f;

        public static int GetQualityLevel() { return PlayerPrefs.GetInt(LEVEL_KEY, 2); }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        /// <summary>
        /// Only the clamped index is stored, and applyExpensiveChanges is ignored; unlike Unity, no
        /// other setting here changes with the level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { PlayerPrefs.SetInt(LEVEL_KEY, Mathf.Clamp(index, 0, names.Length - 1)); }

        public static void IncreaseLevel() { SetQualityLevel(GetQualityLevel() + 1); }

        public static void DecreaseLevel() { SetQualityLevel(GetQualityLevel() - 1); }
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }
}
