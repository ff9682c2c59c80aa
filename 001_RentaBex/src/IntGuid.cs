
/// <summary>
/// Hands out increasing int ids (region ids) for one game; Reset starts again at 0.
/// </summary>
public static class IntGuid
{
    private static int s_Last = -1;

    public static int GetNew()
    {
        return System.Threading.Interlocked.Increment(ref s_Last);
    }

    public static void Reset()
    {
        System.Threading.Interlocked.Exchange(ref s_Last, -1);
    }
}
