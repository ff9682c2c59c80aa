/*
 * Serializable configuration data, mostly plain fields meant to be filled in the Unity inspector.
 * Only the karma configuration has logic: it keeps an ordered list of inclusive karma ranges,
 * reads a range by a one-based dot count, and maps a karma value back to its range or dot count by
 * scanning that list from the start. The rate-my-app configuration holds one frequency setting per
 * mobile platform, with preset defaults, plus store identifiers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameOptionKarmaConfiguration
{
    [Serializable]
    public struct MinMaxKarma
    {
        public Int32 Min;
        public Int32 Max;
    }

    /// <summary>
    /// Ordered ranges where index i belongs to dot count i + 1; lookups by value take the first
    /// range that contains the value, so with overlapping ranges the earlier entry wins.
    /// </summary>
    public List<MinMaxKarma> MinMaxKarmas;

    /// <summary>
    /// Dot counts are one-based, and zero or negative counts read the first entry, so 3 reads
    /// MinMaxKarmas[2] and -1 reads MinMaxKarmas[0]; a count above the list size, or an empty list,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public Int32 GetMinKarma(Int32 aNbDot)
    {
        if (aNbDot <= 0)
        {
            return MinMaxKarmas[0].Min;
        }
        return MinMaxKarmas[aNbDot - 1].Min;
    }

    /// <summary>
    /// Same indexing as GetMinKarma, returning the upper bound instead.
    /// </summary>
    public Int32 GetMaxKarma(Int32 aNbDot)
    {
        if (aNbDot <= 0)
        {
            return MinMaxKarmas[0].Max;
        }
        return MinMaxKarmas[aNbDot - 1].Max;
    }

    /// <summary>
    /// Gets the minimum karma by player.
    /// </summary>
    /// <returns>The minimum karma by player.</returns>
    /// <param name="aPlayerKarma">A player karma.</param>
    public Int32 GetMinKarmaByPlayer(Int32 aPlayerKarma)
    {
        for (Int32 i = 0; i < MinMaxKarmas.Count; i++)
        {
            // Both bounds are inclusive, so a karma equal to Max still belongs to that range.
            if (aPlayerKarma >= MinMaxKarmas[i].Min && aPlayerKarma <= MinMaxKarmas[i].Max)
            {
                return MinMaxKarmas[i].Min;
            }
        }
        // A karma outside every range, or an empty list, yields 0 as the lower bound.
        return 0;
    }


    /// <summary>
    /// Gets the max karma by player.
    /// </summary>
    /// <returns>The max karma by player.</returns>
    /// <param name="aPlayerKarma">A player karma.</param>
    public Int32 GetMaxKarmaByPlayer(Int32 aPlayerKarma)
    {
        for (Int32 i = 0; i < MinMaxKarmas.Count; i++)
        {
            if (aPlayerKarma >= MinMaxKarmas[i].Min && aPlayerKarma <= MinMaxKarmas[i].Max)
            {
                return MinMaxKarmas[i].Max;
            }
        }
        // A karma outside every range, or an empty list, yields 100 as the upper bound.
        return 100;
    }

    /// <summary>
    /// Gets the dot karma from a karma.
    /// </summary>
    /// <returns>The dot karma.</returns>
    /// <param name="aKarma">A karma.</param>
    public Int32 GetDotKarma(Int32 aKarma)
    {
        for (Int32 i = 0; i < MinMaxKarmas.Count; i++)
        {
            if (aKarma >= MinMaxKarmas[i].Min && aKarma <= MinMaxKarmas[i].Max)
            {
                // With ranges [0..20] and [21..50], a karma of 30 matches the second entry and
                // returns 2.
                return i + 1;
            }
        }
        // A karma outside every range yields the last dot count (2 in the example above), and an
        // empty list yields 0.
        return MinMaxKarmas.Count;
    }

}


[Serializable]
public class GameExpansionConfiguration
{
    public List<EGameVersion> VisibleInGame;
    public List<EGameVersion> AvaibleInGame;
}

[Serializable]
public class ResolutionConfiguration
{
    [Header("MaxResolution")]
    public Int32 MaxHeightResolution;
    public Int32 MaxWidthResolution;

    [Header("Low")]
    public Int32 MaxLowHeight;

    [Header("Medium")]
    public Int32 MaxMediumHeight;

    [Header("High")]
    public Int32 MaxHighHeight;
}

[Serializable]
public class DebugCustomOrderTile
{
    public Boolean UseCustomOrder;
    public Boolean EndGameAfterCustomOrder;
    public List<Tile> Tiles;

    [Tooltip("if start is < 1 -» probably BUG")]
    public Int32 StartCustomOrder = 1;
}

[Serializable]
public class StoreConfiguration
{
    public Boolean UseSteamShop;
    public Boolean UseSteamLiveShop;
}

[Serializable]
public class RateMyAppConfiguration
{
    [Header("Rate My App")]
    public RateMyAppFrequencyConfiguration frequencyAndroid = new RateMyAppFrequencyConfiguration
    {
        GameCountBeforeFirstPrompt = 3,
        BaseGameCountBetweenPromt = 5,
        AdditonnalSpacingPerPromts = 3,
        AdditionnalSpacingIncrementPerPromts = 2
    };
    public RateMyAppFrequencyConfiguration frequencyIOS = new RateMyAppFrequencyConfiguration
    {
        GameCountBeforeFirstPrompt = 3,
        BaseGameCountBetweenPromt = 5,
        AdditonnalSpacingPerPromts = 3,
        AdditionnalSpacingIncrementPerPromts = 2
    };

    [Header("Provider Ids")]
    [Tooltip("The Id of our application in Apple")]
    public String AppleId = "YOUR_APPLE_APP_ID";
    [Tooltip("The url of our application in android")]
    public String AndroidAppUrl = "market://details?id=YOUR_ANDROID_PACKAGE_ID";

    /// <summary>
    /// Returns frequencyAndroid on every platform; frequencyIOS is not read by this getter.
    /// </summary>
    public RateMyAppFrequencyConfiguration Frequency
    {
        get { return this.frequencyAndroid; }
    }
}

[Serializable]
public class RateMyAppFrequencyConfiguration
{
    [Tooltip("Minimum number of games required before rate my app popup")]
    public Int32 GameCountBeforeFirstPrompt;
    [Tooltip("Number of games required between two prompt (after first prompt)")]
    public Int32 BaseGameCountBetweenPromt;
    [Tooltip("Additionnal spacing between ratings (after seconds prompt)")]
    public Int32 AdditonnalSpacingPerPromts;
    [Tooltip("Increase above spacing after each ratings (after third prompt)")]
    public Int32 AdditionnalSpacingIncrementPerPromts;
}


[Serializable]
public class InGameViewConfiguration
{
    [Header("BirdView")]
    public Vector3 MeepleOrientation;
    public Vector3 FieldMeepleOrientation;

    [Header("3DView")]
    public Vector3 MeepleOrientation3D;
    public Vector3 FieldMeepleOrientation3D;
}
