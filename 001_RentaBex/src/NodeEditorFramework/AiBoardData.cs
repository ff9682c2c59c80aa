/*
 * Keeps per-turn AI evaluation numbers for the board, keyed by player, by region or by region
 * GUID. The Add and Set methods overwrite an existing value, except AddAttackAncoreChance, which
 * adds to it. The Get methods return 0 for a key that was never stored. Clear resets every
 * collection and every score so the object can be refilled. UpdateBestAndSecondScore reads only
 * _PointByPlayer and _PotentielPointByPlayer, so both must be filled before it is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace NodeEditorFramework
{
  public class AiBoardData
  {
    public float LeaderScore;
    public float SecondBestScore;
    public float LeaderPotentielScore;
    public float SecondBestPotentielScore;
    public float UnOccupidePotentiel;
    /// <summary>
    /// Must hold at least one player before UpdateBestAndSecondScore runs, and every key here must
    /// also be in _PotentielPointByPlayer.
    /// </summary>
    public Dictionary<AsmodeePlayer, float> _PointByPlayer = new Dictionary<AsmodeePlayer, float>();
    Dictionary<AsmodeePlayer, float> _PotentielPointByPlayer = new Dictionary<AsmodeePlayer, float>();
    Dictionary<AsmodeePlayer, float> _MTTCByPlayer = new Dictionary<AsmodeePlayer, float>();
    /// <summary>
    /// Filled only through AddMTTCByRegion, which mirrors each value into _MTTCByGUID, so both
    /// GetMTTC overloads return the same number for a region.
    /// </summary>
    public Dictionary<Region, int> _MTTCByRegion = new Dictionary<Region, int>();
    public Dictionary<int, int> _MTTCByGUID = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by region GUID rather than by Region, so GetChanceToClose can look up a merged region
    /// through its root's GUID.
    /// </summary>
    public Dictionary<int, float> _ChanceToCloseByRegion = new Dictionary<int, float>();
    public Dictionary<AsmodeePlayer, float> _WeightLeadersScoreByPlayer = new Dictionary<AsmodeePlayer, float>();
    public Dictionary<AsmodeePlayer, float> _WeightNeutralScoreByPlayer = new Dictionary<AsmodeePlayer, float>();
    public Dictionary<AsmodeePlayer, float> _WeightLoosersScoreByPlayer = new Dictionary<AsmodeePlayer, float>();
    Dictionary<AsmodeePlayer, float> _AttackAncoreChance = new Dictionary<AsmodeePlayer, float>();
    public Dictionary<Region, List<AttackAnchor>> _AttackAncoreChancebyRegion = new Dictionary<Region, List<AttackAnchor>>();
    public Dictionary<AsmodeePlayer, float> MeepleLost = new Dictionary<AsmodeePlayer, float>();

    public List<WarZone> _WarZones = new List<WarZone>();
    public Dictionary<CarcPlayer, float> DragonPathScoreByPlayer = new Dictionary<CarcPlayer, float>();
    public Dictionary<CarcPlayer, float> MeeplesValueVsDragonPos = new Dictionary<CarcPlayer, float>();

    public void Clear()
    {
      _PointByPlayer.Clear();
      _PotentielPointByPlayer.Clear();
      _MTTCByPlayer.Clear();
      _MTTCByRegion.Clear();
      _MTTCByGUID.Clear();
      _ChanceToCloseByRegion.Clear();
      _WeightLeadersScoreByPlayer.Clear();
      _WeightNeutralScoreByPlayer.Clear();
      _WeightLoosersScoreByPlayer.Clear();
      _AttackAncoreChance.Clear();
      _AttackAncoreChancebyRegion.Clear();
      _WarZones.Clear();

      LeaderScore = 0;
      SecondBestScore = 0;
      LeaderPotentielScore = 0;
      SecondBestPotentielScore = 0;
      UnOccupidePotentiel = 0;
      MeepleLost.Clear();
      DragonPathScoreByPlayer.Clear();
      MeeplesValueVsDragonPos.Clear();
    }

    /// <summary>
    /// Finds the highest and second-highest of both the current and the potential scores in one
    /// pass over _PointByPlayer's keys. With {A:5, B:3}, A makes Leader 5 and Second
    /// float.MinValue, then B sets Second to 3. With a single player, Second ends as
    /// float.MinValue.
    /// </summary>
    public void UpdateBestAndSecondScore()
    {
      LeaderScore = float.MinValue;
      // Indexing the first key throws when either dictionary is empty.
      SecondBestScore = _PointByPlayer[_PointByPlayer.Keys.ToList()[0]];
      LeaderPotentielScore = float.MinValue;
      SecondBestPotentielScore = _PotentielPointByPlayer[_PotentielPointByPlayer.Keys.ToList()[0]];
      foreach (var id in _PointByPlayer.Keys)
      {
        float score = _PointByPlayer[id];
        // Because this is <=, a tie moves the old leader down, so {A:5, B:5} gives Leader 5 and
        // Second 5.
        if (LeaderScore <= score)
        {
          SecondBestScore = LeaderScore;
          LeaderScore = score;
        }
        else if (SecondBestScore < score)
        {
          SecondBestScore = score;
        }

        // Throws KeyNotFoundException if this player has points but no potential entry.
        float scorePotential = _PotentielPointByPlayer[id];
        if (LeaderPotentielScore <= scorePotential)
        {
          SecondBestPotentielScore = LeaderPotentielScore;
          LeaderPotentielScore = scorePotential;
        }
        else if (SecondBestPotentielScore < scorePotential)
        {
          SecondBestPotentielScore = scorePotential;
        }
      }
    }

    /// <summary>
    /// Accumulates, so adding 0.2 and then 0.3 for one player stores 0.5.
    /// </summary>
    public void AddAttackAncoreChance(AsmodeePlayer player, float chance)
    {
      if (_AttackAncoreChance.ContainsKey(player))
      {
        _AttackAncoreChance[player] += chance;
      }
      else
      {
        _AttackAncoreChance.Add(player, chance);
      }
    }

    public float GetAttackAncoreChance(AsmodeePlayer player)
    {
      if (_AttackAncoreChance.ContainsKey(player)) return _AttackAncoreChance[player];
      return 0;
    }

    /// <summary>
    /// Replaces any earlier value instead of summing it.
    /// </summary>
    public void AddPointByPlayer(AsmodeePlayer player, float point)
    {
      if (_PointByPlayer.ContainsKey(player))
      {
        _PointByPlayer[player] = point;
      }
      else
      {
        _PointByPlayer.Add(player, point);
      }
    }

    public float GetPoint(AsmodeePlayer player)
    {
      if (_PointByPlayer.ContainsKey(player)) return _PointByPlayer[player];
      return 0;
    }

    public void AddMTTCByPlayer(AsmodeePlayer player, float openEdge)
    {
      if (_MTTCByPlayer.ContainsKey(player))
      {
        _MTTCByPlayer[player] = openEdge;
      }
      else
      {
        _MTTCByPlayer.Add(player, openEdge);
      }
    }

    public float GetMTTCByPlayer(AsmodeePlayer player)
    {
      if (_MTTCByPlayer.ContainsKey(player)) return _MTTCByPlayer[player];
      return 0;
    }

    public void AddPotentielPointByPlayer(AsmodeePlayer player, float point)
    {
      if (_PotentielPointByPlayer.ContainsKey(player))
      {
        _PotentielPointByPlayer[player] = point;
      }
      else
      {
        _PotentielPointByPlayer.Add(player, point);
      }
    }

    public float GetPotentielPoint(AsmodeePlayer player)
    {
      if (_PotentielPointByPlayer.ContainsKey(player)) return _PotentielPointByPlayer[player];
      return 0;
    }

    public void AddMTTCByRegion(Region region, int MTTC)
    {
      if (_MTTCByRegion.ContainsKey(region))
      {
        _MTTCByRegion[region] = MTTC;
      }
      else
      {
        _MTTCByRegion.Add(region, MTTC);
      }

      // Keeps the GUID-keyed copy in step with the Region-keyed one.
      AddMTTCByGUID(region.GUID, MTTC);
    }

    public int GetMTTC(Region region)
    {
      if (_MTTCByRegion.ContainsKey(region)) return _MTTCByRegion[region];
      return 0;
    }

    void AddMTTCByGUID(int regionGuid, int MTTC)
    {
      if (_MTTCByGUID.ContainsKey(regionGuid))
      {
        _MTTCByGUID[regionGuid] = MTTC;
      }
      else
      {
        _MTTCByGUID.Add(regionGuid, MTTC);
      }
    }

    /// <summary>
    /// Returns 0 for a GUID that AddMTTCByRegion never recorded.
    /// </summary>
    public int GetMTTC(int regionGuid)
    {
      if (_MTTCByGUID.ContainsKey(regionGuid)) return _MTTCByGUID[regionGuid];
      return 0;
    }

    /// <summary>
    /// Stored under the region's own GUID, so a merged region found by GetChanceToClose only if the
    /// value was stored on its root region.
    /// </summary>
    public void AddChanceToCloseByRegion(Region region, float chance)
    {
      _ChanceToCloseByRegion[region.GUID] = chance;
    }

    public float GetChanceToClose(Region region)
    {
      float chance = 0;
      int key = region.GUID;
      // A mergeable region is resolved to its root, so every member of a merged group reads the
      // root's chance.
      if (region is MergeableRegion)
      {
        key = (region as MergeableRegion).GetRootRegion().GUID;
      }

      // TryGetValue sets chance to 0 when the key is absent.
      _ChanceToCloseByRegion.TryGetValue(key, out chance);
      return chance;
   }

    public float GetMeepleLost(AsmodeePlayer player)
    {
      if (MeepleLost.ContainsKey(player)) return MeepleLost[player];
      return 0;
    }

    public void SetMeepleLost(AsmodeePlayer player, float value)
    {
      if (MeepleLost.ContainsKey(player))
      {
        MeepleLost[player] = value;
      }
      else
      {
        MeepleLost.Add(player, value);
      }
    }
  }
}
