using System.IO;

namespace Allalor.Igloo.SaveGame.Serialization
{
    /// <summary>
    /// Data written to a StorageFile in a fixed field order. CurVersion is stored in the file and
    /// handed back to ReadBinary so older layouts can still be read.
    /// </summary>
    public interface ISerializable<T>
    {
        int CurVersion { get; }

        T ReadBinary(BinaryReader aBinReader, int aVersion);

        void WriteBinary(BinaryWriter aBinWriter);
    }
}
