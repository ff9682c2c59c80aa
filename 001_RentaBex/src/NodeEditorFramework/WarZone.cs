/*
 * Estimates how many points each player would win or lose if this war zone's root regions merge,
 * weighted by ChanceToMerge. CompilePotentielGain totals each region's score, sums meeples per
 * player and records the points of regions each player owns. Players tied for the most meeples are
 * credited with the points they do not already own, and all others are debited what they own. It
 * writes into PointGainByPlayer with Add.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NodeEditorFramework
{
    public class WarZone
    {
        public float ChanceToMerge;

        public float AttRegionCount = 0;
        public List<Region> ImpliquadeRootRegion = new List<Region>();
        public List<BoardPosition> AttackTilePosition = new List<BoardPosition>();
        public Dictionary<BoardPosition, List<TileData>> TileToMergeByAttackPosition = new Dictionary<BoardPosition, List<TileData>>();
        public Dictionary<CarcPlayer, float> PointGainByPlayer = new Dictionary<CarcPlayer, float>();

        public void CompilePotentielGain()
        {
          // Both work dictionaries come from FastPoolUtil and are passed back to FastPoolUtil.Put
          // at the end.
          Dictionary<CarcPlayer, int> meeplNbByPlayer = FastPoolUtil.GetDictPlayerToInt(false);
          Dictionary<CarcPlayer, float> warZonePointByPlayer = FastPoolUtil.GetDictPlayerToFloat(false);
          int maxMeeplNb = 0;
          float totalPotentielPoint = 0;

          bool isValide = true;
          // If any root region's close chance is at or below the threshold, only on-board scores
          // count for every region.
          foreach (Region region in this.ImpliquadeRootRegion)
          {
            if (region.ChanceToClose() <= VariableGlobal.MinChanceToCloseValide) { isValide = false; break; }
          }

          foreach (Region region in this.ImpliquadeRootRegion)
          {
            // Subtracted from PotentielScore. A valid castle with ScoreOnboard 4 and
            // PotentielScore 10 counts 4 + (10 - 2) = 12.
            float bonusChimeneaP = 1;
            if (region.RegionType == ERegion.Castle)
            {
              bonusChimeneaP = 2;
            }
            else if (region.RegionType == ERegion.Field)
            {
              bonusChimeneaP = 0;
            }

            float potentielPoint = region.ScoreOnboard;
            if (isValide) { potentielPoint += (region.PotentielScore - bonusChimeneaP); }
            totalPotentielPoint += potentielPoint;

            var meeples = FastPoolUtil.GetArrayPlayerScores(false);
            region.GetMeeplesPointByCarcPlayer(meeples);
            for (int i = 0; i < meeples.Length; i++)
            {
              CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);
              if (player == null) continue;

              if (meeplNbByPlayer.ContainsKey(player))
              {
                meeplNbByPlayer[player] += meeples[i];
              }
              else
              {
                meeplNbByPlayer.Add(player, meeples[i]);
              }

              // Totals only grow, so the running maximum equals the largest final meeple count.
              if (maxMeeplNb < meeplNbByPlayer[player])
              {
                maxMeeplNb = meeplNbByPlayer[player];
              }

              if (region.IsOwner(player) == true)
              {
                if (warZonePointByPlayer.ContainsKey(player))
                {
                  warZonePointByPlayer[player] += potentielPoint;
                }
                else
                {
                  warZonePointByPlayer.Add(player, potentielPoint);
                }
              }
            }

            FastPoolUtil.Put(meeples, false);
          }

          foreach (CarcPlayer player in meeplNbByPlayer.Keys)
          {
            bool isLeader = meeplNbByPlayer[player] == maxMeeplNb;
            // Add throws on a duplicate key, so PointGainByPlayer must be empty when this runs.
            PointGainByPlayer.Add(player, 0);
            float playerPotential = 0;
            if (warZonePointByPlayer.ContainsKey(player))
            {
              playerPotential = warZonePointByPlayer[player];
            }

            // Several players can share maxMeeplNb and all count as leaders. With a total of 12, a
            // leader owning 4 gains 8, and a non-leader owning 4 gets -4.
            if (isLeader == true)
            {
              PointGainByPlayer[player] = totalPotentielPoint - playerPotential;
            }
            else
            {
              PointGainByPlayer[player] = -playerPotential;
            }

            // With ChanceToMerge 0.5, those results become 4 and -2.
            PointGainByPlayer[player] *= ChanceToMerge;
          }

          FastPoolUtil.Put(meeplNbByPlayer, false);
          FastPoolUtil.Put(warZonePointByPlayer, false);
        }
    }
}
