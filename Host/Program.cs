using System;
using System.IO;

/// <summary>
/// Starts the program as the engine would: loads the first scene, then runs frames and the typed
/// commands, one a line, from the file named on the command line or from standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader vInput = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        HostSession vSession = new HostSession(Console.Out);
        vSession.Boot();
        string vLine;
        while (!vSession.HasQuit && (vLine = vInput.ReadLine()) != null)
        {
            vSession.Execute(vLine);
        }
        return 0;
    }
}
