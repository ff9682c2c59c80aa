using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

/// <summary>
/// Profile statistics and rate-popup state. Version 1 added the last synced user name, read only
/// from files of version 1 or more. Adding a field needs a version bump and a guarded read.
/// </summary>
public class ProfileData : ISerializable<ProfileData>
{
    // In your class you define your datas
    // You can use any C# type that derive either from ISerializable either basic C# type
    public string lastSyncUserName = string.Empty;
    public int m_GameWon;
    public int m_LifeTimePts;
    public int m_TotalRoads;
    public int m_TotalCastles;
    public int m_TotalAbbeys;
    public int m_GamePlayed;
    public int m_FavoriteColor;

    public string m_OfflinePlayerName;
    public bool m_IsLastGameWon;

    public bool m_ShouldRatePopupBeShown; // if false, this never displayed again 
    public bool m_ShouldRatePopupBeShownLater;
    public int m_NbGamesPlayedLastTimeRatePopupShown;
    public long m_LastTimeRatePopupDisplayed;

    // For each new version of your data, increment this method result by one
    public int CurVersion
    {
        get { return 1; }
    }

    // Implement this method to read your datas
    public ProfileData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
      
        // There must be one statement for each property in your class
        SerializerValue<int>.Read(aBinReader, out m_GameWon);
        SerializerValue<int>.Read(aBinReader, out m_LifeTimePts);
        SerializerValue<int>.Read(aBinReader, out m_TotalRoads);
        SerializerValue<int>.Read(aBinReader, out m_TotalCastles);
        SerializerValue<int>.Read(aBinReader, out m_TotalAbbeys);
        SerializerValue<int>.Read(aBinReader, out m_GamePlayed);
        SerializerValue<int>.Read(aBinReader, out m_FavoriteColor);
        SerializerValue<string>.Read(aBinReader, out m_OfflinePlayerName);
        SerializerValue<bool>.Read(aBinReader, out m_IsLastGameWon);
        
        SerializerValue<bool>.Read(aBinReader, out m_ShouldRatePopupBeShown);
        SerializerValue<bool>.Read(aBinReader, out m_ShouldRatePopupBeShownLater);
        SerializerValue<int>.Read(aBinReader, out m_NbGamesPlayedLastTimeRatePopupShown);
        // The long follows the int, so changing either type shifts every byte after it.
        SerializerValue<long>.Read(aBinReader, out m_LastTimeRatePopupDisplayed);
        if (aVersion >= 1)
        {
            SerializerValue<string>.Read(aBinReader, out lastSyncUserName);
        }
        

        // Return your objet
        return this;
    }

    // Implement this method to write your datas
    public void WriteBinary(BinaryWriter aBinWriter)
    {
        // There must be one statement to write each propery in your class
        SerializerValue<int>.Write(aBinWriter, m_GameWon);
        SerializerValue<int>.Write(aBinWriter, m_LifeTimePts);
        SerializerValue<int>.Write(aBinWriter, m_TotalRoads);
        SerializerValue<int>.Write(aBinWriter, m_TotalCastles);
        SerializerValue<int>.Write(aBinWriter, m_TotalAbbeys);
        SerializerValue<int>.Write(aBinWriter, m_GamePlayed);
        SerializerValue<int>.Write(aBinWriter, m_FavoriteColor);
        // Null is written as empty, so after a reload the name is an empty string rather than
        // null.
        SerializerValue<string>.Write(aBinWriter, m_OfflinePlayerName != null ? m_OfflinePlayerName : string.Empty);
        SerializerValue<bool>.Write(aBinWriter, m_IsLastGameWon);
        
        SerializerValue<bool>.Write(aBinWriter, m_ShouldRatePopupBeShown);
        SerializerValue<bool>.Write(aBinWriter, m_ShouldRatePopupBeShownLater);
        SerializerValue<int>.Write(aBinWriter, m_NbGamesPlayedLastTimeRatePopupShown);
        SerializerValue<long>.Write(aBinWriter, m_LastTimeRatePopupDisplayed);
        SerializerValue<string>.Write(aBinWriter, lastSyncUserName);
    
    }
}
