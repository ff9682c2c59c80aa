using System;

/// <summary>
/// A player's clock in an online game, as the game server sends it: times in milliseconds.
/// </summary>
[Serializable, ProtoBuf.ProtoContract(Name = @"GameClock")]
public class GameClock
{
    /// <summary> True while the clock runs (it is the player's turn). </summary>
    [ProtoBuf.ProtoMember(1, Name = @"armed")]
    public bool armed;

    [ProtoBuf.ProtoMember(2, Name = @"remaining")]
    public long remaining;

    [ProtoBuf.ProtoMember(3, Name = @"duration")]
    public long duration;
}
