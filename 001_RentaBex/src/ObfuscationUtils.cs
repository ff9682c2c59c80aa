using System;
using System.Text;

/// <summary>
/// Reversible obfuscation of short strings kept on disk (stored passwords, saved tokens): the
/// UTF-8 bytes are mixed with a key stream chosen by aKeyIndex, then Base64-encoded.
/// DeObfuscateString with the same key index gives the original string back.
/// </summary>
public static class ObfuscationUtils
{
    private const int DEFAULT_KEY_INDEX = 0;

    public static string ObfuscateString(string aValue)
    {
        return ObfuscateString(aValue, DEFAULT_KEY_INDEX);
    }

    public static string ObfuscateString(string aValue, int aKeyIndex)
    {
        if (string.IsNullOrEmpty(aValue))
        {
            return string.Empty;
        }

        byte[] bytes = Encoding.UTF8.GetBytes(aValue);
        Mix(bytes, aKeyIndex);
        return Convert.ToBase64String(bytes);
    }

    public static string DeObfuscateString(string aValue)
    {
        return DeObfuscateString(aValue, DEFAULT_KEY_INDEX);
    }

    public static string DeObfuscateString(string aValue, int aKeyIndex)
    {
        if (string.IsNullOrEmpty(aValue))
        {
            return string.Empty;
        }

        byte[] bytes = Convert.FromBase64String(aValue);
        Mix(bytes, aKeyIndex);
        return Encoding.UTF8.GetString(bytes);
    }

    private static void Mix(byte[] aBytes, int aKeyIndex)
    {
        uint state = 2166136261u ^ (uint)aKeyIndex;
        for (int i = 0; i < aBytes.Length; i++)
        {
            state = state * 1664525u + 1013904223u;
            aBytes[i] ^= (byte)(state >> 24);
        }
    }
}
