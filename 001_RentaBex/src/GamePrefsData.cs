using System.Collections.Generic;
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

/// <summary>
/// Match and online preferences. The fields are stored in a fixed order, so the reads and writes
/// must stay in the same sequence.
/// </summary>
public class GamePrefsData : ISerializable<GamePrefsData>
{
    // In your class you define your datas
    // You can use any C# type that derive either from ISerializable either basic C# type
    public bool m_DeadTileActivated;
    public bool m_FieldsActivated;
    public bool m_RemainingTileListActivated;

    /// <summary>
    /// The list is stored as a whole. Writing a null list depends on how SerializerListOfValue
    /// handles null, which this code does not guard.
    /// </summary>
    public List<int> m_ExpansionsSelected;

    public int m_NbLocalHumanPlayers;
    public int m_NbOnlineHumanPlayers;
    public List<int> m_AILevel;
    public bool m_2DCameraActivated;
    public bool m_OnlineAutoPlayActivated;
    public int m_OnlineGameDuration;
    public int m_OnlineKarmaLevel;
    public int m_OnlineRankLevel;
    public bool m_HasSeenPlayWithFieldPopupOnce;
    public bool m_FieldViewActivated;

    // For each new version of your data, increment this method result by one
    public int CurVersion
    {
        // A version 0 save ends after m_OnlineRankLevel. Version 1 appends the popup flag and
        // version 2 appends the field view flag.
        get { return 2; }
    }

    // Implement this method to read your datas
    public GamePrefsData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        // There must be one statement for each property in your class

        SerializerValue<bool>.Read(aBinReader, out m_DeadTileActivated);
        SerializerValue<bool>.Read(aBinReader, out m_FieldsActivated);
        SerializerValue<bool>.Read(aBinReader, out m_RemainingTileListActivated);

        SerializerListOfValue<List<int>, int>.Read(aBinReader, out m_ExpansionsSelected);

        SerializerValue<int>.Read(aBinReader, out m_NbLocalHumanPlayers);
        SerializerValue<int>.Read(aBinReader, out m_NbOnlineHumanPlayers);
        SerializerListOfValue<List<int>, int>.Read(aBinReader, out m_AILevel);
        SerializerValue<bool>.Read(aBinReader, out m_2DCameraActivated);
        SerializerValue<bool>.Read(aBinReader, out m_OnlineAutoPlayActivated);
        SerializerValue<int>.Read(aBinReader, out m_OnlineGameDuration);
        SerializerValue<int>.Read(aBinReader, out m_OnlineKarmaLevel);
        SerializerValue<int>.Read(aBinReader, out m_OnlineRankLevel);

        // This flag is absent from version 0 saves, so it stays false.
        if (aVersion >= 1)
        {
            SerializerValue<bool>.Read(aBinReader, out m_HasSeenPlayWithFieldPopupOnce);
        }

        // This flag is absent from saves before version 2, so it stays false.
        if (aVersion >= 2)
        {
            SerializerValue<bool>.Read(aBinReader, out m_FieldViewActivated);
        }

        // Return your objet
        return this;
    }

    // Implement this method to write your datas
    public void WriteBinary(BinaryWriter aBinWriter)
    {
        // There must be one statement to write each propery in your class

        SerializerValue<bool>.Write(aBinWriter, m_DeadTileActivated);
        SerializerValue<bool>.Write(aBinWriter, m_FieldsActivated);
        SerializerValue<bool>.Write(aBinWriter, m_RemainingTileListActivated);

        SerializerListOfValue<List<int>, int>.Write(aBinWriter, m_ExpansionsSelected);

        SerializerValue<int>.Write(aBinWriter, m_NbLocalHumanPlayers);
        SerializerValue<int>.Write(aBinWriter, m_NbOnlineHumanPlayers);
        SerializerListOfValue<List<int>, int>.Write(aBinWriter, m_AILevel);
        SerializerValue<bool>.Write(aBinWriter, m_2DCameraActivated);
        SerializerValue<bool>.Write(aBinWriter, m_OnlineAutoPlayActivated);
        SerializerValue<int>.Write(aBinWriter, m_OnlineGameDuration);
        SerializerValue<int>.Write(aBinWriter, m_OnlineKarmaLevel);
        SerializerValue<int>.Write(aBinWriter, m_OnlineRankLevel);

        // Both late-added flags are always written, because every save is stamped with the current
        // version 2.
        SerializerValue<bool>.Write(aBinWriter, m_HasSeenPlayWithFieldPopupOnce);
        SerializerValue<bool>.Write(aBinWriter, m_FieldViewActivated);
    }
}
