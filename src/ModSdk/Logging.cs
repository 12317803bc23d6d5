/*
 * A small levelled logger that prints through Unity's Debug.Log. A message is shown only when its
 * level is at or above the logger's current level, which can be changed at any time through
 * LogLevel.
 */
namespace soldavex.ModSdk
{
    public class Logging
    {
        private string name;

        public enum LogLevels
        {
            Debug,
            Info
        }

        public LogLevels LogLevel { get; set; }

        public static Logging GetLogger(LogLevels level, string name) => new Logging { LogLevel = level, name = name };

        public void Info(string message) => Write(LogLevels.Info, message);

        public void Debug(string message) => Write(LogLevels.Debug, message);

        private void Write(LogLevels level, string message)
        {
            // Debug sorts below Info, so at level Info debug messages are dropped, while Info
            // messages pass at either level.
            if (level >= LogLevel)
                UnityEngine.Debug.Log($"[{level}] {name}: {message}");
        }
    }
}
