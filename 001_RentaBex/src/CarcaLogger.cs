using UnityEngine;

/// <summary>
/// The game's log: errors and warnings always, information only with ApplicationManager.useDebugLog.
/// </summary>
public static class CarcaLogger
{
    public static void Log(string aMessage)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log(aMessage);
        }
    }

    public static void LogWarning(string aMessage)
    {
        Debug.LogWarning(aMessage);
    }

    public static void LogError(string aMessage)
    {
        Debug.LogError(aMessage);
    }
}
