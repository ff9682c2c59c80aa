using System;

/// <summary>
/// Tracks the dragon phase: whether it is active, how many dragon moves were made, and who started
/// it.
/// </summary>
public class DragonPhaseSystem
{
    public Action<bool> DragonPhaseActiveEvent;
        
    /// <summary>
    /// Upper bound on dragon moves in one phase, checked by CanEndDragonPhase.
    /// </summary>
    public int MAX_DRAGON_PHASE_TURNS = 6;

    public DragonPhaseSystem()
    {
        IsOriginalPlayersTurnComplete = true;
        // -1 means no phase is active; the first increment brings it to 0.
        PhaseTurnCount = -1; 
    }

    /// <summary> Has the dragon phase started? </summary>    
    public bool IsPhaseActive { get; private set; }

    /// <summary> How many times has the dragon moved? </summary>    
    public int PhaseTurnCount { get; private set; }

    /// <summary> The localPlayerID for the player that started the dragon phase. </summary>    
    public int PhaseStartingPlayerLocalId { get; private set; }

    /// <summary> Has the turn the player had coming into the dragon phase been completed? </summary>
    public bool IsOriginalPlayersTurnComplete { get; private set; }

    //---  

    /// <summary> Update the dragon phase counters and update the HUD for dragon moving turns. </summary>
    public void IncrementPhaseTurnCount(bool aShowAnimations = true, Action aOnComplete = null)
    {
        PhaseTurnCount++;

        // The dragon-turn HUD shows only while the phase goes on; otherwise the callback runs at
        // once, so callers always get it.
        if ( aShowAnimations && CanEndDragonPhase() == false )
        {
                MonoSingleton<GameManager>.Instance.Game.HUD.OnDragonTurn( (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer, aOnComplete );
        }
        else
        {
            ActionExtensions.SafeInvoke(aOnComplete);
        }
    }
    
    /// <summary> Returns true if the dragon can be moved at the start of a new phase. </summary>
    public bool CanStartDragonPhase(Board aBoard)
    {        
        // Also needs the last placed tile to be a dragon tile and a dragon on the board.
        return (IsPhaseActive == false && aBoard.LastTilePlaced.SpecialTileType == ETileSpecialType.Dragon && aBoard.m_Dragon != null );
    }

    /// <summary> Returns true if the dragon movement phase has ended. </summary>
    public bool CanEndDragonPhase()
    {
        // return early if we are not currently in a dragon phase.
        if (IsPhaseActive == false)
            return false;

        // check the turn limit
        if (PhaseTurnCount >= MAX_DRAGON_PHASE_TURNS)
            return true;

        // check if the dragon has anywhere to move.
        return (MonoSingleton<GameManager>.Instance.Game.Board.GetAvailableDragonMovesCount(null, null) <= 0);
        
    }

    public void StartDragonPhase(bool aShowAnimations = true, Action aOnComplete = null)
    {
        SetDragonPhaseActive(true);

        // see who started the dragon phase. This should be the player whose turn it is after they've place a tile.
        PhaseStartingPlayerLocalId = MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID;

        IsOriginalPlayersTurnComplete = false;

        if ( aShowAnimations )
        {
            Action onNotificationEnd = () => 
            {
                MonoSingleton<GameManager>.Instance.Game.HUD.DragonProgressPanel.ShowDragonMovementProgress(true, aOnComplete);
            };

            UnityEngine.Color color = UnityEngine.Color.white;
            string title = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_DRAGON_DRAGON_MOVE_TITLE");
            string text = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_DRAGON_DRAGON_MOVE_START");
            MonoSingleton<GameManager>.Instance.Game.HUD.NotificationPanel.ShowNotification(title + "\n" + text, color, onNotificationEnd);
            
        }
        else
        {
            ActionExtensions.SafeInvoke( aOnComplete );
        }
    }

    public void EndDragonPhase(bool aShowNotification = true, Action aOnComplete = null)
    {
        // Read before the counter resets, because the notice chain depends on it.
        bool completedMaxTurns = PhaseTurnCount >= MAX_DRAGON_PHASE_TURNS;

        SetDragonPhaseActive(false);

        PhaseTurnCount = -1;

        if ( aShowNotification )
        {
            UnityEngine.Color systemColor = UnityEngine.Color.white;
                    
            // Chain order: show progress, then reset the panel, then the end notice, then
            // aOnComplete.
            Action resetMovementProgress = () =>
            {
                MonoSingleton<GameManager>.Instance.Game.HUD.DragonProgressPanel.Reset();

                // show the end of dragon movement notification
                string title = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_DRAGON_DRAGON_MOVE_TITLE");
                string text = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_DRAGON_DRAGON_MOVE_END");
                MonoSingleton<GameManager>.Instance.Game.HUD.NotificationPanel.ShowNotification(title + "\n" + text, systemColor, aOnComplete);
            };

            Action revealDragonProgress = () =>
            {
                MonoSingleton<GameManager>.Instance.Game.HUD.DragonProgressPanel.ShowDragonMovementProgress(false, resetMovementProgress);                
            };

            if( completedMaxTurns )
            {
                // Progress will already be revealed if the dragon moved X times.
                revealDragonProgress();
            }
            else
            {
                // The dragon phase has ended early, either because the player can't move the dragon any more or 
                // all the dragon is pointing at is guarded by a fairy.
                MonoSingleton<GameManager>.Instance.Game.HUD.DragonProgressPanel.TriggerDragonCannotMove(revealDragonProgress);
            }
        }
        else
        {
            ActionExtensions.SafeInvoke( aOnComplete );
        }
    }
        
    private void SetDragonPhaseActive(bool aActive)
    {
        IsPhaseActive = aActive;
        // Listeners hear of every change, even if the value is the same.
        ActionExtensions.SafeInvoke(DragonPhaseActiveEvent, aActive);
    }

    public void CompletedOriginalPlayersTurn()
    {
        IsOriginalPlayersTurnComplete = true;
    }

    /// <summary>
    /// Check if the current player is the player who initiated the dragon phase.
    /// </summary>
    /// <returns></returns>
    public bool IsCurrentPlayerOriginalPlayer()
    {
        // Returns false when there is no current player.
        return MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID == PhaseStartingPlayerLocalId;
    }
}
