using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The scripted opponent of the tutorials: it plays the moves the tutorial prescribes for its
/// turns instead of choosing them. The tutorial's fixed draw order makes its move the first spot
/// and rotation its tile fits, with no meeple.
/// </summary>
public class TutorialAgent : CarcAgent
{
    public TutorialAgent() : base(EPlayerType.Tutorial)
    {
    }

    public override void EnterPlaceTile()
    {
        base.EnterPlaceTile();
        MonoSingleton<GameManager>.Instance.StartCoroutine(PlaceTileCoroutine());
    }

    /// <summary>
    /// Plays on the next frame, once the game is not paused, as the game flow expects of an agent.
    /// </summary>
    private IEnumerator PlaceTileCoroutine()
    {
        yield return null;
        while (MonoSingleton<GameManager>.Instance.GamePaused)
        {
            yield return null;
        }
        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        List<TileConnection> lConnections = lBoard.GetNextTileAvailableConnections();
        lBoard.SetCurrentTilePos(lConnections[0].m_Pos, TileEdgeUtils.GetFirstEdgeFromFlag(lConnections[0].m_Rotation), StepDone);
    }

    public override void EnterRotateTile()
    {
        base.EnterRotateTile();
        StepDone();
    }

    public override void EnterPlaceMeeple()
    {
        base.EnterPlaceMeeple();
        StepDone();
    }

    public override void EnterConfirmTurn()
    {
        base.EnterConfirmTurn();
        ConfirmTilePlacement();
        StepDone();
    }
}
