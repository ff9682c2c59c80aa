using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The program started a second time, in a process of its own (the host, with a data folder of
/// its own), driven by the host's commands on its standard input. A first start: its tutorial
/// offer is declined, as GameHost does.
/// </summary>
public sealed class SecondProgram : IDisposable
{
    private readonly Process m_Process;
    private readonly List<string> m_Lines = new List<string>();

    public SecondProgram()
    {
        ProcessStartInfo vStart = new ProcessStartInfo("dotnet", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../Host/bin/Debug/net10.0/Host.dll")))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        vStart.Environment["GAME_DATA_PATH"] = Directory.CreateTempSubdirectory("game-test").FullName;
        m_Process = Process.Start(vStart);
        m_Process.OutputDataReceived += (s, e) => { lock (m_Lines) { if (e.Data != null) m_Lines.Add(e.Data); } };
        m_Process.BeginOutputReadLine();
        Run("click GenericPopup/Btn_Cancel");
        Run("click GenericPopup/Btn_Confirm");
    }

    /// <summary>
    /// Logs in from the main menu's online button once the connectivity check lets it, running
    /// aGame's frames meanwhile, and waits until the game list shows; false if the login popup or
    /// the list never came.
    /// </summary>
    public bool LogIn(GameHost aGame, string aLogin, string aPassword)
    {
        if (!ServerHost.Until(aGame, () => Run("call MainMenuScreen.OnOnlineClick").StartsWith("called") && Screens.Contains("LoginPopup")))
        {
            return false;
        }
        Run("set LoginPopup/Input_UserName " + aLogin);
        Run("set LoginPopup/Input_Password " + aPassword);
        Run("call LoginPopup.OnOkClick");
        return ServerHost.Until(aGame, () => { Run("wait 0.1"); return Screens.StartsWith("screens: GameListScreen"); });
    }

    /// <summary> Runs one command and returns its answer: the line that starts with its verb's past tense, or with the command and a colon (a listing such as taps), or an error. </summary>
    public string Run(string aCommand)
    {
        int vFrom;
        lock (m_Lines)
        {
            vFrom = m_Lines.Count;
        }
        m_Process.StandardInput.WriteLine(aCommand);
        m_Process.StandardInput.WriteLine("screens");
        m_Process.StandardInput.Flush();
        Stopwatch vClock = Stopwatch.StartNew();
        while (vClock.Elapsed.TotalSeconds < 60)
        {
            lock (m_Lines)
            {
                int vScreens = m_Lines.FindIndex(vFrom, l => l.StartsWith("screens: "));
                if (vScreens >= 0)
                {
                    string vAnswer = m_Lines.GetRange(vFrom, vScreens - vFrom).FindLast(l => l.StartsWith("error") || l.Split(' ')[0].EndsWith("ed") || l.StartsWith(aCommand + ": "));
                    Screens = m_Lines[vScreens];
                    return vAnswer ?? string.Empty;
                }
            }
            System.Threading.Thread.Sleep(10);
        }
        throw new TimeoutException(aCommand);
    }

    /// <summary> The screens after the last command. </summary>
    public string Screens { get; private set; }

    public void Dispose()
    {
        if (!m_Process.HasExited)
        {
            m_Process.StandardInput.WriteLine("quit");
            m_Process.StandardInput.Flush();
            if (!m_Process.WaitForExit(10000))
            {
                m_Process.Kill();
            }
        }
        m_Process.Dispose();
    }
}
