/*
 * Protobuf-net message holding field 1 as a repeated list of Buddy entries, with unrecognized
 * fields kept in an extension object.
 */
using System;
using System.Collections.Generic;
namespace com.zenmerix
{ 
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"BuddyList")]
  public class BuddyList : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension extensionObject;
    public BuddyList() { _buddy = new global::System.Collections.Generic.List<Buddy>(); }
    /// <summary>
    /// Readonly and built in the constructor, so the list is never null and deserialization appends
    /// to this list.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Buddy> _buddy;
    [global::ProtoBuf.ProtoMember(1, Name = @"buddy", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<Buddy> buddy
    {
      get { return _buddy; }
    }

    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
