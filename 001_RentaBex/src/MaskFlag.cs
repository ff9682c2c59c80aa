using System;

/// <summary>
/// A set of bit indices stored in one int: flag n is the bit 1 &lt;&lt; n. The static helpers take a raw
/// mask and a bit index.
/// </summary>
[Serializable]
public class MaskFlag
{
    public int FlagValue;

    public MaskFlag()
    {
    }

    public MaskFlag(int aFlagValue)
    {
        FlagValue = aFlagValue;
    }

    public bool HasFlag(int aFlag)
    {
        return HasFlag(FlagValue, aFlag);
    }

    public bool HasFlag(EGameVersion aFlag)
    {
        return HasFlag(FlagValue, (int)aFlag);
    }

    public bool HasFlag(EMeepleType aFlag)
    {
        return HasFlag(FlagValue, (int)aFlag);
    }

    public bool HasFlag(EGameOption aFlag)
    {
        return HasFlag(FlagValue, (int)aFlag);
    }

    public void AddFlag(int aFlag)
    {
        FlagValue |= 1 << aFlag;
    }

    public void RemoveFlag(int aFlag)
    {
        RemoveFlag(ref FlagValue, aFlag);
    }

    public void ClearAllFlags()
    {
        FlagValue = 0;
    }

    public void CombineFlags(int aFlagValue)
    {
        FlagValue |= aFlagValue;
    }

    public void CombineFlags(MaskFlag aFlag)
    {
        FlagValue |= aFlag.FlagValue;
    }

    public static bool HasFlag(int aMask, int aFlag)
    {
        return aFlag >= 0 && (aMask & (1 << aFlag)) != 0;
    }

    public static bool HasFlag(int aMask, ETileSectionType aFlag)
    {
        return HasFlag(aMask, (int)aFlag);
    }

    /// <summary> True when every bit set in aFlags is also set in aMask. </summary>
    public static bool HasAllFlags(int aMask, int aFlags)
    {
        return (aMask & aFlags) == aFlags;
    }

    public static void RemoveFlag(ref int aMask, int aFlag)
    {
        aMask &= ~(1 << aFlag);
    }

    public override string ToString()
    {
        return FlagValue.ToString();
    }
}
