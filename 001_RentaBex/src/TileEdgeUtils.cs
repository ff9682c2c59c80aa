
/// <summary>
/// Conversions between a tile edge and its bit in an ETileEdgeFlag set.
/// </summary>
public static class TileEdgeUtils
{
    public static ETileEdgeFlag EdgeToFlag(this ETileEdge aEdge)
    {
        if (aEdge == ETileEdge.None || aEdge == ETileEdge.Count)
        {
            return ETileEdgeFlag.None;
        }
        return (ETileEdgeFlag)(1 << (int)aEdge);
    }

    /// <summary> The first edge (in Top, Left, Bottom, Right order) of the set, or None. </summary>
    public static ETileEdge GetFirstEdgeFromFlag(ETileEdgeFlag aFlag)
    {
        return GetActiveEdgeAtIndexFromFlag(aFlag, 0);
    }

    public static int GetActiveEdgeCountFromFlag(ETileEdgeFlag aFlag)
    {
        int lCount = 0;
        for (int i = 0; i < (int)ETileEdge.Count; ++i)
        {
            if (((int)aFlag & (1 << i)) != 0)
            {
                lCount++;
            }
        }
        return lCount;
    }

    /// <summary> The edge at aIndex among the edges of the set, or None when aIndex is out of range. </summary>
    public static ETileEdge GetActiveEdgeAtIndexFromFlag(ETileEdgeFlag aFlag, int aIndex)
    {
        int lActive = 0;
        for (int i = 0; i < (int)ETileEdge.Count; ++i)
        {
            if (((int)aFlag & (1 << i)) == 0)
            {
                continue;
            }
            if (lActive == aIndex)
            {
                return (ETileEdge)i;
            }
            lActive++;
        }
        return ETileEdge.None;
    }

    /// <summary> The index of aEdge among the edges of the set, or 0 when the set lacks it. </summary>
    public static int GetIndexOfActiveEdgeFromFlag(ETileEdgeFlag aFlag, ETileEdge aEdge)
    {
        int lActive = 0;
        for (int i = 0; i < (int)ETileEdge.Count; ++i)
        {
            if (((int)aFlag & (1 << i)) == 0)
            {
                continue;
            }
            if (i == (int)aEdge)
            {
                return lActive;
            }
            lActive++;
        }
        return 0;
    }
}
