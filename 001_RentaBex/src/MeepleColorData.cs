using System;
using UnityEngine;

/// <summary>
/// The colours of a neutral meeple type (fairy, dragon, gingerbread man).
/// </summary>
[Serializable]
public class MeepleColorData
{
    public EMeepleType m_MeepleType = EMeepleType.None;
    public Color m_Color = Color.white;
    public Material m_Material;
}
