
/// <summary>
/// Keeps a game's details and an ownership flag set at construction, and lets Update swap in newer
/// details only when their game_id matches the current one.
/// </summary>
public abstract class OnlineBaseGameRoom
{
    public OnlineBaseGameRoom(com.zenmerix.IGameDetails gameDetails, bool isOwned)
    {
        GameDetails = gameDetails;
        IsOwned = isOwned;
    }

    public com.zenmerix.IGameDetails GameDetails { get; protected set; }

    public bool IsOwned { get; protected set; }

    ~OnlineBaseGameRoom()
    {
    }

    public void Update(com.zenmerix.IGameDetails gameDetails)
    {
        if (GameDetails.game_id != gameDetails.game_id)
        {
            return;
        }

        GameDetails = gameDetails;
    }
}
