/*
 * Protobuf-net message with no declared fields, so any field read from the wire goes to the
 * extension object, which is created only when requested with createIfMissing.
 */
using System;
namespace com.zenmerix
{
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"PlayerPreferences")]
    public class PlayerPreferences : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        public PlayerPreferences() {}
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

}
