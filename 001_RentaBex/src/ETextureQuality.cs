
/// <summary>
/// Texture quality levels, in the order of DataSettings.m_Quality.
/// </summary>
public enum ETextureQuality
{
    Low,
    Medium,
    High,
}
