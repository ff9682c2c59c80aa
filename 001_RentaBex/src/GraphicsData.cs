
/// <summary>
/// Graphics settings values (DataSettings.m_Quality holds one of the Quality levels).
/// </summary>
public static class GraphicsData
{
    public static class Quality
    {
        public const int LOW = 0;
        public const int MEDIUM = 1;
        public const int HIGH = 2;
    }
}
