using UnityEngine;

namespace Allalor.Igloo
{
    /// <summary>
    /// ILogger that writes to the engine console.
    /// </summary>
    public class LoggerUnity : ILogger
    {
        public void Log(string aMessage)
        {
            Debug.Log(aMessage);
        }

        public void Warn(string aMessage)
        {
            Debug.LogWarning(aMessage);
        }

        public void Error(string aMessage)
        {
            Debug.LogError(aMessage);
        }
    }
}
