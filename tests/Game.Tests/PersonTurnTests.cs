/*
 * Drives local games of a person against AI players through screen commands and checks the game
 * state after each step. StartPersonAgainstAI is the shared setup, also used by PauseTests, and it
 * returns the started game instance. FirstActive finds something visible to tap by name. Person
 * reads the human player from the player table so meeple counts can be checked. The turn test
 * follows the flow from placing a tile to choosing a meeple, back to rotating, and on to
 * confirming. The expansion test marks a DLC owned and must clear that flag in finally.
 */
using System.Linq;
using allalor.screenmanager;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class PersonTurnTests
{
    /// <summary>
    /// From the menu: the owner's seat stays a person, the second seat becomes an easy AI player.
    /// </summary>
    public static GameInstance StartPersonAgainstAI(GameHost aGame, string aExpansion = null)
    {
        aGame.Run("call MainMenuScreen.OnLocalClick");
        // Seats are indexed from 0, so seat 1 is the second seat, and seat 0 stays the owner. Its
        // change button opens the popup whose easy-AI choice comes next.
        aGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/1.OnChangePlayerClick");
        aGame.Run("call CreateGameTypeOfPlayerPopup.OnAIEasyClick");
        aGame.Run("call PlayerSelectionScreen.OnNextClick");
        // aExpansion is a child path under ExpansionSelectionScreen, such as
        // "m_ClassicExpansionParent/2", which is selected before moving on.
        if (aExpansion != null)
        {
            aGame.Run("call ExpansionSelectionScreen/" + aExpansion + ".SetSelectClick true");
        }
        aGame.Run("call ExpansionSelectionScreen.OnNextClick");
        aGame.Run("call GameplayOptionsScreen.OnNextClick");
        aGame.Run("call GameOverviewScreen.OnGoClick");
        // Gives the game two seconds to start, so GameManager.Game is read after setup.
        aGame.Run("wait 2");
        return MonoSingleton<GameManager>.Instance.Game;
    }

    public static string FirstActive<T>() where T : Component
    {
        // Returns the name of the first T whose GameObject is active in the hierarchy, for use as
        // a tap target. Returns null when there is none.
        T vObject = Object.FindObjectsOfType<T>().FirstOrDefault(o => o.gameObject.activeInHierarchy);
        return vObject != null ? vObject.name : null;
    }

    private static CarcPlayer Person
    {
        // The first seat whose agent is a HumanAgent. First throws if no such seat exists.
        get { return (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.First(p => p.Agent is HumanAgent); }
    }

    /// <summary>
    /// The person taps a free spot (one where the tile doesn't fit has no spot to tap), goes back
    /// to rotating, turns the tile, confirms it, taps a meeple slot and confirms the turn; the AI
    /// player then plays its turn and it is the person's turn again.
    /// </summary>
    [Fact]
    public void APersonPlaysATurnAgainstAnAIPlayer()
    {
        using (GameHost vGame = GameHost.Start())
        {
            GameInstance vInstance = StartPersonAgainstAI(vGame);
            Board vBoard = vInstance.Board;
            Assert.Equal(GAMEFLOW_STATE.PLACETILE, vInstance.GameFlow.GetGameState());
            // Names of the spot objects at the positions GetNextTileAvailableConnections returns,
            // in the same "Spot x,y" form the tap command uses.
            var vFits = vBoard.GetNextTileAvailableConnections().Select(c => "Spot " + c.m_Pos.x + "," + c.m_Pos.y).ToList();
            // A free position without a fitting spot. If every free position fits, the tap goes to
            // 9,9 instead, which is also expected to find no object.
            BoardPosition vMisfit = vBoard.m_FreePos.FirstOrDefault(p => !vFits.Contains("Spot " + p.x + "," + p.y));
            Assert.StartsWith("error: no object", vGame.Run("tap Spot " + (vMisfit != null ? vMisfit.x + "," + vMisfit.y : "9,9")));
            Assert.Equal(GAMEFLOW_STATE.PLACETILE, vInstance.GameFlow.GetGameState());

            // After the person's tile and the AI's tile, the count should have dropped by two.
            int vLeft = vBoard.TileLeftCount;
            vGame.Run("tap " + vFits[0]);
            Assert.Equal(GAMEFLOW_STATE.PLACEMEEPLE, vInstance.GameFlow.GetGameState());
            vGame.Run("call HUDScreen.OnCancelClick");
            Assert.Equal(GAMEFLOW_STATE.ROTATETILE, vInstance.GameFlow.GetGameState());
            ETileEdge vRotation = vBoard.CurrentTile.m_TileData.Rotation;
            // The rotate control is tapped only when it is shown. Otherwise the rotation is not
            // checked.
            if (vBoard.m_RotateTileObj.activeInHierarchy)
            {
                vGame.Run("tap m_RotateTileObj");
                Assert.NotEqual(vRotation, vBoard.CurrentTile.m_TileData.Rotation);
            }
            vGame.Run("call HUDScreen.OnConfirmClick");
            Assert.Equal(GAMEFLOW_STATE.PLACEMEEPLE, vInstance.GameFlow.GetGameState());
            int vMeeples = Person.MeepleCountLeft;
            // When no meeple slot is active, the slot check is skipped and the turn is confirmed
            // without a meeple.
            string vSlot = FirstActive<MeepleSlotObj>();
            if (vSlot != null)
            {
                Assert.Equal("tapped " + vSlot, vGame.Run("tap " + vSlot));
                Assert.Equal(vMeeples - 1, Person.MeepleCountLeft);
            }
            vGame.Run("call HUDScreen.OnConfirmClick");
            // Three seconds for the AI player to take its turn before the checks.
            vGame.Run("wait 3");

            Assert.Equal(vLeft - 2, vBoard.TileLeftCount);
            Assert.Same(Person, MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer);
            Assert.Equal(GAMEFLOW_STATE.PLACETILE, vInstance.GameFlow.GetGameState());
        }
    }

    /// <summary>
    /// With the Inns and Cathedrals expansion owned and chosen, the person picks the big meeple on
    /// the HUD and places it on a slot of the tile.
    /// </summary>
    [Fact]
    public void APersonPlacesAnExpansionPiece()
    {
        // Declared outside try so the finally block can unmark the product even when a step
        // throws.
        ulong vProduct = 0;
        try
        {
            using (GameHost vGame = GameHost.Start())
            {
                vProduct = vGame.MarkOwned(EGameVersion.InnsAndCathedrals)[0];
                GameInstance vInstance = StartPersonAgainstAI(vGame, "m_ClassicExpansionParent/2");
                // Tries at most five tiles. Each tap uses the first active selection square, and
                // if no meeple slot appears, the turn is confirmed and the AI plays, so a later
                // tile can offer a slot.
                for (int i = 0; i < 5 && FirstActive<MeepleSlotObj>() == null; i++)
                {
                    vGame.Run("tap " + FirstActive<SelectionSquare>());
                    if (FirstActive<MeepleSlotObj>() == null)
                    {
                        vGame.Run("call HUDScreen.OnConfirmClick");
                        vGame.Run("wait 3");
                    }
                }

                vGame.Run("call HUDScreen.OnMeepleTypeClick BigFollower");
                vGame.Run("tap " + FirstActive<MeepleSlotObj>());
                // Once the big meeple is placed, none of that type remains with the person.
                Assert.Equal(0, Person.MeeplesLeft[EMeepleType.BigFollower]);
                vGame.Run("call HUDScreen.OnConfirmClick");
                // After confirming, some played tile's slot must hold a BigFollower.
                Assert.Contains(vInstance.Board.PlayedTiles.SelectMany(t => t.m_MeepleSlot), s => s.MeepleData != null && s.MeepleData.MeepleType == EMeepleType.BigFollower);
            }
        }
        finally
        {
            // Clears the installed flag so later tests don't see the expansion as owned.
            GalaxyInstance.Apps().SetDlcInstalledForTest(vProduct, false);
        }
    }

    /// <summary>
    /// The player selection popup turns a seat into a person, then into a hard AI player.
    /// </summary>
    [Fact]
    public void TheSeatTypeIsChosenInThePopup()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnLocalClick");
            vGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/1.OnChangePlayerClick");
            vGame.Run("call CreateGameTypeOfPlayerPopup.OnHumanClick");
            // Choosing a type closes the popup.
            Assert.DoesNotContain("CreateGameTypeOfPlayerPopup", vGame.Screens());
            vGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/2.OnChangePlayerClick");
            vGame.Run("call CreateGameTypeOfPlayerPopup.OnAIHardClick");
            vGame.Run("call PlayerSelectionScreen.OnNextClick");

            // Ordering by slot key puts the list in seat order: seat 0 unchanged, seat 1 a person,
            // seat 2 a hard AI.
            var vTypes = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.OrderBy(p => p.Key).Select(p => p.Value.CreatedPlayerType).ToList();
            Assert.Equal(new[] { ECreatePlayerType.Human, ECreatePlayerType.Human, ECreatePlayerType.AIHard }, vTypes);
        }
    }

    /// <summary>
    /// The field explanation popup from the game options, then the tiles-left popup of the HUD
    /// with one row per kind of tile.
    /// </summary>
    [Fact]
    public void TheFieldAndTilesLeftPopupsOpenAndClose()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnLocalClick");
            vGame.Run("call PlayerSelectionScreen.OnNextClick");
            vGame.Run("call ExpansionSelectionScreen.OnNextClick");
            vGame.Run("call GameplayOptionsScreen.OnWithFieldInfoClick");
            Assert.StartsWith("screens: Popup_FieldExplanation", vGame.Screens());
            vGame.Run("call Popup_FieldExplanation.OnClickOk");
            Assert.StartsWith("screens: GameplayOptionsScreen", vGame.Screens());
            vGame.Run("call GameplayOptionsScreen.OnNextClick");
            vGame.Run("call GameOverviewScreen.OnGoClick");
            vGame.Run("wait 2");

            vGame.Run("call HUDScreen.OnTilesLeftClick");
            vGame.Run("wait 1");
            // The popup is reached through a field of the HUD screen rather than as a screen of
            // its own.
            PopupTilesLeft vPopup = ((HUDScreen)MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.HUDScreen)).m_PopupTilesLeft;
            Assert.True(vPopup.gameObject.activeSelf);
            // Expects 72, the base-set tile count that RulesPlacementTests checks, in the popup's
            // text.
            Assert.Contains("72", vGame.Run("show HUDScreen/m_PopupTilesLeft"));
            // More than ten rows, one per kind of tile.
            Assert.True(vPopup.GetComponentsInChildren<TileRemaining>().Length > 10);
            vGame.Run("call HUDScreen.OnTilesLeftCloseClick");
            Assert.False(vPopup.gameObject.activeSelf);
        }
    }
}
