using System;
using UnityEngine;

/// <summary>
/// Settings of the tile animations: drop heights and times, hover, shake on landing, and the
/// corner towers of castles.
/// </summary>
[Serializable]
public class TileDropAnimParam
{
    public float _LongDropHeight = 10f;
    public float _LongDropTime = 0.6f;
    public float _ShortDropHeight = 2f;
    public float _ShortDropTime = 0.25f;
    public float _HoverHeight = 0.5f;
    public AnimationCurve _HoverCurve;
    public AnimationCurve _TileDropCurve;
    public ParticleSystem _TileDropFX;

    public float _ShakeTime = 0.3f;
    public float _ShakeRadius = 0.05f;
    public int _FrameBetweenShake = 2;

    public float _CornerTowerHeight = 0.2f;
    public float _CornerTowerScale = 1f;
}
