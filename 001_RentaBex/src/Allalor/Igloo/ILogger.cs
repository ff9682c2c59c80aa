namespace Allalor.Igloo
{
    /// <summary>
    /// Minimal logger used by the tool classes (e.g. CheatManager).
    /// </summary>
    public interface ILogger
    {
        void Log(string aMessage);

        void Warn(string aMessage);

        void Error(string aMessage);
    }
}
