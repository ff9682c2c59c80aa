
/// <summary>
/// Flag tests on a raw section mask (bit n = ETileSectionType n).
/// </summary>
public static class MaskFlagExtensions
{
    public static bool HasFlag(this int aMask, ETileSectionType aType)
    {
        return MaskFlag.HasFlag(aMask, (int)aType);
    }
}
