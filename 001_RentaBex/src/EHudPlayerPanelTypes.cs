/*
 * HUD player panel kinds: points, meeples and resources, numbered 0 to 2.
 */
using UnityEngine;

public enum EHudPlayerPanelTypes
{
    Points,
    Meeple,
    Resource,
}
