/*
 * Region kinds; None sits at 5 after the real regions, not at 0, and Count is 6.
 */
using UnityEngine;

public enum ERegion
{
    Castle,
    Road,
    Field,
    Abbey,
    Garden,
    None,
    Count
}
