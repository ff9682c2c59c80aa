/*
 * The switch runs on the type code of T, not on a value, so each T maps to one fixed BinaryReader
 * or BinaryWriter call and Read and Write stay symmetric. SerializerListOfValue relies on this for
 * each element. Values travel boxed through object, and the casts in WriteObject unbox them to the
 * type that matches the type code.
 */
using System;
using System.IO;

namespace Allalor.Igloo.SaveGame.Serialization
{
    /// <summary>
    /// Reads and writes one basic value (bool, short, int, long, float, double, string and their
    /// unsigned forms) with the BinaryReader/BinaryWriter layout. A null string is written as empty.
    /// </summary>
    public static class SerializerValue<T>
    {
        public static void Read(BinaryReader aBinReader, out T aValue)
        {
            aValue = (T)ReadObject(aBinReader, typeof(T));
        }

        public static void Write(BinaryWriter aBinWriter, T aValue)
        {
            WriteObject(aBinWriter, typeof(T), aValue);
        }

        internal static object ReadObject(BinaryReader aBinReader, Type aType)
        {
            // Each case reads the same size its write case wrote. For example, Int32 takes 4
            // little-endian bytes, Double 8 and Decimal 16, while Char takes as many bytes as the
            // reader's encoding uses for that character.
            switch (Type.GetTypeCode(aType))
            {
                case TypeCode.Boolean: return aBinReader.ReadBoolean();
                case TypeCode.Byte:    return aBinReader.ReadByte();
                case TypeCode.SByte:   return aBinReader.ReadSByte();
                case TypeCode.Char:    return aBinReader.ReadChar();
                case TypeCode.Int16:   return aBinReader.ReadInt16();
                case TypeCode.UInt16:  return aBinReader.ReadUInt16();
                case TypeCode.Int32:   return aBinReader.ReadInt32();
                case TypeCode.UInt32:  return aBinReader.ReadUInt32();
                case TypeCode.Int64:   return aBinReader.ReadInt64();
                case TypeCode.UInt64:  return aBinReader.ReadUInt64();
                case TypeCode.Single:  return aBinReader.ReadSingle();
                case TypeCode.Double:  return aBinReader.ReadDouble();
                case TypeCode.Decimal: return aBinReader.ReadDecimal();
                // Strings carry a 7-bit encoded length prefix, so ReadString reads exactly what
                // Write(string) wrote. An empty string reads back empty, never as null.
                case TypeCode.String:  return aBinReader.ReadString();
                // Object, DateTime, DBNull and Empty type codes land here. Nothing is consumed
                // from the stream before the throw.
                default:
                    throw new NotSupportedException("SerializerValue: type not supported " + aType);
            }
        }

        internal static void WriteObject(BinaryWriter aBinWriter, Type aType, object aValue)
        {
            switch (Type.GetTypeCode(aType))
            {
                case TypeCode.Boolean: aBinWriter.Write((bool)aValue); break;
                case TypeCode.Byte:    aBinWriter.Write((byte)aValue); break;
                case TypeCode.SByte:   aBinWriter.Write((sbyte)aValue); break;
                case TypeCode.Char:    aBinWriter.Write((char)aValue); break;
                case TypeCode.Int16:   aBinWriter.Write((short)aValue); break;
                case TypeCode.UInt16:  aBinWriter.Write((ushort)aValue); break;
                case TypeCode.Int32:   aBinWriter.Write((int)aValue); break;
                case TypeCode.UInt32:  aBinWriter.Write((uint)aValue); break;
                case TypeCode.Int64:   aBinWriter.Write((long)aValue); break;
                case TypeCode.UInt64:  aBinWriter.Write((ulong)aValue); break;
                case TypeCode.Single:  aBinWriter.Write((float)aValue); break;
                case TypeCode.Double:  aBinWriter.Write((double)aValue); break;
                case TypeCode.Decimal: aBinWriter.Write((decimal)aValue); break;
                // BinaryWriter throws on a null string, so the coalescing makes it write a
                // zero-length string instead.
                case TypeCode.String:  aBinWriter.Write((string)aValue ?? string.Empty); break;
                // The throw comes before any write, so an unsupported T never leaves a
                // half-written field in the stream.
                default:
                    throw new NotSupportedException("SerializerValue: type not supported " + aType);
            }
        }
    }
}
