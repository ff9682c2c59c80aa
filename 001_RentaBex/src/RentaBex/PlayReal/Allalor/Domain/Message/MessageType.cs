namespace RentaBex.PlayReal.Allalor.Domain.Message
{
    /// <summary>What a game message carries its state for.</summary>
    [ProtoBuf.ProtoContract]
    public enum MessageType
    {
        Privacy = 0,
        LoadGame = 1,
        LoadGameWithId = 2,
        SC_GAMESTATE = 3,
    }
}
