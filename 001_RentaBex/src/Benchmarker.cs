using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Launches the benchmark to determine quality of graphics on PCs and less powerful platforms
/// </summary>
public class Benchmarker : MonoBehaviour
{
    public Transform m_Container;

    public List<GameObject> m_Objects;

    public int m_OptimalQuality = 2;

    private int m_TotalFrames;
    private float m_FPSTimer = 2f;
    private float m_FPSTime;
    private float m_TargetFPS;

    public IEnumerator DoBenchmark()
    {
        // Two frames of slack below the target rate, e.g. a target of 60 passes at 58 average FPS.
        // A targetFrameRate of -1 (platform default) gives -3, so every measurement passes.
        m_TargetFPS = Application.targetFrameRate - 2f;
        // Spawns every prefab five times over five rendered frames to build up scene load before
        // measuring.
        for (int frameIndex = 0; frameIndex < 5; frameIndex++)
        {
            for (int i = 0; i < m_Objects.Count; i++)
            {
                // Null entries in the list are skipped.
                if (m_Objects[i] != null)
                {
                    var obj = Instantiate(m_Objects[i]);
                    // Meeple slots are removed from the copies, including inactive ones, so the
                    // clones do nothing but render.
                    var slots = obj.GetComponentsInChildren<MeepleSlot>(true);
                    for (int j = 0; j < slots.Length; j++)
                    {
                        Destroy(slots[j]);
                    }
                    obj.transform.SetParent(m_Container);
                }
            }

            // let the frame render
            yield return null;
        }

        float averageFPS = 0;
        if (!Application.isMobilePlatform)
        {
            // Desktop
            QualitySettings.SetQualityLevel(2); // Set high quality to check that you can do better
            // Half a second lets the new quality level settle before frames are counted.
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(MeasureFPS());
            // Frames over the nominal 2 second window, e.g. 116 frames gives 58 FPS; the real
            // elapsed time can run slightly past 2 s.
            averageFPS = m_TotalFrames / m_FPSTimer;
            // On desktop, a failed check leaves quality at level 2 and m_OptimalQuality unchanged.
            if (averageFPS >= m_TargetFPS)
            {
                // You are good, set the quality to High
                m_OptimalQuality = 2;
                // Done!
            }
        }
        else
        {
            // Mobile
            // Check 1 first (we don't care about beeing worse than 2 already optimal - default level)
            QualitySettings.SetQualityLevel(1);
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(MeasureFPS());
            averageFPS = m_TotalFrames / m_FPSTimer;
            if (averageFPS >= m_TargetFPS)
            {
                // Quality 1 is pretty good
                m_OptimalQuality = 1;
                // Done!
            }
            else
            {
                // Damn, even quality 1 is bad - fallback to 0
                m_OptimalQuality = 0;
                // Done!
            }
        }
    }

    /// <summary>
    /// Counts one frame per yield until m_FPSTimer seconds of deltaTime have passed.
    /// </summary>
    private IEnumerator MeasureFPS()
    {
        // Reset counters
        m_TotalFrames = 0;
        m_FPSTime = 0;

        // Accumulate FPS
        while (m_FPSTime < m_FPSTimer)
        {
            m_TotalFrames++;
            m_FPSTime += Time.deltaTime;
            yield return null;
        }
    }
}
