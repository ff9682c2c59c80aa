/*
 * Keeps a set of local save games, each in its own storage file, plus an index file listing their
 * names. Init must run first: it creates the lookup dictionary, then loads the index file or
 * writes an empty one when it is absent, and loading the index registers and loads every listed
 * save through AddSaveGameData. The per-save storage callbacks find their data in the shared
 * dictionary by the storage file's name, so an entry must be added before its file is loaded,
 * saved or reset. Creating or deleting a save updates both the dictionary and the index, which is
 * saved again at once.
 */
using Allalor.Igloo.SaveGame;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveGameDataManager
{
    /// <summary>
    /// Pairs a save's storage file with its in-memory data; a default instance, with both fields
    /// null, is what FindSaveGameInfo returns when a lookup fails.
    /// </summary>
    public struct SaveGameStruct
    {
        public StorageFile m_StorageFile;
        public SaveGameData m_Data;
    }

    public const int SAVE_GAME_VERSION = 0;
    public const int SAVE_GAME_DATA_VERSION = 0;

    private const string SAVE_GAME_PATH = "SaveGame";
    private const string SAVE_GAME_FileName = "SaveGame_";
    private const string SAVE_GAME_FILE_FILENAME = "carcassonneSaveGameFile.data";

    private string m_SubPath;
    private StorageFile m_SaveGameFileStorageFile;
    private SaveGameFileData m_SaveGameFileData;
    /// <summary>
    /// Loaded saves keyed by file name; the per-save loading, saving and reset callbacks look
    /// entries up here by StorageFile.FileName.
    /// </summary>
    private Dictionary<string, SaveGameStruct> m_SaveGameList;
    /// <summary>
    /// Name of the save in use, set by CreateSaveGame or through CurrentSaveGame.
    /// </summary>
    private string m_CurrentSaveGame;

    public SaveGameDataManager()
    { }

    //<<<<----------------------------------------------------------------------------------------
    //  Setup the SaveGameManager
    //<<<<----------------------------------------------------------------------------------------
    public void Init(string aSubPath)
    {
        // Created before the index file is loaded, because loading the index adds an entry here
        // for each listed save.
        m_SaveGameList = new Dictionary<string, SaveGameStruct>();

        m_SubPath = aSubPath;
        m_SaveGameFileData = new SaveGameFileData();

        m_SaveGameFileStorageFile = new StorageFile(m_SubPath, SAVE_GAME_FILE_FILENAME, SaveGameDataManager.SAVE_GAME_VERSION,
                                             SaveGameFileDataLoading, SaveGameFileDataSaving, SaveGameFileDataReseting);
        m_SaveGameFileStorageFile.Encrypted = false;
        m_SaveGameFileStorageFile.Passkey = string.Empty;

        LoadStorageFile(m_SaveGameFileStorageFile);
    }

    private void LoadStorageFile(StorageFile aStrorageFile)
    {
        if (aStrorageFile.Exists())
        {
            aStrorageFile.Load();
        }
        else
        {
            // If the file doesn't exists, then create it by force, with the Reset function instead of Save.
            aStrorageFile.Reset();
        }
    }

    private void SaveGameFileDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Reads the name list, then registers each listed name and loads its own save file.
        m_SaveGameFileData = m_SaveGameFileData.ReadBinary(binReader, version);

        for (int i = 0; i < m_SaveGameFileData.m_List.Count; i++)
        {
            AddSaveGameData(m_SaveGameFileData.m_List[i]);
        }
    }

    private void SaveGameFileDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_SaveGameFileData.WriteBinary(binWriter);
    }

    private void SaveGameFileDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        // Reset writes an empty list; the list is created here when it was never set, as when no
        // index file has been loaded yet.
        if (m_SaveGameFileData.m_List == null)
        {
            m_SaveGameFileData.m_List = new List<string>();
        }
        else
        {
            m_SaveGameFileData.m_List.Clear();
        }

        m_SaveGameFileData.WriteBinary(binWriter);
    }

    public SaveGameFileData DataSaveGameFile
    {
        get
        {
            return m_SaveGameFileData;
        }
    }

    private void AddSaveGameFile(string aFileName)
    {
        m_SaveGameFileData.m_List.Add(aFileName);
        m_SaveGameFileStorageFile.Save();
    }

    private void RemoveSaveGameFile(string aFileName)
    {
        m_SaveGameFileData.m_List.Remove(aFileName);
        m_SaveGameFileStorageFile.Save();
    }

    private void SaveGameDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Looks up the entry registered under this file's name; it must already exist, or the
        // dictionary indexer throws KeyNotFoundException.
        SaveGameStruct saveGame = m_SaveGameList[storageFile.FileName];
        saveGame.m_Data = saveGame.m_Data.ReadBinary(binReader, version);
    }

    private void SaveGameDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_SaveGameList[storageFile.FileName].m_Data.WriteBinary(binWriter);
    }

    private void SaveGameDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        SaveGameStruct saveGame = m_SaveGameList[storageFile.FileName];

        // Clears the save's game data, name and time before writing, so a reset file holds an
        // empty game.
        saveGame.m_Data.m_GameData = String.Empty;
        saveGame.m_Data.m_GameName = string.Empty;
        saveGame.m_Data.m_TickOfDateTime = 0;

        saveGame.m_Data.WriteBinary(binWriter);
    }

    /// <summary>
    /// Returns the index data, the same object DataSaveGameFile returns.
    /// </summary>
    public SaveGameFileData DataSaveGame
    {
        get
        {
            return m_SaveGameFileData;
        }
    }

    private StorageFile MakeSaveGameStrorageFile(string aFileName)
    {
        // Save files go in a SaveGame folder under the index's sub path, with the same version and
        // no encryption.
        return new StorageFile(Path.Combine(m_SubPath, SAVE_GAME_PATH), aFileName, SaveGameDataManager.SAVE_GAME_VERSION, SaveGameDataLoading, SaveGameDataSaving, SaveGameDataReseting) { Encrypted = false, Passkey = String.Empty };
    }

    /// <summary>
    /// Returns the first name SaveGame_NNN.data, NNN from 000 up, not already in the index; it
    /// tries as many numbers as the index holds names and otherwise uses the next one. E.g. with
    /// SaveGame_000.data and SaveGame_002.data listed, 000 is taken and 001 is free, so
    /// SaveGame_001.data is returned.
    /// </summary>
    private string MakeFileName()
    {
        string fileName = String.Empty;

        int i = 0;
        for (i = 0; i < m_SaveGameFileData.m_List.Count; ++i)
        {
            fileName = SAVE_GAME_FileName + i.ToString("D3") + ".data";
            if (!m_SaveGameFileData.m_List.Contains(fileName))
            {
                return fileName;
            }
        }

        fileName = SAVE_GAME_FileName + i.ToString("D3") + ".data";
        return fileName;
    }

    /// <summary>
    /// Order matters: the entry is put in the dictionary before Save because the saving callback
    /// reads it from there; then the index is updated and saved and the new name becomes current.
    /// </summary>
    public void CreateSaveGame(int aPlayerCount, string aGameName)
    {
        string fileName = MakeFileName();

        StorageFile SaveGameStorageFile = MakeSaveGameStrorageFile(fileName);

        SaveGameData data = new SaveGameData();
        data.m_PlayerCount = aPlayerCount;
        data.m_GameData = String.Empty;
        data.m_TickOfDateTime = DateTime.Now.Ticks;
        data.m_GameName = aGameName;

        SaveGameStruct newGame = new SaveGameStruct();
        newGame.m_StorageFile = SaveGameStorageFile;
        newGame.m_Data = data;

        m_SaveGameList.Add(fileName, newGame);

        SaveGameStorageFile.Save();

        AddSaveGameFile(fileName);

        m_CurrentSaveGame = fileName;
    }

    /// <summary>
    /// Returns the registered entry, or logs an error and returns a default struct with both fields
    /// null when the name is null, empty or unknown; callers test for that default.
    /// </summary>
    public SaveGameStruct FindSaveGameInfo(string aFileName)
    {
        SaveGameStruct saveGame = new SaveGameStruct();

        if (String.IsNullOrEmpty(aFileName))
        {
            Debug.LogError("SAVEGAME ->FileName is Null or Empty!!!!!");
            return saveGame;
        }

        if (!m_SaveGameList.ContainsKey(aFileName))
        {
            Debug.LogError("SAVEGAME -> No File is created!!!!!");
            return saveGame;
        }

        saveGame = m_SaveGameList[aFileName];
        return saveGame;
    }

    public void SaveGame(string aFileName, string aData)
    {
        SaveGameStruct saveGame = FindSaveGameInfo(aFileName);
        if (saveGame.m_StorageFile == null && saveGame.m_Data == null)
        {
            return;
        }

        StorageFile SaveGameStorageFile = saveGame.m_StorageFile;
        SaveGameData data = saveGame.m_Data;

        // m_Data is the object held in the dictionary entry, so setting it here is what the saving
        // callback then writes.
        data.m_GameData = aData;

        SaveGameStorageFile.Save();
    }

    /// <summary>
    /// Registers the entry before Load so the loading callback can find it; Add throws if the name
    /// is already registered.
    /// </summary>
    public void AddSaveGameData(string aFileName)
    {
        StorageFile aStorageFile = MakeSaveGameStrorageFile(aFileName);

        SaveGameData aData = new SaveGameData();
        SaveGameStruct newGame = new SaveGameStruct();
        newGame.m_StorageFile = aStorageFile;
        newGame.m_Data = aData;

        m_SaveGameList.Add(aFileName, newGame);

        aStorageFile.Load();
    }

    public int LocalSaveGameCount { get { return m_SaveGameList.Count; } }

    public Dictionary<string, SaveGameStruct> SaveGameList { get { return m_SaveGameList; } }

    public string CurrentSaveGame
    {
        get { return m_CurrentSaveGame; }
        set { m_CurrentSaveGame = value; }
    }

    /// <summary>
    /// Deletes the file, then removes the name from the index (saving it) and from the dictionary.
    /// </summary>
    public void DeleteSaveGame(string aFileName)
    {
        SaveGameStruct saveGame = FindSaveGameInfo(aFileName);
        if (saveGame.m_StorageFile == null && saveGame.m_Data == null)
        {
            return;
        }

        StorageFile SaveGameStorageFile = saveGame.m_StorageFile;
        SaveGameStorageFile.Delete();

        RemoveSaveGameFile(aFileName);

        SaveGameList.Remove(aFileName);
    }
}
