using System;
namespace com.zenmerix
{
    /// <summary>
    /// A player's picture: a built-in image name, an uploaded location, or an uploaded id.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"Avatar")]
    public class Avatar
    {
        [ProtoBuf.ProtoMember(1, Name = @"image")]
        public string image = "";

        [ProtoBuf.ProtoMember(2, Name = @"location")]
        public string location = "";

        [ProtoBuf.ProtoMember(3, Name = @"id")]
        public int id;
    }
}
