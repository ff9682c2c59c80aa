// Stand-in for the analytics SDK's client: no analytics service here, it keeps the user id and sends nothing.
public class Amplitude
{
    static Amplitude s_Instance;

    public static Amplitude Instance
    {
        get { return s_Instance ?? (s_Instance = new Amplitude()); }
    }

    public string UserId { get; private set; }

    public void SetaUserId(string aUserId)
    {
        UserId = aUserId;
    }
}
