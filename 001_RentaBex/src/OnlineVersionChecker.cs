using System;

/// <summary>
/// Tells whether this build is the latest one allowed online. No service publishes newer
/// builds, so the check always succeeds and this build is the latest.
/// </summary>
public class OnlineVersionChecker
{
    /// <param name="callback">(the check succeeded, this build is the latest)</param>
    public void HasLatestVersion(Action<bool, bool> callback)
    {
        if (callback != null)
        {
            callback(true, true);
        }
    }
}
