/// <summary>
/// The waiting room of a public game: created when the player creates or joins one.
/// </summary>
public class OnlinePublicGameRoom : OnlineBaseGameRoom
{
    public OnlinePublicGameRoom(com.zenmerix.IGameDetails gameDetails, bool isOwned) : base(gameDetails, isOwned)
    {
    }
}
