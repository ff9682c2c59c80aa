using UnityEngine;

/// <summary>
/// The game's access to the PC store SDK (Galaxy.Api): whether it is up, and the store page of a
/// product. The page address is built from m_StoreProductUrlFormat ("{0}" is the product slug),
/// which comes from the manager's data.
/// </summary>
public class GogGalaxyManager : MonoSingleton<GogGalaxyManager>
{
    [SerializeField]
    private string m_StoreProductUrlFormat;

    private bool m_IsInitialized;

    protected override void Init()
    {
        m_IsInitialized = true;
    }

    /// <summary>
    /// True once the manager is up and the SDK can be queried.
    /// </summary>
    public static bool IsInitialized()
    {
        GogGalaxyManager instance = Instance;
        return instance != null && instance.m_IsInitialized;
    }

    public string StoreProductUrlFormat
    {
        get { return m_StoreProductUrlFormat; }
        set { m_StoreProductUrlFormat = value; }
    }

    /// <summary>
    /// The store page of the product aSlug; empty when no page address is configured.
    /// </summary>
    public string GetStoreProductURL(string aSlug)
    {
        if (string.IsNullOrEmpty(m_StoreProductUrlFormat))
        {
            Debug.LogWarning("GogGalaxyManager::GetStoreProductURL no store address configured");
            return string.Empty;
        }

        return string.Format(m_StoreProductUrlFormat, aSlug);
    }

    protected override void OnDestroy()
    {
        m_IsInitialized = false;
        base.OnDestroy();
    }
}
