using System.Collections.Generic;

/// <summary>
/// Small helpers on lists.
/// </summary>
public static class ListExtensions
{
    private static readonly System.Random s_Random = new System.Random();

    public static void SwapItem<T>(this List<T> aList, int aIndexA, int aIndexB)
    {
        T lTemp = aList[aIndexA];
        aList[aIndexA] = aList[aIndexB];
        aList[aIndexB] = lTemp;
    }

    /// <summary> Adds the item unless the list already holds it; returns true when added. </summary>
    public static bool AddUnique<T>(this List<T> aList, T aItem)
    {
        if (aList.Contains(aItem))
        {
            return false;
        }
        aList.Add(aItem);
        return true;
    }

    public static void AddRangeUnique<T>(this List<T> aList, IEnumerable<T> aItems)
    {
        foreach (T lItem in aItems)
        {
            AddUnique(aList, lItem);
        }
    }

    /// <summary> Removes every item of aItems from the list (each occurrence). </summary>
    public static void RemoveRange<T>(this List<T> aList, IEnumerable<T> aItems)
    {
        foreach (T lItem in aItems)
        {
            aList.RemoveAll(x => EqualityComparer<T>.Default.Equals(x, lItem));
        }
    }

    /// <summary> Fisher-Yates shuffle in place. </summary>
    public static void Shuffle<T>(this IList<T> aList)
    {
        for (int i = aList.Count - 1; i > 0; i--)
        {
            int j = s_Random.Next(i + 1);
            T lTemp = aList[i];
            aList[i] = aList[j];
            aList[j] = lTemp;
        }
    }

    /// <summary> Fisher-Yates shuffle in place with a seeded generator; a negative seed shuffles at random. </summary>
    public static void ShuffleWithSeed<T>(this IList<T> aList, int aSeed = -1)
    {
        System.Random lRandom = aSeed < 0 ? new System.Random() : new System.Random(aSeed);
        for (int i = aList.Count - 1; i > 0; i--)
        {
            int j = lRandom.Next(i + 1);
            T lTemp = aList[i];
            aList[i] = aList[j];
            aList[j] = lTemp;
        }
    }

    /// <summary> A random item of the list, or the default value when it is empty. </summary>
    public static T Random<T>(this IList<T> aList)
    {
        if (aList == null || aList.Count == 0)
        {
            return default(T);
        }
        return aList[s_Random.Next(aList.Count)];
    }
}
