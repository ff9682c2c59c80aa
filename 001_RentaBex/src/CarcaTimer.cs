using System.Diagnostics;

/// <summary>
/// Measures the real time between two Update calls, in milliseconds (used to run player clocks).
/// </summary>
public class CarcaTimer
{
    private readonly Stopwatch m_Stopwatch = new Stopwatch();
    private long m_LastUpdate;
    private double m_LastDelta;

    public bool IsRunning
    {
        get { return m_Stopwatch.IsRunning; }
    }

    public void Start()
    {
        m_Stopwatch.Reset();
        m_Stopwatch.Start();
        m_LastUpdate = 0;
        m_LastDelta = 0;
    }

    public void Stop()
    {
        m_Stopwatch.Stop();
    }

    public void Update()
    {
        long vNow = m_Stopwatch.ElapsedMilliseconds;
        m_LastDelta = vNow - m_LastUpdate;
        m_LastUpdate = vNow;
    }

    /// <summary>
    /// Milliseconds between the last two Update calls.
    /// </summary>
    public double GetTime()
    {
        return m_LastDelta;
    }
}
