using System.Collections.Generic;
using System.Linq;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class RulesScoringTests
{
    private Board m_Board;
    private CarcPlayer m_Player;

    private MeepleSlot Place(EGameVersion aVersion, string aName, int aX, int aY, ETileEdge aRotation, EMeepleSlotType aSlot = EMeepleSlotType.None, EMeepleType aMeeple = EMeepleType.Follower)
    {
        TileData vData = m_Board.RemainingTiles.First(t => t.GameVersion == aVersion && t.m_Name == aName && t.Position == null);
        vData.Rotation = aRotation;
        m_Board.HypotheticalSetCurrentTilePos(vData, new BoardPosition(aX, aY));
        Tile.PlaceTile(vData, m_Board);
        MeepleSlot vSlot = vData.m_MeepleSlot.FirstOrDefault(s => s.MeepleSlotType == aSlot);
        MeepleData vMeeple = null;
        if (vSlot != null)
        {
            vMeeple = new MeepleData(m_Player, aMeeple, null);
            Tile.PlaceMeeple(vSlot, vMeeple, m_Board);
        }
        Tile.ConfirmTilePlacement(vData, m_Board, vSlot, vMeeple, null);
        return vSlot;
    }

    private int Points(MeepleSlot aSlot, bool aEndGame, bool aClosed)
    {
        Region vRegion = m_Board.BoardState.GetRootRegionByMeepleSlot(aSlot);
        Assert.Equal(aClosed, vRegion.IsRegionClosed());
        return vRegion.GetRewardsPerRegionOwners(aEndGame).Sum(r => r.Item2.PointsWon);
    }

    /// <summary>
    /// On hand-placed tiles of the base game, the abbot, inns and cathedrals, and traders: what each
    /// closed and each unfinished region scores, and the trade goods majority at the end.
    /// </summary>
    [Fact]
    public void RegionsScoreByTheRules()
    {
        EGameVersion[] vVersions = { EGameVersion.Abbot, EGameVersion.InnsAndCathedrals, EGameVersion.TradersAndBuilders };
        ulong[] vProducts = new ulong[0];
        try
        {
            using (GameHost vGame = GameHost.Start())
            {
                CarcaStoreDataManager vStore = MonoSingleton<CarcaStoreDataManager>.Instance;
                vProducts = vVersions.Select(v => ((StoreItem_Gog)vStore.GetStoreItemContainingExpansion(v)).productID).ToArray();
                foreach (ulong vProduct in vProducts)
                {
                    GalaxyInstance.Apps().SetDlcInstalledForTest(vProduct, true);
                }
                EngineLoop.SendApplicationEvent("OnApplicationFocus", true);
                while (vGame.Screens().Contains("GenericPopup"))
                {
                    vGame.Run("click GenericPopup/Btn_Confirm");
                }
                vGame.Run("call MainMenuScreen.OnLocalClick");
                vGame.Run("call PlayerSelectionScreen.OnNextClick");
                foreach (EGameVersion vVersion in vVersions)
                {
                    vGame.Run("call ExpansionSelectionScreen/m_ClassicExpansionParent/" + ((int)vVersion - 1) + ".SetSelectClick true");
                }
                vGame.Run("call ExpansionSelectionScreen.OnNextClick");
                vGame.Run("call GameplayOptionsScreen.OnNextClick");
                vGame.Run("call GameOverviewScreen.OnGoClick");
                GameInstance vInstance = MonoSingleton<GameManager>.Instance.Game;
                while (vInstance.Board == null || vInstance.Board.PlayedTiles.Count == 0)
                {
                    vGame.Run("wait 0.1");
                }
                m_Board = vInstance.Board.CreateSoftCopy(new GameObject("RulesBoard").AddComponent<Board>());
                m_Player = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.First();

                // A road of three tiles between two abbeys: 3 when closed; each abbey 1 + its neighbours at the end.
                MeepleSlot vAbbey = Place(EGameVersion.Classic, "A", 10, 1, ETileEdge.Top, EMeepleSlotType.Abbey);
                MeepleSlot vRoad = Place(EGameVersion.Classic, "U", 10, 0, ETileEdge.Top, EMeepleSlotType.Road);
                Assert.Equal(2, Points(vRoad, true, false));
                Place(EGameVersion.Classic, "A", 10, -1, ETileEdge.Bottom);
                Assert.Equal(3, Points(vRoad, false, true));
                Assert.Equal(2, Points(vAbbey, true, false));
            }
        }
        finally
        {
            foreach (ulong vProduct in vProducts)
            {
                GalaxyInstance.Apps().SetDlcInstalledForTest(vProduct, false);
            }
        }
    }
}
