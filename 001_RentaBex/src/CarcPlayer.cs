using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player of a game: colour, the meeples left in the supply, the traders' resources gathered,
/// and the extra-turn flags of the expansions.
/// </summary>
public class CarcPlayer : AsmodeePlayer
{
    private Color m_PlayerColor = Color.white;
    private Dictionary<EMeepleType, int> m_MeeplesLeft;
    private Dictionary<ETradersResources, int> m_NumberOfEachResource = new Dictionary<ETradersResources, int>();

    /// <summary> Marks the tile this player placed last. </summary>
    public GameObject m_LastPlayedFX;

    public event Action OnPlayerColorChanged;

    public CarcPlayer(ECreatePlayerType aCreatePlayerType, int aLocalPlayerId, int aWWWPlayerId, string aName)
        : base(aCreatePlayerType, aLocalPlayerId, aWWWPlayerId, aName)
    {
    }

    public CarcPlayer(com.zenmerix.Player aPlayer)
        : base(aPlayer)
    {
    }

    public Color PlayerColor
    {
        get { return m_PlayerColor; }
        set
        {
            m_PlayerColor = value;
            if (OnPlayerColorChanged != null)
            {
                OnPlayerColorChanged();
            }
        }
    }

    /// <summary> The builder placed this turn lets the player take another turn. </summary>
    public bool HasDoubleTurn { get; set; }

    /// <summary> The player must place the gingerbread man before the turn goes on. </summary>
    public bool HasGingerPlacement { get; set; }

    /// <summary> The player's turn only places the dragon on the volcano just drawn. </summary>
    public bool IsAutoPlacingDragon { get; set; }

    /// <summary> Moves the player's last-tile marker onto the tile just placed. </summary>
    public void TilePlaced(Transform aTileTransform)
    {
        if (m_LastPlayedFX == null || aTileTransform == null)
        {
            return;
        }
        m_LastPlayedFX.transform.SetParent(aTileTransform, false);
        m_LastPlayedFX.transform.localPosition = Vector3.zero;
        m_LastPlayedFX.SetActive(true);
    }

    #region Meeples

    /// <summary>
    /// Meeples in the supply per type. Filled for the game's expansions on first use (see
    /// ResetMeeples).
    /// </summary>
    public Dictionary<EMeepleType, int> MeeplesLeft
    {
        get
        {
            if (m_MeeplesLeft == null)
            {
                MaskFlag lGameVersions = null;
                if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.GameInfo != null)
                {
                    lGameVersions = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
                }
                ResetMeeples(lGameVersions);
            }
            return m_MeeplesLeft;
        }
    }

    /// <summary> Total number of meeples left in the supply. </summary>
    public int MeepleCountLeft
    {
        get
        {
            int lCount = 0;
            foreach (KeyValuePair<EMeepleType, int> lItem in MeeplesLeft)
            {
                lCount += Math.Max(0, lItem.Value);
            }
            return lCount;
        }
    }

    /// <summary>
    /// Fills the supply for a game with the expansions aGameVersions (the base game when null):
    /// followers always, the big follower with Inns and Cathedrals, the abbot with the Abbot, pig
    /// and builder with Traders and Builders, the fairy entry with the Princess and the Dragon.
    /// </summary>
    public void ResetMeeples(MaskFlag aGameVersions)
    {
        m_MeeplesLeft = new Dictionary<EMeepleType, int>();
        m_MeeplesLeft[EMeepleType.Follower] = GameManager.MAX_MEEPLE_FOLLOWER_COUNT;
        if (aGameVersions == null)
        {
            return;
        }
        if (aGameVersions.HasFlag(EGameVersion.InnsAndCathedrals))
        {
            m_MeeplesLeft[EMeepleType.BigFollower] = GameManager.MAX_MEEPLE_BIG_FOLLOWER_COUNT;
        }
        if (aGameVersions.HasFlag(EGameVersion.Abbot))
        {
            m_MeeplesLeft[EMeepleType.Abbot] = GameManager.MAX_MEEPLE_ABBOT_COUNT;
        }
        if (aGameVersions.HasFlag(EGameVersion.TradersAndBuilders))
        {
            m_MeeplesLeft[EMeepleType.Pig] = GameManager.MAX_MEEPLE_PIG_COUNT;
            m_MeeplesLeft[EMeepleType.Builder] = GameManager.MAX_MEEPLE_BUILDER_COUNT;
        }
        if (aGameVersions.HasFlag(EGameVersion.PrincessAndDragon))
        {
            m_MeeplesLeft[EMeepleType.Fairy] = 1;
        }
    }

    public bool HasMeepleTypeAvailable(EMeepleType aMeepleType)
    {
        int lCount;
        return MeeplesLeft.TryGetValue(aMeepleType, out lCount) && lCount > 0;
    }

    /// <summary> Takes one meeple of the type from the supply; false when none is left. </summary>
    public bool TakeMeeple(EMeepleType aMeepleType)
    {
        if (!HasMeepleTypeAvailable(aMeepleType))
        {
            return false;
        }
        MeeplesLeft[aMeepleType]--;
        return true;
    }

    /// <summary> Puts one meeple of the type back in the supply. </summary>
    public void GiveBackMeeple(EMeepleType aMeepleType)
    {
        int lCount;
        MeeplesLeft.TryGetValue(aMeepleType, out lCount);
        MeeplesLeft[aMeepleType] = lCount + 1;
    }

    /// <summary> The meeple aMeeple leaves the board and goes back to the supply. </summary>
    public void ReturnMeepleToPlayer(Meeple aMeeple)
    {
        if (aMeeple == null)
        {
            return;
        }
        GiveBackMeeple(aMeeple.MeepleType);
    }

    /// <summary> Types of meeple in the supply that a slot accepting aSlotMeepleTypes can take. </summary>
    public List<EMeepleType> CanPlayOnSpecificMeepleSlot(MaskFlag aSlotMeepleTypes)
    {
        List<EMeepleType> lResult = new List<EMeepleType>();
        foreach (KeyValuePair<EMeepleType, int> lItem in MeeplesLeft)
        {
            if (lItem.Value > 0 && aSlotMeepleTypes != null && aSlotMeepleTypes.HasFlag(lItem.Key))
            {
                lResult.Add(lItem.Key);
            }
        }
        return lResult;
    }

    #endregion

    #region Resources

    /// <summary> Goods of the Traders and Builders gathered per type. </summary>
    public Dictionary<ETradersResources, int> NumberOfEachResource
    {
        get { return m_NumberOfEachResource; }
    }

    public void AddResourcesFromReward(RegionReward aReward)
    {
        if (aReward == null || aReward._ResourcesGathered == null)
        {
            return;
        }
        for (int i = 0; i < aReward._ResourcesGathered.Length; ++i)
        {
            if (aReward._ResourcesGathered[i] == 0 || i >= (int)ETradersResources.None)
            {
                continue;
            }
            ETradersResources lType = (ETradersResources)i;
            int lCount;
            m_NumberOfEachResource.TryGetValue(lType, out lCount);
            m_NumberOfEachResource[lType] = lCount + aReward._ResourcesGathered[i];
        }
    }

    #endregion
}
