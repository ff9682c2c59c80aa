using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders bouncing meeples across the board: by x, then by z of their position.
/// </summary>
public class MeepleBounceComparer : IComparer<MeepleBounce>
{
    public int Compare(MeepleBounce aFirst, MeepleBounce aSecond)
    {
        if (aFirst == aSecond)
        {
            return 0;
        }
        if (aFirst == null)
        {
            return -1;
        }
        if (aSecond == null)
        {
            return 1;
        }
        Vector3 lFirst = aFirst.transform.position;
        Vector3 lSecond = aSecond.transform.position;
        int lResult = lFirst.x.CompareTo(lSecond.x);
        if (lResult == 0)
        {
            lResult = lFirst.z.CompareTo(lSecond.z);
        }
        return lResult;
    }
}
