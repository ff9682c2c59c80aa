using System;
using UnityEngine;

/// <summary>
/// How the dragon's past path is marked on a tile: the pooled flame and its colours.
/// </summary>
[Serializable]
public class TileDragonHistoryFXData
{
    public EPooledObject DragonHistoryPooledObject = EPooledObject.ETileDragonHistory;
    public ParticleSystem.MinMaxGradient DragonHistoryParticleColorsOverLifetime;
}
