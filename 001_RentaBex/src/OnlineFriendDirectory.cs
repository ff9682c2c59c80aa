/*
 * Mirrors the signed-in player's friend and ignore lists from server events and tracks friends'
 * presence. Entering the lobby starts monitoring: server buddy, ignore and presence handlers are
 * attached and both lists are requested. Leaving the lobby or a graceful logout detaches them and
 * drops the presence subscription. List replies replace Friends or Ignores wholesale, register
 * those ids for presence and subscribe to the presence service once. Add and remove events edit
 * the lists in place and notify listeners through the global event manager.
 */
using System.Collections.Generic;
using System.Linq;
using com.zenmerix.async;
using com.zenmerix;

public class OnlineFriendDirectory
{
    public List<AsmodeePlayer> Friends { get; private set; } = new List<AsmodeePlayer>();

    public List<AsmodeePlayer> Ignores { get; private set; } = new List<AsmodeePlayer>();

    /// <summary>
    /// Raised after a friend is added or removed; list replies and presence changes do not raise
    /// it.
    /// </summary>
    public System.Action OnFriendsUpdated;

    /// <summary>
    /// Shared by both list handlers, so the presence service is subscribed to only once per
    /// monitoring period. StopMonitoring reads it to decide whether to unsubscribe.
    /// </summary>
    private bool hasSubscribedForPresenceUpdate = false;
    /// <summary>
    /// Makes StartMonitoring and StopMonitoring idempotent, so repeated lobby enters or exits never
    /// attach or detach the server handlers twice.
    /// </summary>
    private bool _isMonitoring;

    public OnlineFriendDirectory()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.OnLobbyEntered += OnLobbyEntered;
        MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.OnLobbyExited += OnLobbyExited;
        // A graceful logout is handled the same way as leaving the lobby.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully += OnLobbyExited;
    }

    ~OnlineFriendDirectory()
    {
        // The lobby and logout handlers are detached only when the singleton and the member
        // holding them still exist; any running monitoring is then stopped.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.OnLobbyEntered -= OnLobbyEntered;
            MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.OnLobbyExited -= OnLobbyExited;
        }

        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully -= OnLobbyExited;
        }

        StopMonitoring();
    }

    private void OnLobbyEntered()
    {
        StartMonitoring();
    }

    private void OnLobbyExited()
    {
        StopMonitoring();
    }

    private void StartMonitoring()
    {
        if (_isMonitoring)
            return;

        _isMonitoring = true;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyAddedEvent += OnFriendAdded;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyListContentEvent += OnReceiveFriendList;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreAddedEvent += OnIgnoreAdded;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreListContentEvent += OnReceiveIgnoreList;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreRemovedEvent += OnIgnoreRemoved;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyRemovedEvent += OnFriendRemoved;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyPresencePartialUpdateEvent += OnFriendPresenceUpdate;

        // Both lists are requested right after the handlers are attached, so the replies reach
        // OnReceiveFriendList and OnReceiveIgnoreList.
        RefreshAll();
    }

    private void StopMonitoring()
    {
        if (!_isMonitoring)
            return;

        _isMonitoring = false;

        // If the connection is already gone, nothing is detached, but _isMonitoring has still been
        // cleared.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyAddedEvent -= OnFriendAdded;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyListContentEvent -= OnReceiveFriendList;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreAddedEvent -= OnIgnoreAdded;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreListContentEvent -= OnReceiveIgnoreList;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreRemovedEvent -= OnIgnoreRemoved;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyRemovedEvent -= OnFriendRemoved;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyPresencePartialUpdateEvent -= OnFriendPresenceUpdate;

            // The unsubscribe request is sent only while logged in; otherwise the flag stays set.
            if (hasSubscribedForPresenceUpdate && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.UnsubscribePresenceServiceRequest();
                hasSubscribedForPresenceUpdate = false;
            }
        }
    }

    /// <summary>
    /// Only sends the two list requests. The lists update when the replies come back, and only
    /// while monitoring, since the reply handlers are attached only then.
    /// </summary>
    public void RefreshAll()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncBuddyListRequest();
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncIgnoreListRequest();
    }

    /// <summary>
    /// This and the next three methods only send a request. Friends and Ignores change when the
    /// matching server event reaches the handlers below.
    /// </summary>
    public void AddFriend(int aWWWId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AddBuddy(aWWWId);
    }

    public void RemoveFriend(int aWWWId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RemoveBuddy(aWWWId);
    }

    public void AddIgnore(int aWWWId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AddToIgnore(aWWWId);
    }

    public void RemoveIgnore(int aWWWId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RemoveFromIgnore(aWWWId);
    }

    /// <summary>
    /// Returns the first friend with that id, or null when none matches.
    /// </summary>
    public AsmodeePlayer GetFriend(int aWWWId)
    {
        return Friends.Find(x => x.WWWPlayerID == aWWWId);
    }

    public AsmodeePlayer GetIgnore(int aWWWId)
    {
        return Ignores.Find(x => x.WWWPlayerID == aWWWId);
    }

    /// <summary>
    /// True when any given player's w_w_w_id matches a friend's WWWPlayerID; an empty list or no
    /// friends gives false. Each friend is checked against the whole list, so the cost grows with
    /// the product of both sizes.
    /// </summary>
    public bool IsAnyoneFriend(List<Player> aPlayers)
    {
        return Friends.Exists(x => aPlayers.Exists(y => y.w_w_w_id == x.WWWPlayerID));
    }

    private void OnReceiveFriendList(AsyncBuddyListContentRequest aRequest)
    {
        // The list is rebuilt from the reply, so friends missing from it are dropped.
        Friends.Clear();

        foreach (Player playerData in aRequest.buddies.player)
        {
            Friends.Add(CreateHumanAgent(playerData));
        }

        // Every id in the reply is registered for presence updates. The presence service is then
        // subscribed to, unless that was already done.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RegisterPresenceRequest(aRequest.buddies.player.Select(p => p.w_w_w_id).ToList());
        
        if (!hasSubscribedForPresenceUpdate)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SubscribePresenceServiceRequest();
            hasSubscribedForPresenceUpdate = true;
        }
    }

    private void OnReceiveIgnoreList(AsyncIgnoreListContentRequest aRequest)
    {
        Ignores.Clear();

        foreach (Player playerData in aRequest.ignores.player)
        {
            Ignores.Add(CreateHumanAgent(playerData));
        }

        // Ignored players are registered too, but presence updates only change entries in Friends.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RegisterPresenceRequest(aRequest.ignores.player.Select(p => p.w_w_w_id).ToList());

        if (!hasSubscribedForPresenceUpdate)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SubscribePresenceServiceRequest();
            hasSubscribedForPresenceUpdate = true;
        }
    }

    /// <summary>
    /// Wraps server player data in a CarcPlayer driven by a HumanAgent, the form stored in both
    /// lists.
    /// </summary>
    private AsmodeePlayer CreateHumanAgent(Player playerData)
    {
        AsmodeePlayer asmodeePlayer = new CarcPlayer(playerData);
        asmodeePlayer.Agent = new HumanAgent();
        return asmodeePlayer;
    }

    private void OnFriendAdded(AsyncBuddyAddedRequest aRequest)
    {
        Friends.Add(CreateHumanAgent(aRequest.added_buddy));

        // The new friend is also asked to be taken off the ignore list. The achievement count
        // receives the new total, e.g. 5 after the fifth friend arrives.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RemoveFromIgnore(aRequest.added_buddy.w_w_w_id);
        MonoSingleton<AchievementManager>.Instance.UpdateFriendCount(Friends.Count);

        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnFriendChanged);

        OnFriendsUpdated.SafeInvoke();
    }

    private void OnFriendRemoved(AsyncBuddyRemovedRequest aRequest)
    {
        // Drops every entry whose WWWPlayerID matches the removed player_id, then stops presence
        // tracking for that id.
        Friends.RemoveAll(x => x.WWWPlayerID == aRequest.removed_buddy.player_id);

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.UnregisterPresenceRequest(new List<int> { aRequest.removed_buddy.player_id });
        
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnFriendChanged);

        OnFriendsUpdated.SafeInvoke();
    }

    private void OnIgnoreAdded(AsyncIgnoreAddedRequest request)
    {
        Ignores.Add(CreateHumanAgent(request.added_ignore));

        // Ignoring a player also asks the server to remove them from friends; OnFriendsUpdated is
        // not raised here.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.RemoveBuddy(request.added_ignore.w_w_w_id);

        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnIgnoreChanged);
    }

    private void OnIgnoreRemoved(AsyncIgnoreRemovedRequest request)
    {
        Ignores.RemoveAll(x => x.WWWPlayerID == request.removed_ignore.player_id);
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.UnregisterPresenceRequest(new List<int> { request.removed_ignore.player_id });

        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnIgnoreChanged);
    }

    private void OnFriendPresenceUpdate(AsyncBuddyPresencePartialUpdateRequest request)
    {
        // Absent ids are applied before present ones, so an id listed in both ends up Present.
        // Each pass dispatches its own event.
        UpdateFriendPresence(request.absent, EPlayerPresence.Absent);
        UpdateFriendPresence(request.present, EPlayerPresence.Present);
    }

    private void UpdateFriendPresence(List<int> playerList, EPlayerPresence presence)
    {
        bool refresh = false;

        foreach (int player_id in playerList)
        {
            AsmodeePlayer friend = GetFriend(player_id);

            // Ids that are not friends are skipped, as are friends already in the target state.
            if (friend == null)
                continue;

            if (friend.Presence == presence)
                continue;

            friend.Presence = presence;
            refresh = true;
        }

        // One global event per call, and only when at least one friend changed; the event carries
        // no ids.
        if (refresh)
        {
            switch (presence)
            {
                case EPlayerPresence.Absent:
                    MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerPresenceChangedAbsent);
                    break;

                case EPlayerPresence.InGame:
                    MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerPresenceChangedInGame);
                    break;

                case EPlayerPresence.Present:
                    MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerPresenceChangedPresent);
                    break;
            }
        }
    }
}
