/*
 * Holds small per-region data. TileRegionData pairs a tile key with a meeple slot. RegionReward
 * adds up points and keeps one counter per ETradersResources value, with the array sized once from
 * the enum.
 */
using System;

public class TileRegionData
{
    public MeepleSlot m_MeepleSlot;
    public int m_TileDataKey;

    public TileRegionData(int aTileDataKey, MeepleSlot aMeepleSlot)
    {
        m_TileDataKey = aTileDataKey;
        m_MeepleSlot = aMeepleSlot;
    }

    public TileRegionData CreateCopy()
    {
        return new TileRegionData(m_TileDataKey, m_MeepleSlot);
    }
}

public class RegionReward
{
    public EScoreType m_ScoreType;

    public int PointsWon;

    public int[] _ResourcesGathered;

    private static int m_TradersResourcesCount = Enum.GetValues(typeof(ETradersResources)).Length;

    public RegionReward()
    {
        _ResourcesGathered  = new int[m_TradersResourcesCount];
        // EScoreType.Count means no score type has been set yet; for example, RoadRegion sets it
        // to EScoreType.Road.
        m_ScoreType = EScoreType.Count;
        PointsWon = 0;
    }

    public void CombineReward(RegionReward aRewardToAdd)
    {
        PointsWon += aRewardToAdd.PointsWon;
        // Both arrays have m_TradersResourcesCount entries, so their indices line up. Only points
        // and resources are added; this reward keeps its own m_ScoreType.
        for (int index = 0; index < m_TradersResourcesCount; ++index)
        {
            _ResourcesGathered[index] += aRewardToAdd._ResourcesGathered[index];
        }
    }
}
