using System;
using System.Reflection;

/// <summary>
/// Reads an attribute put on an enum value.
/// </summary>
public static class EnumAttributeExtensions
{
    public static T GetAttributeExt<T>(this Enum aValue) where T : Attribute
    {
        FieldInfo vField = aValue.GetType().GetField(aValue.ToString());
        return vField == null ? null : vField.GetCustomAttribute<T>(false);
    }
}
