/*
 * Records, for each storefront and each expansion, whether a purchase has been registered, and
 * saves those flags plus one double rate in a versioned binary layout. ReadBinary fills the
 * existing instance from a BinaryReader and reads only the blocks that the given version
 * contained. WriteBinary always emits the full current layout in the same order. Each storefront
 * has a private pair of methods: one sets a flag for an EGameVersion, and the other reports
 * availability by OR-ing the DLCAccessManager unlock state with the stored flag. The public IsBuy
 * and BuyItem route to the GOG pair.
 */
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

/// <summary>
/// Implements ISerializable&lt;IAPStoreData&gt; so the save-game serializer can pass in a reader
/// and a version number. Instances are plain mutable state: every flag starts false and the rate
/// starts at 1.0 until a read or a purchase changes them.
/// </summary>
public class IAPStoreData : ISerializable<IAPStoreData>
{
    /// <summary>
    /// The iOS flags for Abbot through PrincessNDrangon are stored in the oldest block, interleaved
    /// with their Android counterparts, while m_IOS_Buy_Winter only arrives from version 3.
    /// </summary>
    public bool m_IOS_Buy_Abbot = false;
    public bool m_IOS_Buy_River = false;
    public bool m_IOS_Buy_InnsNCath = false;
    public bool m_IOS_Buy_TradersNBuilders = false;
    public bool m_IOS_Buy_PrincessNDrangon = false;
    public bool m_IOS_Buy_Winter = false;

    /// <summary>
    /// Android flags are paired one-to-one with the iOS flags above in both read and write order,
    /// so the two groups must stay in step.
    /// </summary>
    public bool m_Android_Buy_Abbot = false;
    public bool m_Android_Buy_River = false;
    public bool m_Android_Buy_InnsNCath = false;
    public bool m_Android_Buy_TradersNBuilders = false;
    public bool m_Android_Buy_PrincessNDrangon = false;
    public bool m_Android_Buy_Winter = false;

    /// <summary>
    /// The first five Steam flags belong to the base block that every version reads;
    /// m_Steam_Buy_WinterNGingerbread joins in version 3.
    /// </summary>
    public bool m_Steam_Buy_Abbot = false;
    public bool m_Steam_Buy_River = false;
    public bool m_Steam_Buy_InnsNCath = false;
    public bool m_Steam_Buy_TradersNBuilders = false;
    public bool m_Steam_Buy_PrincessNDragon = false;
    public bool m_Steam_Buy_WinterNGingerbread = false;

    /// <summary>
    /// Epic Store flags are present in the binary data only from version 4, so reading version 3 or
    /// older leaves them at whatever they held before.
    /// </summary>
    public bool m_EpicStore_Buy_Abbot = false;
    public bool m_EpicStore_Buy_River = false;
    public bool m_EpicStore_Buy_InnsNCath = false;
    public bool m_EpicStore_Buy_TradersNBuilders = false;
    public bool m_EpicStore_Buy_PrincessNDragon = false;
    public bool m_EpicStore_Buy_WinterNGingerbread = false;

    /// <summary>
    /// GOG flags are present only from version 5; these are the flags the public IsBuy and BuyItem
    /// consult.
    /// </summary>
    public bool m_GogStore_Buy_Abbot = false;
    public bool m_GogStore_Buy_River = false;
    public bool m_GogStore_Buy_InnsNCath = false;
    public bool m_GogStore_Buy_TradersNBuilders = false;
    public bool m_GogStore_Buy_PrincessNDragon = false;
    public bool m_GogStore_Buy_WinterNGingerbread = false;

    /// <summary>
    /// Serialized as a double right after the five Steam flags from version 2 on; reading version 0
    /// or 1 sets it back to 1.0.
    /// </summary>
    public double m_USD_CurrencyRate = 1.0d;

    public int CurVersion
    {
        // Layout version that matches WriteBinary. It must be raised whenever a block is appended
        // there, and a matching aVersion guard must be added in ReadBinary, or older saves would
        // be misread.
        get { return 5; }
    }

    /// <summary>
    /// Reads fields into this instance in the exact order WriteBinary wrote them, with aVersion
    /// selecting which appended blocks exist. For aVersion 3 it consumes 15 bools, one double and 3
    /// more bools, then stops, so the Epic and GOG flags are untouched. Nothing here checks
    /// aVersion against CurVersion, so a version above 5 reads the same as 5.
    /// </summary>
    public IAPStoreData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        // The base block, read by every version, holds five iOS/Android pairs in expansion order
        // rather than all iOS flags first.
        SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_Abbot);
        SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_Abbot);

        SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_River);
        SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_River);

        SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_InnsNCath);
        SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_InnsNCath);

        SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_TradersNBuilders);
        SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_TradersNBuilders);

        SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_PrincessNDrangon);
        SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_PrincessNDrangon);

        // The Steam base flags follow the pairs; this block has no Steam Winter flag.
        SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_Abbot);
        SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_River);
        SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_InnsNCath);
        SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_TradersNBuilders);
        SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_PrincessNDragon);

        // Version 0 and 1 data has no rate field, so the default is restored explicitly instead of
        // keeping a value left over from an earlier read into the same instance.
        if (aVersion <= 1)
            m_USD_CurrencyRate = 1.0d;

        // The rate sits between the base block and the Winter block, so its position in the stream
        // must not move.
        if(aVersion >= 2)
            SerializerValue<double>.Read(aBinReader, out m_USD_CurrencyRate);

        // Version 3 appended the Winter flags for iOS, Android and Steam only.
        if (aVersion >= 3)
        {
            SerializerValue<bool>.Read(aBinReader, out m_IOS_Buy_Winter);
            SerializerValue<bool>.Read(aBinReader, out m_Android_Buy_Winter);
            SerializerValue<bool>.Read(aBinReader, out m_Steam_Buy_WinterNGingerbread);
        }

        // Version 4 appended all six Epic Store flags.
        if (aVersion >= 4)
        {
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_Abbot);
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_River);
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_InnsNCath);
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_TradersNBuilders);
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_PrincessNDragon);
            SerializerValue<bool>.Read(aBinReader, out m_EpicStore_Buy_WinterNGingerbread);
        }

        // Version 5 appended all six GOG flags.
        if (aVersion >= 5)
        {
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_Abbot);
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_River);
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_InnsNCath);
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_TradersNBuilders);
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_PrincessNDragon);
            SerializerValue<bool>.Read(aBinReader, out m_GogStore_Buy_WinterNGingerbread);
        }

        // Returns the same instance, so callers may either use the result or keep their own
        // reference.
        return this;
    }

    /// <summary>
    /// Writes every field without version checks, which gives exactly the version 5 layout that
    /// ReadBinary expects when passed CurVersion. Any reordering here must be mirrored in
    /// ReadBinary.
    /// </summary>
    public void WriteBinary(BinaryWriter aBinWriter)
    {
        // Uses the same interleaved iOS/Android order as the base block read.
        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_Abbot);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_Abbot);

        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_River);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_River);

        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_InnsNCath);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_InnsNCath);

        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_TradersNBuilders);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_TradersNBuilders);

        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_PrincessNDrangon);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_PrincessNDrangon);

         SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_Abbot);
         SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_River);
         SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_InnsNCath);
         SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_TradersNBuilders);
         SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_PrincessNDragon);

        // Written unconditionally because the current layout always includes it.
        SerializerValue<double>.Write(aBinWriter, m_USD_CurrencyRate);

        // Three Winter flags, one each for iOS, Android and Steam, in the order the version 3 read
        // expects.
        SerializerValue<bool>.Write(aBinWriter, m_IOS_Buy_Winter);
        SerializerValue<bool>.Write(aBinWriter, m_Android_Buy_Winter);
        SerializerValue<bool>.Write(aBinWriter, m_Steam_Buy_WinterNGingerbread);

        // Epic block; together with the GOG block below it, this makes up the twelve bools
        // appended by versions 4 and 5.
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_Abbot);
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_River);
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_InnsNCath);
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_TradersNBuilders);
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_PrincessNDragon);
        SerializerValue<bool>.Write(aBinWriter, m_EpicStore_Buy_WinterNGingerbread);

        // The GOG block comes last in the stream.
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_Abbot);
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_River);
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_InnsNCath);
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_TradersNBuilders);
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_PrincessNDragon);
        SerializerValue<bool>.Write(aBinWriter, m_GogStore_Buy_WinterNGingerbread);
    }

    /// <summary>
    /// Marks one expansion as bought on iOS; it only ever sets a flag to true and never clears one.
    /// </summary>
    private void BuyItemOnIOS(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                m_IOS_Buy_Abbot = true;
                break;
            case EGameVersion.River:
                m_IOS_Buy_River = true;
                break;
            case EGameVersion.InnsAndCathedrals:
                m_IOS_Buy_InnsNCath = true;
                break;
            case EGameVersion.TradersAndBuilders:
                m_IOS_Buy_TradersNBuilders = true;
                break;
            case EGameVersion.PrincessAndDragon:
                m_IOS_Buy_PrincessNDrangon = true;
                break;
            case EGameVersion.Winter:
                m_IOS_Buy_Winter = true;
                break;
            // Values other than the six listed expansions leave every flag unchanged.
            default:
                break;
        }
    }

    /// <summary>
    /// An expansion counts as owned on iOS if DLCAccessManager reports it unlocked or the local
    /// flag is set. The singleton is evaluated first, so its Instance is accessed on every call
    /// with a listed expansion.
    /// </summary>
    private bool IsBuyOnIOS(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                return MonoSingleton<DLCAccessManager>.Instance.IsAbbotUnlocked || m_IOS_Buy_Abbot;
            case EGameVersion.River:
                return MonoSingleton<DLCAccessManager>.Instance.IsRiverUnlocked || m_IOS_Buy_River;
            case EGameVersion.InnsAndCathedrals:
                return MonoSingleton<DLCAccessManager>.Instance.IsInnNCathedralUnlocked || m_IOS_Buy_InnsNCath;
            case EGameVersion.TradersAndBuilders:
                return MonoSingleton<DLCAccessManager>.Instance.IsTradersNBuildersUnlocked || m_IOS_Buy_TradersNBuilders;
            case EGameVersion.PrincessAndDragon:
                return MonoSingleton<DLCAccessManager>.Instance.IsPrincessNDrangonUnlocked || m_IOS_Buy_PrincessNDrangon;
            case EGameVersion.Winter:
                return MonoSingleton<DLCAccessManager>.Instance.IsWinterUnlocked || m_IOS_Buy_Winter;
        }
        // Any other EGameVersion value reports not owned, whatever the flags hold.
        return false;
    }

    /// <summary>
    /// Android variant of BuyItemOnIOS; it has no default case, so unlisted values likewise change
    /// nothing.
    /// </summary>
    private void BuyItemOnAndroid(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                m_Android_Buy_Abbot = true;
                break;
            case EGameVersion.River:
                m_Android_Buy_River = true;
                break;
            case EGameVersion.InnsAndCathedrals:
                m_Android_Buy_InnsNCath = true;
                break;
            case EGameVersion.TradersAndBuilders:
                m_Android_Buy_TradersNBuilders = true;
                break;
            case EGameVersion.PrincessAndDragon:
                m_Android_Buy_PrincessNDrangon = true;
                break;
            case EGameVersion.Winter:
                m_Android_Buy_Winter = true;
                break;
        }
    }

    /// <summary>
    /// Same unlock-or-flag rule as IsBuyOnIOS, checked against the Android flags.
    /// </summary>
    private bool IsBuyOnAndroid(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                return MonoSingleton<DLCAccessManager>.Instance.IsAbbotUnlocked || m_Android_Buy_Abbot;
            case EGameVersion.River:
                return MonoSingleton<DLCAccessManager>.Instance.IsRiverUnlocked || m_Android_Buy_River;
            case EGameVersion.InnsAndCathedrals:
                return MonoSingleton<DLCAccessManager>.Instance.IsInnNCathedralUnlocked || m_Android_Buy_InnsNCath;
            case EGameVersion.TradersAndBuilders:
                return MonoSingleton<DLCAccessManager>.Instance.IsTradersNBuildersUnlocked || m_Android_Buy_TradersNBuilders;
            case EGameVersion.PrincessAndDragon:
                return MonoSingleton<DLCAccessManager>.Instance.IsPrincessNDrangonUnlocked || m_Android_Buy_PrincessNDrangon;
            case EGameVersion.Winter:
                return MonoSingleton<DLCAccessManager>.Instance.IsWinterUnlocked || m_Android_Buy_Winter;
        }
        return false;
    }

    /// <summary>
    /// Steam variant, where EGameVersion.Winter maps to m_Steam_Buy_WinterNGingerbread.
    /// </summary>
    private void BuyItemOnSteam(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                m_Steam_Buy_Abbot = true;
                break;
            case EGameVersion.River:
                m_Steam_Buy_River = true;
                break;
            case EGameVersion.InnsAndCathedrals:
                m_Steam_Buy_InnsNCath = true;
                break;
            case EGameVersion.TradersAndBuilders:
                m_Steam_Buy_TradersNBuilders = true;
                break;
            case EGameVersion.PrincessAndDragon:
                m_Steam_Buy_PrincessNDragon = true;
                break;
            case EGameVersion.Winter:
                m_Steam_Buy_WinterNGingerbread = true;
                break;
        }
    }

    /// <summary>
    /// Same unlock-or-flag rule, checked against the Steam flags.
    /// </summary>
    private bool IsBuyOnSteam(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                return MonoSingleton<DLCAccessManager>.Instance.IsAbbotUnlocked || m_Steam_Buy_Abbot;
            case EGameVersion.River:
                return MonoSingleton<DLCAccessManager>.Instance.IsRiverUnlocked || m_Steam_Buy_River;
            case EGameVersion.InnsAndCathedrals:
                return MonoSingleton<DLCAccessManager>.Instance.IsInnNCathedralUnlocked || m_Steam_Buy_InnsNCath;
            case EGameVersion.TradersAndBuilders:
                return MonoSingleton<DLCAccessManager>.Instance.IsTradersNBuildersUnlocked || m_Steam_Buy_TradersNBuilders;
            case EGameVersion.PrincessAndDragon:
                return MonoSingleton<DLCAccessManager>.Instance.IsPrincessNDrangonUnlocked || m_Steam_Buy_PrincessNDragon;
            case EGameVersion.Winter:
                return MonoSingleton<DLCAccessManager>.Instance.IsWinterUnlocked || m_Steam_Buy_WinterNGingerbread;
        }
        return false;
    }

    /// <summary>
    /// Epic Store variant, where Winter again maps to the WinterNGingerbread flag.
    /// </summary>
    private void BuyItemOnEpicStore(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                m_EpicStore_Buy_Abbot = true;
                break;
            case EGameVersion.River:
                m_EpicStore_Buy_River = true;
                break;
            case EGameVersion.InnsAndCathedrals:
                m_EpicStore_Buy_InnsNCath = true;
                break;
            case EGameVersion.TradersAndBuilders:
                m_EpicStore_Buy_TradersNBuilders = true;
                break;
            case EGameVersion.PrincessAndDragon:
                m_EpicStore_Buy_PrincessNDragon = true;
                break;
            case EGameVersion.Winter:
                m_EpicStore_Buy_WinterNGingerbread = true;
                break;
        }
    }

    /// <summary>
    /// Same unlock-or-flag rule, checked against the Epic Store flags.
    /// </summary>
    private bool IsBuyOnEpicStore(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                return MonoSingleton<DLCAccessManager>.Instance.IsAbbotUnlocked || m_EpicStore_Buy_Abbot;
            case EGameVersion.River:
                return MonoSingleton<DLCAccessManager>.Instance.IsRiverUnlocked || m_EpicStore_Buy_River;
            case EGameVersion.InnsAndCathedrals:
                return MonoSingleton<DLCAccessManager>.Instance.IsInnNCathedralUnlocked || m_EpicStore_Buy_InnsNCath;
            case EGameVersion.TradersAndBuilders:
                return MonoSingleton<DLCAccessManager>.Instance.IsTradersNBuildersUnlocked || m_EpicStore_Buy_TradersNBuilders;
            case EGameVersion.PrincessAndDragon:
                return MonoSingleton<DLCAccessManager>.Instance.IsPrincessNDrangonUnlocked || m_EpicStore_Buy_PrincessNDragon;
            case EGameVersion.Winter:
                return MonoSingleton<DLCAccessManager>.Instance.IsWinterUnlocked || m_EpicStore_Buy_WinterNGingerbread;
        }
        return false;
    }

    /// <summary>
    /// GOG variant, reached through BuyItem. Setting a flag here only changes memory; it persists
    /// across sessions only once WriteBinary runs.
    /// </summary>
    private void BuyItemOnGogStore(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                m_GogStore_Buy_Abbot = true;
                break;
            case EGameVersion.River:
                m_GogStore_Buy_River = true;
                break;
            case EGameVersion.InnsAndCathedrals:
                m_GogStore_Buy_InnsNCath = true;
                break;
            case EGameVersion.TradersAndBuilders:
                m_GogStore_Buy_TradersNBuilders = true;
                break;
            case EGameVersion.PrincessAndDragon:
                m_GogStore_Buy_PrincessNDragon = true;
                break;
            case EGameVersion.Winter:
                m_GogStore_Buy_WinterNGingerbread = true;
                break;
        }
    }

    /// <summary>
    /// Same unlock-or-flag rule, checked against the GOG flags; reached through IsBuy.
    /// </summary>
    private bool IsBuyOnGogStore(EGameVersion aItem)
    {
        switch (aItem)
        {
            case EGameVersion.Abbot:
                return MonoSingleton<DLCAccessManager>.Instance.IsAbbotUnlocked || m_GogStore_Buy_Abbot;
            case EGameVersion.River:
                return MonoSingleton<DLCAccessManager>.Instance.IsRiverUnlocked || m_GogStore_Buy_River;
            case EGameVersion.InnsAndCathedrals:
                return MonoSingleton<DLCAccessManager>.Instance.IsInnNCathedralUnlocked || m_GogStore_Buy_InnsNCath;
            case EGameVersion.TradersAndBuilders:
                return MonoSingleton<DLCAccessManager>.Instance.IsTradersNBuildersUnlocked || m_GogStore_Buy_TradersNBuilders;
            case EGameVersion.PrincessAndDragon:
                return MonoSingleton<DLCAccessManager>.Instance.IsPrincessNDrangonUnlocked || m_GogStore_Buy_PrincessNDragon;
            case EGameVersion.Winter:
                return MonoSingleton<DLCAccessManager>.Instance.IsWinterUnlocked || m_GogStore_Buy_WinterNGingerbread;
        }
        return false;
    }

    /// <summary>
    /// Answers ownership using only the DLCAccessManager state and the GOG flags, so a flag set
    /// through another storefront's method does not affect the result. For example, with
    /// m_Steam_Buy_River true, m_GogStore_Buy_River false and River not unlocked, IsBuy(River)
    /// returns false.
    /// </summary>
    public bool IsBuy(EGameVersion aItem)
    {
        return IsBuyOnGogStore(aItem);
    }

    /// <summary>
    /// Records the purchase in the GOG flags only, which are the flags IsBuy later reads.
    /// </summary>
    public void BuyItem(EGameVersion aItem)
    {
        BuyItemOnGogStore(aItem);
    }
}
