/*
 * Game states as wire numbers 0 to 14; the mixed-case names from 10 on are separate values, not
 * aliases of the upper-case ones.
 */
namespace com.zenmerix.async
{
    /// <summary>Where a game stands on the server.</summary>
    [ProtoBuf.ProtoContract(Name = @"GameStatus")]
    public enum GameStatus
    {
        UNKNOWN = 0,
        PROPOSAL = 1,
        COUNTERPROPOSAL = 2,
        CHALLENGED = 3,
        READY = 4,
        RUNNING = 5,
        ONGOING = 6,
        ENDED = 7,
        FORFEITED = 8,
        ABORTED = 9,
        Gone = 10,
        Finished = 11,
        abandoned = 12,
        conceded = 13,
        revoked = 14,
    }
}
