/*
 * Writes the online plugin's log lines to the Unity console. Each public method passes its
 * severity to Log, which drops the call when it is below the static LogLevel. Otherwise it builds
 * "[module] message key=value ..." and sends Error and Fatal to LogError, Warning to LogWarning
 * and the rest to Log.
 */
using System.Collections;
using System.Text;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Log of the online plugin: one line per call, with the module name and the given parameters,
    /// written only at or above LogLevel.
    /// </summary>
    public static class AsmoLogger
    {
        public enum Severity
        {
            Debug,
            Info,
            Warning,
            Error,
            Fatal,
        }

        /// <summary>
        /// Shared by every caller; with the default Info, Debug calls write nothing.
        /// </summary>
        public static Severity LogLevel = Severity.Info;

        public static void Debug(string module, string message, Hashtable parameters = null)
        {
            Log(Severity.Debug, module, message, parameters);
        }

        public static void Info(string module, string message, Hashtable parameters = null)
        {
            Log(Severity.Info, module, message, parameters);
        }

        public static void Warning(string module, string message, Hashtable parameters = null)
        {
            Log(Severity.Warning, module, message, parameters);
        }

        public static void Error(string module, string message, Hashtable parameters = null)
        {
            Log(Severity.Error, module, message, parameters);
        }

        public static void Fatal(string module, string message, Hashtable parameters = null)
        {
            Log(Severity.Fatal, module, message, parameters);
        }

        private static void Log(Severity severity, string module, string message, Hashtable parameters)
        {
            // Enum comparison follows declaration order, Debug lowest and Fatal highest.
            if (severity < LogLevel)
            {
                return;
            }

            StringBuilder line = new StringBuilder();
            // A null module or message appends nothing, giving "[] " or a line with no message
            // text.
            line.Append('[').Append(module).Append("] ").Append(message);
            if (parameters != null)
            {
                // Hashtable enumeration does not follow insertion order, so the pairs may appear
                // in any order; a null value prints as nothing after '='.
                foreach (DictionaryEntry entry in parameters)
                {
                    line.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
                }
            }

            if (severity >= Severity.Error)
            {
                UnityEngine.Debug.LogError(line.ToString());
            }
            else if (severity == Severity.Warning)
            {
                UnityEngine.Debug.LogWarning(line.ToString());
            }
            else
            {
                UnityEngine.Debug.Log(line.ToString());
            }
        }
    }
}
