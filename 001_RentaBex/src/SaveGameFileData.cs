/*
 * Index of save-file names, written and read as one serialized list of strings; ReadBinary ignores
 * the version, fills m_List in place and returns the same instance.
 */
using System.Collections.Generic;
using System.IO;

using Allalor.Igloo.SaveGame;
using Allalor.Igloo.SaveGame.Serialization;



public class SaveGameFileData : ISerializable<SaveGameFileData>
{
    public List<string> m_List;

    public SaveGameFileData(){}

    /// <summary>
    /// Reports SAVE_GAME_DATA_VERSION as this type's data version.
    /// </summary>
    public int CurVersion { get { return SaveGameDataManager.SAVE_GAME_DATA_VERSION; } }

    public SaveGameFileData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        SerializerListOfValue<List<string>, string>.Read(aBinReader, out m_List);
        return this;
    }

    public void WriteBinary(BinaryWriter aBinWriter)
    {
        SerializerListOfValue<List<string>, string>.Write(aBinWriter, m_List);
    }
}
