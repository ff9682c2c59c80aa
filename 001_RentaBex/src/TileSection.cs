using System;

/// <summary>
/// One feature cell of a tile's 7x7 grid. Several cells of a grid may share one TileSection object:
/// reference identity is what tells two features of a tile apart.
/// </summary>
[Serializable]
public class TileSection
{
    /// <summary> Bit mask of ETileSectionType values (bit n = type n). </summary>
    public int m_TileSectionType;

    /// <summary> Region this section belongs to on the board; -1 when none. </summary>
    [NonSerialized]
    private int m_RegionId = -1;

    /// <summary> Region id given when the tile is alone (set by Tile.SetDefaultRegionGuid); -1 when none. </summary>
    [NonSerialized]
    private int m_DefaultRegionId = -1;

    /// <summary> The tile this section belongs to; sections of different owners are on different tiles. </summary>
    [NonSerialized]
    private TileData m_Owner;

    public TileSection()
    {
    }

    public TileSection(int aTileSectionType)
    {
        m_TileSectionType = aTileSectionType;
    }

    [Newtonsoft.Json.JsonIgnore]
    public int RegionId
    {
        get { return m_RegionId; }
        set { m_RegionId = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int DefaultRegionId
    {
        get { return m_DefaultRegionId; }
        set { m_DefaultRegionId = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public TileData Owner
    {
        get { return m_Owner; }
        set { m_Owner = value; }
    }

    public bool HasType(ETileSectionType aType)
    {
        return MaskFlag.HasFlag(m_TileSectionType, (int)aType);
    }

    /// <summary> A copy of this section for aOwner, with the same type and region ids. </summary>
    public TileSection CreateCopy(TileData aOwner)
    {
        TileSection lCopy = new TileSection(m_TileSectionType);
        lCopy.m_RegionId = m_RegionId;
        lCopy.m_DefaultRegionId = m_DefaultRegionId;
        lCopy.m_Owner = aOwner;
        return lCopy;
    }
}
