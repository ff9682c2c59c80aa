/*
 * Rounds TimeSpans to their largest non-zero unit and formats them as short text. The unit is days
 * if Days > 0, otherwise hours if Hours > 0, otherwise minutes. RoundTimeSpan rounds half up using
 * FloorTimeSpan and CeilTimeSpan, which pick the same unit. GetTimeText builds compact strings
 * such as "2w1d" or "5h".
 */
using System;
using UnityEngine;

public static class TimeSpanUtil
{
    public static TimeSpan RoundTimeSpan(TimeSpan aTimeSpan)
    {
        if (aTimeSpan.Days > 0)
        {
            // For example, 1d 13h rounds up to 2d, and 1d 11h rounds down to 1d.
            return aTimeSpan.Hours >= 12 ? CeilTimeSpan(aTimeSpan) : FloorTimeSpan(aTimeSpan);
        }
        
        if (aTimeSpan.Hours > 0)
        {
            return aTimeSpan.Minutes >= 30 ? CeilTimeSpan(aTimeSpan) : FloorTimeSpan(aTimeSpan);
        }
        
        // For example, 40s rounds up to 1m and 20s rounds down to zero.
        return aTimeSpan.Seconds >= 30 ? CeilTimeSpan(aTimeSpan) : FloorTimeSpan(aTimeSpan);
    }

    /// <summary>
    /// Subtracts everything below the chosen unit; for example, 2h 40m 10s becomes 2h.
    /// </summary>
    public static TimeSpan FloorTimeSpan(TimeSpan aTimeSpan)
    {
        if (aTimeSpan.Days > 0)
        {
            return aTimeSpan.Subtract(new TimeSpan(0, aTimeSpan.Hours, aTimeSpan.Minutes, aTimeSpan.Seconds, aTimeSpan.Milliseconds));
        }
        
        if (aTimeSpan.Hours > 0)
        {
            return aTimeSpan.Subtract(new TimeSpan(0, 0, aTimeSpan.Minutes, aTimeSpan.Seconds, aTimeSpan.Milliseconds));
        }
        
        return aTimeSpan.Subtract(new TimeSpan(0, 0, 0, aTimeSpan.Seconds, aTimeSpan.Milliseconds));
    }

    /// <summary>
    /// Adds what is left up to the next whole unit, so even an exact value moves up one unit. For
    /// example, 2h 40m gains 19m 59s 1000ms and becomes 3h.
    /// </summary>
    public static TimeSpan CeilTimeSpan(TimeSpan aTimeSpan)
    {
        if (aTimeSpan.Days > 0)
        {
            return aTimeSpan.Add(new TimeSpan(0, 23 - aTimeSpan.Hours, 59 - aTimeSpan.Minutes, 59 - aTimeSpan.Seconds,
                1000 - aTimeSpan.Milliseconds));
        }
        
        if (aTimeSpan.Hours > 0)
        {
            return aTimeSpan.Add(new TimeSpan(0, 0, 59 - aTimeSpan.Minutes, 59 - aTimeSpan.Seconds, 1000 - aTimeSpan.Milliseconds));
        }
        
        return aTimeSpan.Add(new TimeSpan(0, 0, 0, 59 - aTimeSpan.Seconds, 1000 - aTimeSpan.Milliseconds));
    }
    
    public static string GetTimeText(TimeSpan aTimeSpan, EPlayerClockTimeFormat aFormat)
    {
        string lTimeRemaining = string.Empty;

        switch (aFormat)
        {
            // Takes the first two non-zero units in order, skipping zeros, so they need not be
            // adjacent. For example, 15d 0h 4m gives "2w1d" and 7d 0h 4m gives "1w4m".
            case EPlayerClockTimeFormat.TwoHighestDivisible:
            {
                int[] lValueList =
                {
                    // So we'll just add "x weeks" while remaining
                    Mathf.FloorToInt(aTimeSpan.Days / 7), 
                    aTimeSpan.Days % 7, 
                    aTimeSpan.Hours, 
                    aTimeSpan.Minutes, 
                    aTimeSpan.Seconds
                };
                string[] lLocaleList = { "w", "d", "h", "m", "s" };

                for (int i = 0, j = 0; j < lValueList.Length && i < 2; j++)
                {
                    if (lValueList[j] <= 0)
                    {
                        continue;
                    }

                    i++;
                    lTimeRemaining = string.Concat(lTimeRemaining, lValueList[j], lLocaleList[j]);
                }
            }
                break;
            // Shows only the first non-zero of days, hours and minutes. For example, 3d 5h gives
            // "3d", and a span under one minute gives an empty string.
            case EPlayerClockTimeFormat.HighestDivisibleMaxIsDays:
            {
                int[] lValueList =
                {
                    aTimeSpan.Days,
                    aTimeSpan.Hours,
                    aTimeSpan.Minutes
                };

                string[] lLocaleList = {"d", "h", "m"};

                for (int i = 0; i < lValueList.Length; i++)
                {
                    if (lValueList[i] <= 0)
                    {
                        continue;
                    }

                    lTimeRemaining = string.Concat(lTimeRemaining, lValueList[i], lLocaleList[i]);
                    break;
                }
            }
                break;
        }
        
        // Any other format returns an empty string.
        return lTimeRemaining;
    }
}
