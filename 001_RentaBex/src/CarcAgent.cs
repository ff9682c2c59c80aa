using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An agent that plays turns: GameFlow calls its Enter/Exit method for each state of the turn.
/// Human and AI agents override them; this base keeps the turn's placed tile, the meeple placed
/// this turn and the abbot on the board.
/// </summary>
public abstract class CarcAgent : Agent
{
    private AsmodeePlayer m_PlayerRef;

    /// <summary> The meeple placed during this turn, not yet confirmed. </summary>
    public MeepleData m_CurMeeple;

    /// <summary> The slot of this agent's abbot on the board, which may be taken back. </summary>
    public MeepleSlot m_MeepleSlotWithAbbot;

    /// <summary> The position and rotations chosen for the tile this turn. </summary>
    protected TileConnection m_TileConnectionPlayed;

    private bool m_HasPlacedTile;

    protected CarcAgent(EPlayerType aPlayerType) : base(aPlayerType)
    {
    }

    /// <summary> The player this agent plays for (found among the game's players when not set). </summary>
    public AsmodeePlayer Player
    {
        get { return m_Player; }
        set { m_Player = value; }
    }

    protected AsmodeePlayer m_Player
    {
        get
        {
            if (m_PlayerRef == null && MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.GameInfo != null && MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex != null)
            {
                foreach (AsmodeePlayer lPlayer in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values)
                {
                    if (lPlayer != null && lPlayer.Agent == this)
                    {
                        m_PlayerRef = lPlayer;
                        break;
                    }
                }
            }
            return m_PlayerRef;
        }
        set { m_PlayerRef = value; }
    }

    public MeepleSlot MeepleSlotWithAbbot
    {
        get { return m_MeepleSlotWithAbbot; }
        set { m_MeepleSlotWithAbbot = value; }
    }

    /// <summary> True once the tile of this turn is on the board. </summary>
    public bool HasPlacedTile
    {
        get { return m_HasPlacedTile; }
        protected set { m_HasPlacedTile = value; }
    }

    protected CarcPlayer CarcPlayer
    {
        get { return Player as CarcPlayer; }
    }

    #region Game flow states

    public virtual void EnterPlaceTile()
    {
        m_HasPlacedTile = false;
        m_CurMeeple = null;
    }

    public virtual void ExitPlaceTile()
    {
    }

    public virtual void EnterRotateTile()
    {
        m_HasPlacedTile = true;
    }

    public virtual void ExitRotateTile()
    {
    }

    public virtual void EnterPlaceMeeple()
    {
        m_HasPlacedTile = true;
    }

    public virtual void ExitPlaceMeeple()
    {
    }

    /// <summary> Puts the dragon on the volcano just placed. </summary>
    public virtual void EnterAutoPlaceDragon()
    {
        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        PlaceMeeple(lBoard.LastTilePlaced.m_MeepleSlot.Find(m => m.MeepleSlotType == EMeepleSlotType.Dragon), EMeepleType.Dragon);
    }

    public virtual void ExitAutoPlaceDragon()
    {
    }

    public virtual void EnterMoveDragon()
    {
    }

    public virtual void ExitMoveDragon()
    {
    }

    public virtual void EnterGingerPlacement()
    {
    }

    public virtual void ExitGingerPlacement()
    {
    }

    public virtual void EnterConfirmTurn()
    {
    }

    /// <summary>
    /// A volcano just confirmed gives its player a turn that places the dragon, a gingerbread tile
    /// a turn that places the gingerbread man; those turns clear the flag again.
    /// </summary>
    public virtual void ExitConfirmTurn()
    {
        m_CurMeeple = null;
        m_HasPlacedTile = false;
        ETileSpecialType lSpecial = MonoSingleton<GameManager>.Instance.Game.Board.LastTilePlaced.SpecialTileType;
        CarcPlayer.IsAutoPlacingDragon = lSpecial == ETileSpecialType.Volcano && !CarcPlayer.IsAutoPlacingDragon;
        CarcPlayer.HasGingerPlacement = lSpecial == ETileSpecialType.Ginger && !CarcPlayer.HasGingerPlacement;
    }

    /// <summary>
    /// Counts the dragon move about to start. When the phase is over (every move made, or none
    /// left) it ends and the player who started it finishes the turn: true then.
    /// </summary>
    public static bool EndDragonPhaseIfOver()
    {
        GameInstance lGame = MonoSingleton<GameManager>.Instance.Game;
        lGame.DragonPhaseSystem.IncrementPhaseTurnCount();
        if (!lGame.DragonPhaseSystem.CanEndDragonPhase())
        {
            return false;
        }
        lGame.DragonPhaseSystem.EndDragonPhase(true, () =>
        {
            CarcGameInfo lInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            while (lInfo.GetNextPlayerLocalId() != lGame.DragonPhaseSystem.PhaseStartingPlayerLocalId)
            {
                lInfo.CycleNextPlayer();
            }
            lInfo.CurrentPlayer = lInfo.GetPlayerByLocalId(lGame.DragonPhaseSystem.PhaseStartingPlayerLocalId);
            lGame.GameFlow.PlayTurn();
        });
        return true;
    }

    public virtual void EnterGiveFairyPoint()
    {
    }

    public virtual void EnterGiveGingerPoint()
    {
    }

    /// <summary> Drops the listeners and state of this agent when it leaves the game. </summary>
    public virtual void Clean()
    {
    }

    /// <summary> Tells the game flow that this agent finished the current step. </summary>
    public void StepDone()
    {
        MonoSingleton<GameManager>.Instance.Game.GameFlow.StepDone();
    }

    #endregion

    #region Meeples

    /// <summary> The pooled object that shows a meeple of the type. </summary>
    public static EPooledObject GetMeeplePoolObject(EMeepleType aMeepleType)
    {
        switch (aMeepleType)
        {
            case EMeepleType.BigFollower: return EPooledObject.EMeepleBigFollower;
            case EMeepleType.Abbot: return EPooledObject.EMeepleAbbot;
            case EMeepleType.Pig: return EPooledObject.EMeeplePig;
            case EMeepleType.Builder: return EPooledObject.EMeepleBuilder;
            case EMeepleType.Fairy: return EPooledObject.EMeepleFairy;
            case EMeepleType.Dragon: return EPooledObject.EMeepleDragon;
            case EMeepleType.Ginger: return EPooledObject.EMeepleGinger;
        }
        return EPooledObject.EMeepleFollower;
    }

    /// <summary>
    /// Places a meeple of the type from the player's supply on aMeepleSlot. The meeple placed
    /// earlier this turn goes back first; placing on its own slot again only takes it back.
    /// </summary>
    public void PlaceMeeple(MeepleSlot aMeepleSlot, EMeepleType aMeepleType = EMeepleType.Follower)
    {
        if (aMeepleSlot == null)
        {
            return;
        }

        if (aMeepleType == EMeepleType.Dragon || aMeepleType == EMeepleType.Ginger)
        {
            PlaceNeutralMeeple(aMeepleSlot, aMeepleType);
            return;
        }

        if (m_CurMeeple != null)
        {
            bool lSameSlot = m_CurMeeple.MeepleSlot == aMeepleSlot;
            ReturnCurrentMeeple();
            if (lSameSlot)
            {
                return;
            }
        }

        CarcPlayer lPlayer = CarcPlayer;
        if (lPlayer == null || !lPlayer.TakeMeeple(aMeepleType))
        {
            return;
        }

        MeepleData lMeeple = new MeepleData(lPlayer, aMeepleType, NewMeepleObject(aMeepleType, lPlayer));
        PutMeeple(aMeepleSlot, lMeeple);
        m_CurMeeple = lMeeple;
    }

    private static Meeple NewMeepleObject(EMeepleType aMeepleType, CarcPlayer aPlayer)
    {
        Meeple lMeepleObject = null;
        if (MonoSingleton<GameManager>.Instance.PoolCreatorGame != null)
        {
            GameObject lObject = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(GetMeeplePoolObject(aMeepleType));
            if (lObject != null)
            {
                lMeepleObject = lObject.GetComponent<Meeple>();
                lMeepleObject.Initialize(aPlayer);
            }
        }
        return lMeepleObject;
    }

    private static void PutMeeple(MeepleSlot aMeepleSlot, MeepleData aMeeple)
    {
        if (aMeeple.MeepleObject != null)
        {
            aMeeple.MeepleObject.transform.SetParent(aMeepleSlot.transform);
            aMeeple.MeepleObject.transform.localPosition = Vector3.zero;
            aMeeple.MeepleObject.transform.localRotation = Quaternion.identity;
        }

        Tile.PlaceMeeple(aMeepleSlot, aMeeple, MonoSingleton<GameManager>.Instance.Game.Board);

        if (MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeeplePlacement != null)
        {
            MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeeplePlacement();
        }
    }

    /// <summary>
    /// Puts the dragon or the gingerbread man, which belong to no player, on aMeepleSlot; the one
    /// on the board leaves its slot. The dragon eats the meeples of the tile it reaches, and during
    /// a dragon phase that tile joins its path.
    /// </summary>
    private static void PlaceNeutralMeeple(MeepleSlot aMeepleSlot, EMeepleType aMeepleType)
    {
        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        MeepleData lMeeple = aMeepleType == EMeepleType.Dragon ? lBoard.m_Dragon : lBoard.m_Ginger;
        if (lMeeple == null)
        {
            lMeeple = new MeepleData(null, aMeepleType, NewMeepleObject(aMeepleType, null));
        }
        else if (aMeepleType == EMeepleType.Ginger)
        {
            lBoard.BoardState.GetRootRegionByMeepleSlot(lMeeple.MeepleSlot).RemoveMeepleFromRegion(lMeeple);
        }
        else
        {
            lMeeple.MeepleSlot.MeepleData = null;
        }

        if (aMeepleType == EMeepleType.Dragon)
        {
            foreach (MeepleSlot lSlot in aMeepleSlot.TileDataRef.m_MeepleSlot)
            {
                MeepleData lEaten = lSlot.MeepleData;
                if (lEaten == null)
                {
                    continue;
                }
                lSlot.MeepleData = null;
                Region lRegion = lBoard.BoardState.GetRootRegionByMeepleSlot(lSlot);
                if (lRegion != null)
                {
                    lRegion.RemoveMeepleFromRegion(lEaten);
                }
                if (lEaten.Owner != null)
                {
                    lEaten.Owner.GiveBackMeeple(lEaten.MeepleType);
                    CarcAgent lOwnerAgent = (CarcAgent)lEaten.Owner.Agent;
                    if (lOwnerAgent.m_MeepleSlotWithAbbot == lSlot)
                    {
                        lOwnerAgent.m_MeepleSlotWithAbbot = null;
                    }
                }
                if (lEaten.MeepleObject != null)
                {
                    MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(lEaten.MeepleObject.gameObject);
                }
            }
            lBoard.m_Dragon = lMeeple;
            if (MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive)
            {
                lBoard.m_DragonPath.Add(aMeepleSlot.TileDataRef.Position);
            }
        }
        PutMeeple(aMeepleSlot, lMeeple);
    }

    /// <summary> Takes back the meeple placed this turn and puts it in the player's supply again. </summary>
    public void ReturnCurrentMeeple()
    {
        if (m_CurMeeple == null)
        {
            return;
        }

        MeepleData lMeeple = m_CurMeeple;
        m_CurMeeple = null;

        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        Tile.RemoveLastMeeple(lBoard);
        if (lMeeple.MeepleSlot != null && lMeeple.MeepleSlot.MeepleData == lMeeple)
        {
            lMeeple.MeepleSlot.MeepleData = null;
        }
        if (lMeeple.MeepleType == EMeepleType.Fairy && lBoard.m_Fairy == lMeeple)
        {
            lBoard.m_Fairy = null;
        }

        if (lMeeple.Owner != null)
        {
            lMeeple.Owner.GiveBackMeeple(lMeeple.MeepleType);
        }
        if (lMeeple.MeepleObject != null && MonoSingleton<GameManager>.Instance.PoolCreatorGame != null)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(lMeeple.MeepleObject.gameObject);
        }

        if (MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeepleTakeBack != null)
        {
            MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeepleTakeBack();
        }
    }

    /// <summary> Takes back this player's meeple of the type standing on aMeepleSlot (the abbot). </summary>
    public void TakeBackMeeple(Board aBoard, EMeepleType aMeepleType, MeepleSlot aMeepleSlot)
    {
        if (aMeepleSlot == null)
        {
            return;
        }
        Tile.TakeBackMeeple(aBoard, aMeepleSlot, aMeepleType);
        if (aMeepleType == EMeepleType.Abbot && m_MeepleSlotWithAbbot == aMeepleSlot)
        {
            m_MeepleSlotWithAbbot = null;
        }
        if (MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeepleTakeBack != null)
        {
            MonoSingleton<GameManager>.Instance.Game.GameFlow.OnMeepleTakeBack();
        }
    }

    #endregion

    #region Confirm

    /// <summary>
    /// Confirms the tile and meeple of this turn on the board: regions close and the events are
    /// recorded. A turn that places no tile (the dragon's, the gingerbread man's, the end of a
    /// dragon phase) confirms the last tile again without counting it twice as played.
    /// </summary>
    public void ConfirmTilePlacement()
    {
        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        DragonPhaseSystem lPhase = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem;
        bool lNoTile = CarcPlayer.IsAutoPlacingDragon || CarcPlayer.HasGingerPlacement || lPhase.IsPhaseActive || !lPhase.IsOriginalPlayersTurnComplete;
        TileData lTileData = lBoard.CurrentTile != null && !lNoTile ? lBoard.CurrentTile.m_TileData : lBoard.LastTilePlaced;
        Tile.ConfirmTilePlacement(lTileData, lBoard, lBoard.m_LastMeepleSlotPlaced, lBoard.m_LastMeeplePlaced, Tile.OnRegionClose);
        if (lNoTile)
        {
            lBoard.PlayedTiles.RemoveAt(lBoard.PlayedTiles.Count - 1);
        }
        m_CurMeeple = null;
    }

    /// <summary> Tells listeners that the tile of this turn is confirmed. </summary>
    public void ConfirmTilePlacementDone()
    {
        if (MonoSingleton<GameManager>.Instance.Game.GameFlow.OnConfirmTilePlacement != null)
        {
            MonoSingleton<GameManager>.Instance.Game.GameFlow.OnConfirmTilePlacement();
        }
    }

    #endregion
}
