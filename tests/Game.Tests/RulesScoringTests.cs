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

    /// <summary> Starts a local game of the expansions from the menu, up to the start tile on the board. </summary>
    private GameInstance StartGame(GameHost aGame, EGameVersion[] aVersions)
    {
        aGame.Run("call MainMenuScreen.OnLocalClick");
        aGame.Run("call PlayerSelectionScreen.OnNextClick");
        foreach (EGameVersion vVersion in aVersions)
        {
            aGame.Run("call ExpansionSelectionScreen/m_ClassicExpansionParent/" + ((int)vVersion - 1) + ".SetSelectClick true");
        }
        aGame.Run("call ExpansionSelectionScreen.OnNextClick");
        aGame.Run("call GameplayOptionsScreen.OnNextClick");
        aGame.Run("call GameOverviewScreen.OnGoClick");
        GameInstance vInstance = MonoSingleton<GameManager>.Instance.Game;
        while (vInstance.Board == null || vInstance.Board.PlayedTiles.Count == 0)
        {
            aGame.Run("wait 0.1");
        }
        m_Player = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.First();
        return vInstance;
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
                vProducts = vGame.MarkOwned(vVersions);
                GameInstance vInstance = StartGame(vGame, vVersions);
                m_Board = vInstance.Board.CreateSoftCopy(new GameObject("RulesBoard").AddComponent<Board>());

                // A road of three tiles between two abbeys: 3 when closed; each abbey 1 + its neighbours at the end.
                MeepleSlot vAbbey = Place(EGameVersion.Classic, "A", 10, 1, ETileEdge.Top, EMeepleSlotType.Abbey);
                MeepleSlot vRoad = Place(EGameVersion.Classic, "U", 10, 0, ETileEdge.Top, EMeepleSlotType.Road);
                Assert.Equal(2, Points(vRoad, true, false));
                Place(EGameVersion.Classic, "A", 10, -1, ETileEdge.Bottom);
                Assert.Equal(3, Points(vRoad, false, true));
                Assert.Equal(2, Points(vAbbey, true, false));

                // A castle: 1 a tile open at the end, 2 a tile closed; its field 3 at the end; a shield counts as a tile.
                MeepleSlot vCastle = Place(EGameVersion.Classic, "E", 20, 0, ETileEdge.Top, EMeepleSlotType.Castle);
                Assert.Equal(1, Points(vCastle, true, false));
                MeepleSlot vField = Place(EGameVersion.Classic, "E", 20, 1, ETileEdge.Bottom, EMeepleSlotType.Field);
                Assert.Equal(4, Points(vCastle, false, true));
                Assert.Equal(3, Points(vField, true, false));
                MeepleSlot vShield = Place(EGameVersion.Classic, "F", 30, 0, ETileEdge.Top, EMeepleSlotType.Castle);
                Place(EGameVersion.Classic, "E", 29, 0, ETileEdge.Left);
                Place(EGameVersion.Classic, "E", 31, 0, ETileEdge.Right);
                Assert.Equal(8, Points(vShield, false, true));

                // An abbey surrounded scores 9; a garden 1 + its neighbours at the end.
                MeepleSlot vSurrounded = Place(EGameVersion.Classic, "B", 40, 0, ETileEdge.Top, EMeepleSlotType.Abbey);
                MeepleSlot vGarden = Place(EGameVersion.Abbot, "A", 42, 0, ETileEdge.Top, EMeepleSlotType.Garden, EMeepleType.Abbot);
                for (int i = 0; i < 9; i++)
                {
                    if (i != 4)
                    {
                        Place(EGameVersion.Classic, "V", 39 + i % 3, i / 3 - 1, ETileEdge.Top);
                    }
                }
                Assert.Equal(9, Points(vSurrounded, false, true));
                Assert.Equal(4, Points(vGarden, true, false));

                // A road with an inn: 0 open at the end, 2 a tile closed.
                MeepleSlot vInn = Place(EGameVersion.InnsAndCathedrals, "B", 50, 0, ETileEdge.Top, EMeepleSlotType.Road);
                Place(EGameVersion.Classic, "W", 50, 1, ETileEdge.Top);
                Assert.Equal(0, Points(vInn, true, false));
                Place(EGameVersion.Classic, "W", 50, -1, ETileEdge.Bottom);
                Assert.Equal(6, Points(vInn, false, true));

                // A castle with a cathedral: 0 open at the end, 3 a tile closed; its goods go to the
                // player who closes it, and the most of a good is worth 10 at the end.
                MeepleSlot vCathedral = Place(EGameVersion.InnsAndCathedrals, "A", 60, 0, ETileEdge.Top, EMeepleSlotType.Castle);
                Place(EGameVersion.Classic, "E", 60, 1, ETileEdge.Bottom);
                Place(EGameVersion.TradersAndBuilders, "A", 60, -1, ETileEdge.Top);
                Place(EGameVersion.TradersAndBuilders, "B", 59, 0, ETileEdge.Left);
                Assert.Equal(0, Points(vCathedral, true, false));
                Place(EGameVersion.TradersAndBuilders, "C", 61, 0, ETileEdge.Right);
                Region vGoods = m_Board.BoardState.GetRootRegionByMeepleSlot(vCathedral);
                foreach (var vReward in vGoods.GetRewardsPerRegionOwners(false))
                {
                    vReward.Item1.AddResourcesFromReward(vReward.Item2);
                }
                Assert.Equal(15, Points(vCathedral, false, true));
                CarcPlayer vCloser = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
                Assert.Equal(1, vCloser.NumberOfEachResource[ETradersResources.Wine]);
                var vMost = GameFlow.GetRegionRewardsForPlayersWithMostResources(ETradersResources.Wine);
                Assert.Equal(vCloser, Assert.Single(vMost).Item1);
                Assert.Equal(10, vMost[0].Item2.PointsWon);

                // A player with no meeple left can place none.
                Assert.True(vInstance.Board.CanPlaceMeepleOnCurrentTile(m_Player));
                foreach (EMeepleType vType in m_Player.MeeplesLeft.Keys.ToList())
                {
                    m_Player.MeeplesLeft[vType] = 0;
                }
                Assert.False(vInstance.Board.CanPlaceMeepleOnCurrentTile(m_Player));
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

    /// <summary>
    /// The princess and the dragon on hand-placed tiles of the game's board: the fairy on a knight
    /// adds 3 when its castle closes; a princess tile joining a castle offers its knights to take
    /// back; the dragon eats the meeples of the tile it reaches, gives them back to their player,
    /// and may not reach the fairy's tile or a tile of its path again.
    /// </summary>
    [Fact]
    public void PrincessDragonAndFairyRules()
    {
        ulong[] vProducts = new ulong[0];
        try
        {
            using (GameHost vGame = GameHost.Start())
            {
                vProducts = vGame.MarkOwned(EGameVersion.PrincessAndDragon);
                GameInstance vInstance = StartGame(vGame, new[] { EGameVersion.PrincessAndDragon });
                m_Board = vInstance.Board.CreateSoftCopy(new GameObject("RulesBoard").AddComponent<Board>());

                MeepleSlot vCastle = Place(EGameVersion.Classic, "E", 20, 0, ETileEdge.Top, EMeepleSlotType.Castle);
                Tile.PlaceMeeple(vCastle, new MeepleData(m_Player, EMeepleType.Fairy, null), m_Board);
                Place(EGameVersion.Classic, "E", 20, 1, ETileEdge.Bottom);
                Assert.Equal(4 + Region.POINTS_GAINED_FAIRY_CLOSE_FEATURE, Points(vCastle, false, true));

                MeepleSlot vKnight = Place(EGameVersion.Classic, "E", 30, 0, ETileEdge.Top, EMeepleSlotType.Castle);
                TileData vPrincess = m_Board.RemainingTiles.First(t => t.GameVersion == EGameVersion.PrincessAndDragon && t.m_Name == "S");
                vPrincess.Rotation = ETileEdge.Bottom;
                m_Board.HypotheticalSetCurrentTilePos(vPrincess, new BoardPosition(30, 1));
                Tile.PlaceTile(vPrincess, m_Board);
                List<MeepleData> vTakes = new List<MeepleData>();
                m_Board.GetPrincessTakeBackMeeples(vTakes, vPrincess);
                Assert.Equal(vKnight, Assert.Single(vTakes).MeepleSlot);

                // The dragon, on the game's own board: from a volcano beside a road with a meeple it
                // eats the meeple, which goes back to the supply, and may not go back to the volcano.
                m_Board = vInstance.Board;
                CarcAgent vAgent = (CarcAgent)m_Player.Agent;
                TileData vRoadTile = m_Board.RemainingTiles.First(t => t.GameVersion == EGameVersion.Classic && t.m_Name == "U");
                m_Board.HypotheticalSetCurrentTilePos(vRoadTile, new BoardPosition(40, 0));
                Tile.PlaceTile(vRoadTile, m_Board);
                MeepleSlot vRoad = vRoadTile.m_MeepleSlot.Find(s => s.MeepleSlotType == EMeepleSlotType.Road);
                int vSupply = m_Player.MeeplesLeft[EMeepleType.Follower];
                vAgent.PlaceMeeple(vRoad, EMeepleType.Follower);
                Assert.Equal(vSupply - 1, m_Player.MeeplesLeft[EMeepleType.Follower]);
                TileData vVolcano = m_Board.RemainingTiles.First(t => t.SpecialTileType == ETileSpecialType.Volcano);
                m_Board.HypotheticalSetCurrentTilePos(vVolcano, new BoardPosition(41, 0));
                Tile.PlaceTile(vVolcano, m_Board);
                vAgent.PlaceMeeple(vVolcano.m_MeepleSlot.Find(s => s.MeepleSlotType == EMeepleSlotType.Dragon), EMeepleType.Dragon);
                m_Board.m_DragonPath.Add(vVolcano.Position);
                vAgent.PlaceMeeple(vRoadTile.m_MeepleSlot.Find(s => s.MeepleSlotType == EMeepleSlotType.Dragon), EMeepleType.Dragon);
                Assert.Null(vRoad.MeepleData);
                Assert.DoesNotContain(m_Board.BoardState.GetRootRegionByMeepleSlot(vRoad)._Meeples, m => m.MeepleType == EMeepleType.Follower);
                Assert.Equal(vSupply, m_Player.MeeplesLeft[EMeepleType.Follower]);
                Assert.Equal(vRoadTile.Position, m_Board.m_Dragon.MeepleSlot.TileDataRef.Position);
                Assert.False(m_Board.GetAvailableDragonMoves().HasFlag(EDirectionFlag.Right));

                // Nor onto the fairy's tile.
                TileData vFairyTile = m_Board.RemainingTiles.First(t => t.GameVersion == EGameVersion.Classic && t.m_Name == "U" && t != vRoadTile);
                m_Board.HypotheticalSetCurrentTilePos(vFairyTile, new BoardPosition(40, 1));
                Tile.PlaceTile(vFairyTile, m_Board);
                Assert.True(m_Board.GetAvailableDragonMoves().HasFlag(EDirectionFlag.Top));
                Tile.PlaceMeeple(vFairyTile.m_MeepleSlot.Find(s => s.MeepleSlotType == EMeepleSlotType.Road), new MeepleData(m_Player, EMeepleType.Fairy, null), m_Board);
                Assert.Equal(EDirectionFlag.None, m_Board.GetAvailableDragonMoves());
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

    /// <summary>
    /// Tiles placed as turns place them (the person taps a spot and confirms, the AI player plays):
    /// every region of the board belongs to a feature of a played tile, none left orphaned.
    /// </summary>
    [Fact]
    public void TurnsLeaveNoOrphanRegion()
    {
        using (GameHost vGame = GameHost.Start())
        {
            GameInstance vInstance = PersonTurnTests.StartPersonAgainstAI(vGame);
            for (int i = 0; i < 3; i++)
            {
                vGame.Run("tap " + PersonTurnTests.FirstActive<SelectionSquare>());
                vGame.Run("call HUDScreen.OnConfirmClick");
                vGame.Run("call HUDScreen.OnConfirmClick");
                vGame.Run("wait 3");
            }

            BoardState vState = vInstance.Board.BoardState;
            var vUsed = vInstance.Board.PlayedTiles.SelectMany(t => t.m_MeepleSlot).Select(s => vState.GetRegion(Tile.GetSection(s.TileDataRef, s.m_AssociatedRegion).RegionId)).Where(r => r != null).Select(r => r.GetRootRegion()).Distinct();
            Assert.Equal(7, vInstance.Board.PlayedTiles.Count);
            Assert.Equal(vState.GetAllRootRegions().Count, vUsed.Count());
        }
    }
}
