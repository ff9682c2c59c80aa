using System;
using System.IO;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// The protobuf model that game data relayed by the server is written and read with.
    /// </summary>
    public class GameDataModel
    {
        private readonly ProtoBuf.Meta.TypeModel m_Model;

        public GameDataModel(ProtoBuf.Meta.TypeModel model)
        {
            m_Model = model;
        }

        /// <summary>Reads a value of the given type from the stream, merging into value when it is not null.</summary>
        public object Deserialize(Stream source, object value, Type type)
        {
            return m_Model.Deserialize(source, value, type);
        }

        public void Serialize(Stream destination, object value)
        {
            m_Model.Serialize(destination, value);
        }
    }
}
