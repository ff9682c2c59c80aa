/*
 * Holds one saved game record, made of a name, a player count, serialized game text and a tick
 * count. It reads and writes the record as four binary values through the serialization helpers,
 * and remembers whether the last read failed.
 */
using Allalor.Igloo.SaveGame.Serialization;
using System.IO;

public class SaveGameData : ISerializable<SaveGameData>
{
    public string m_GameName = string.Empty;
    public int m_PlayerCount;
    public string m_GameData = string.Empty;
    public long m_TickOfDateTime;

    private bool m_Corrupted;
    #region Serialization

    /// <summary>
    /// Always 0, and ReadBinary ignores aVersion, so only one layout is read.
    /// </summary>
    public int CurVersion
    {
        get { return 0; }
    }

    /// <summary>
    /// Reads in the order WriteBinary writes: player count, name, ticks, game data. On any
    /// exception it logs, marks the record corrupted and returns null; fields read before the
    /// failure keep their new values.
    /// </summary>
    public SaveGameData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        try
        {
            SerializerValue<int>.Read(aBinReader, out m_PlayerCount);
            SerializerValue<string>.Read(aBinReader, out m_GameName);
            SerializerValue<long>.Read(aBinReader, out m_TickOfDateTime);
            SerializerValue<string>.Read(aBinReader, out m_GameData);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("SaveGameData execption error : " + e.Message);
            m_Corrupted = true;
            return null;
        }
        m_Corrupted = false;
        return this;
    }

    public void WriteBinary(BinaryWriter aBinWriter)
    {
        SerializerValue<int>.Write(aBinWriter, m_PlayerCount);

        // Null strings are written as empty strings.
        SerializerValue<string>.Write(aBinWriter, (m_GameName != null) ? m_GameName : string.Empty);

        SerializerValue<long>.Write(aBinWriter, m_TickOfDateTime);

        SerializerValue<string>.Write(aBinWriter, (m_GameData != null) ? m_GameData : string.Empty);
    }

    public bool IsCorrupted()
    {
        return m_Corrupted;
    }
    #endregion
}
