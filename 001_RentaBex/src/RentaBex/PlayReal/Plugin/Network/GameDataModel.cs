using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// Writes and reads the game data relayed by the server (messages, game states): the game's
    /// event classes are [Serializable] classes of many kinds, so they travel as the game's
    /// configuration data does (ByteConverter).
    /// </summary>
    public class GameDataModel
    {
        /// <summary>
        /// Reads a value written by Serialize; value and type are those the caller expects. Nothing
        /// to read (a game no turn was committed to yet) is an empty value, as protobuf reads it.
        /// </summary>
        public object Deserialize(Stream source, object value, Type type)
        {
            if (source.Position == source.Length)
            {
                return value ?? Activator.CreateInstance(type);
            }
#pragma warning disable SYSLIB0011
            return new BinaryFormatter().Deserialize(source);
#pragma warning restore SYSLIB0011
        }

        public void Serialize(Stream destination, object value)
        {
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(destination, value);
#pragma warning restore SYSLIB0011
        }
    }
}
