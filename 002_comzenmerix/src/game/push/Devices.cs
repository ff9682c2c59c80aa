using System;
namespace com.zenmerix.game.push
{
    /// <summary>
    /// Push-notification device kinds known to the game server.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"Devices")]
    public class Devices
    {
        [ProtoBuf.ProtoContract(Name = @"Type")]
        public enum Type
        {
            APPLE = 0,
            GOOGLE = 1,
            AMAZON = 2,
            WINDOWS = 3,
        }
    }
}
