using UnityEngine;

/// <summary>
/// Karma shown as stars: the thresholds are GameManager.m_KarmaLevel, one a star, and each
/// star count has its colour, from red (0 or 1 star) to green (5).
/// </summary>
public static class KarmaUtil
{
    private static readonly Color[] s_LevelColors =
    {
        new Color(0.80f, 0.20f, 0.20f),
        new Color(0.80f, 0.20f, 0.20f),
        new Color(0.90f, 0.50f, 0.15f),
        new Color(0.95f, 0.80f, 0.20f),
        new Color(0.60f, 0.80f, 0.25f),
        new Color(0.25f, 0.70f, 0.30f),
    };

    /// <summary>How many thresholds the karma reaches, from 0 to 5.</summary>
    public static int Get5StarRatingByKarmaLevel(int aKarma)
    {
        int stars = 0;
        var levels = MonoSingleton<GameManager>.Instance.m_KarmaLevel;
        if (levels != null)
        {
            for (int i = 0; i < levels.Count && stars < 5; i++)
            {
                if (aKarma >= levels[i])
                {
                    stars = i + 1;
                }
            }
        }
        return stars;
    }

    /// <summary>The colour of a star count; counts out of 0..5 are clamped.</summary>
    public static Color GetColorByKarmaLevel(int aLevel)
    {
        return s_LevelColors[Mathf.Clamp(aLevel, 0, s_LevelColors.Length - 1)];
    }
}
