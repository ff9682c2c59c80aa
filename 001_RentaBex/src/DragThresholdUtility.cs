using UnityEngine;

/// <summary>A drag threshold in pixels that is the same physical distance on every screen.</summary>
public static class DragThresholdUtility
{
    private const float k_ReferenceDpi = 160f;
    private const int k_ReferenceThreshold = 10;

    /// <summary>10 pixels at 160 dpi, scaled to the screen's dpi (10 when it is unknown).</summary>
    public static int GetOptimalDragThreshold()
    {
        float dpi = Screen.dpi;
        if (dpi <= 0f)
        {
            return k_ReferenceThreshold;
        }
        return Mathf.Max(1, Mathf.RoundToInt(k_ReferenceThreshold * dpi / k_ReferenceDpi));
    }
}
