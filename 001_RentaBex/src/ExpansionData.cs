using System;
using UnityEngine;

/// <summary>
/// Display data of one game version: its localisation name key and its shield icon.
/// </summary>
[Serializable]
public class ExpansionData
{
    public EGameVersion GameVersion;
    public string ExpansionNameKey;
    public Sprite Icon;
}
