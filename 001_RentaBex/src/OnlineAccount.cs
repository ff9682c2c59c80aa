using com.zenmerix;
using com.zenmerix.async;

/// <summary>
/// The player logged in to the game server and their session. ConnectedPlayer follows the
/// latest data the server gave for them (in a game it carries their local id there).
/// </summary>
public class OnlineAccount
{
    private bool m_IsWaitingPlayerInfo;

    public OnlineAccount(Player player, Session session)
    {
        ConnectedPlayer = player;
        Session = session;
    }

    public Player ConnectedPlayer { get; private set; }

    public Session Session { get; private set; }

    /// <summary>Takes the given data for the connected player; another player or null is ignored.</summary>
    public void Update(Player player)
    {
        if (player == null || (ConnectedPlayer != null && player.w_w_w_id != ConnectedPlayer.w_w_w_id))
        {
            return;
        }

        ConnectedPlayer = player;
    }

    /// <summary>Takes the connected player's seat of the game, when they have one.</summary>
    public void UpdateFromGameDetails(IGameDetails gameDetails)
    {
        if (gameDetails == null || gameDetails.players == null || ConnectedPlayer == null)
        {
            return;
        }

        Update(gameDetails.players.Find(x => x.w_w_w_id == ConnectedPlayer.w_w_w_id));
    }

    /// <summary>
    /// Asks the server for the connected player's details; the answer updates ConnectedPlayer and
    /// is dispatched as OnDOWPlayerChanged.
    /// </summary>
    public void UpdateFromServer()
    {
        if (ConnectedPlayer == null || m_IsWaitingPlayerInfo)
        {
            return;
        }

        m_IsWaitingPlayerInfo = true;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerInfoEvent += OnPlayerInfo;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AskPlayerInfoRequest(ConnectedPlayer.w_w_w_id);
    }

    private void OnPlayerInfo(PlayerInfoRequest request)
    {
        if (request == null || request.player == null || ConnectedPlayer == null || request.player.w_w_w_id != ConnectedPlayer.w_w_w_id)
        {
            return;
        }

        m_IsWaitingPlayerInfo = false;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerInfoEvent -= OnPlayerInfo;

        Player player = request.player;
        player.id = ConnectedPlayer.id;
        ConnectedPlayer = player;
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnDOWPlayerChanged, ConnectedPlayer);
    }
}
