using System;

/// <summary>
/// Position of an enum value among the declared values (in value order).
/// </summary>
public static class EnumExtension
{
    public static int Index<T>(T aValue) where T : struct, IConvertible
    {
        return Array.IndexOf(Enum.GetValues(typeof(T)), aValue);
    }
}
