/*
 * Tracks who has accepted the invitation to one private game. The constructor asks the game list
 * to refresh this game and waits for its first status report. That report fills Confirmations
 * (from the invitation, or every player as accepted once the game is READY or RUNNING), announces
 * joined players, then swaps the subscription to invitation answers and marks the room
 * initialized. Later acceptances are appended once per player. Whenever IsFull passes, a
 * lobby-full global event and OnIsFull fire, and Dispose detaches whichever of the two handlers is
 * attached.
 */
using System;
using System.Collections.Generic;

using com.zenmerix;
using com.zenmerix.@async;

public class OnlinePrivateGameRoom : OnlineBaseGameRoom, IDisposable
{
    /// <summary>
    /// Fired from both the status report and the answer handler whenever IsFull passes there.
    /// </summary>
    public Action          OnIsFull;
    public bool            IsInitialized { get; private set; }
    public bool            IsInside      { get; private set; }
    public List<InvitationDetails.Confirmation> Confirmations { get; private set; } = new List<InvitationDetails.Confirmation>();

    public OnlinePrivateGameRoom(IGameDetails gameDetails, bool isOwner) : base(gameDetails, isOwner)
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(gameDetails.game_id);

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent += OnStatusReport;
    }

    public void Dispose()
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            // OnStatusReport swaps the subscriptions once, so IsInitialized tells which handler is
            // still attached.
            if (!IsInitialized)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent -= OnStatusReport;
            }
            else
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.InvitationAnsweredEvent -= OnInvitationAnswered;
            }
        }
    }

    // CONTROL FLOW
    // -------------------------------------------------------------------------

    public void EnterRoom()
    {
        // Only sets the flag; no server request is made.
        IsInside = true;
    }

    // LIST PLAYER
    // -------------------------------------------------------------------------

    public void OnStatusReport(StatusReport request)
    {
        // Only the first report for this game_id is used.
        if (IsInitialized || GameDetails.game_id != request.game_id)
            return;

        Update(request);

        Confirmations.Clear();

        // Invitation confirmations take priority. For a READY or RUNNING game without them, every
        // listed player counts as accepted, and any other status leaves Confirmations empty.
        if (request.invitation?.confirmation != null)
        {
            Confirmations.AddRange(request.invitation.confirmation);
        }
        else if (request.status == GameStatus.READY || request.status == GameStatus.RUNNING)
        {
            Confirmations.AddRange(request.players.ConvertAll<InvitationDetails.Confirmation>((Player x) => new InvitationDetails.Confirmation
            {
                player_id  = x.id,
                accepted   = true
            }));
        }

        foreach (InvitationDetails.Confirmation confirmation in Confirmations)
        {
            // Declined entries and the local player are skipped; DispatchPlayerJoined also skips
            // the local player after its own lookup.
            if (!confirmation.accepted || GameDetails.GetWWWIdForLocalId(confirmation.player_id) == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
                continue;

            DispatchPlayerJoined(confirmation.player_id);
        }

        // From here on only invitation answers change Confirmations, and status reports are no
        // longer handled.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.InvitationAnsweredEvent += OnInvitationAnswered;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent   -= OnStatusReport;

        IsInitialized = true;
        
        if (IsFull())
        {
            MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnMatchMakingLobbyFull);
            OnIsFull.SafeInvoke();
        }
    }

    public bool HasAcceptedInvitation()
    {
        // The owner counts as accepted without a confirmation; otherwise a confirmation must map
        // to the connected player's w_w_w_id.
        return IsOwned || Confirmations.Exists((InvitationDetails.Confirmation x) => GameDetails.GetPlayerByLocalId(x.player_id).w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);
    }

    private void OnInvitationAnswered(InvitationAnsweredRequest request)
    {
        if (GameDetails.game_id != request.game_id)
            return;

        // Declines are ignored, and a repeat answer from an already confirmed player returns
        // before any event.
        if (request.accept)
        {
            if (Confirmations.Exists((InvitationDetails.Confirmation x) => x.player_id == request.invitee.id))
                return;

            InvitationDetails.Confirmation newConfirmation = new InvitationDetails.Confirmation()
            {
                player_id = request.invitee.id,
                accepted  = request.accept
            };

            Confirmations.Add(newConfirmation);

            DispatchPlayerJoined(newConfirmation.player_id);

            if (IsFull())
            {
                MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnMatchMakingLobbyFull);
                OnIsFull.SafeInvoke();
            }
        }
    }

    public bool IsFull()
    {
        // Full means no declined entry and one entry per player. Example: with 4 players and 3
        // accepted it is false, and the fourth acceptance makes it true; a declined entry from the
        // status report keeps it false.
        return !Confirmations.Exists(x => !x.accepted)
            &&  Confirmations.Count == GameDetails.players.Count;
    }

    private void DispatchPlayerJoined(int localId)
    {
        Player playerJoined = GameDetails.GetPlayerByLocalId(localId);
        // Unknown local ids and the connected player produce no event.
        if (playerJoined == null || playerJoined.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
            return;

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinedLobby, playerJoined);
    }
}
