using System.Diagnostics;
using System.IO;

namespace Welnovel.Services
{
    public static class LogService
    {
        private static readonly string LogFilePath;

        static LogService()
        {
            // Write to %LOCALAPPDATA%\Welnovel\app.log
            string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Welnovel");
            // This runs once per process, so the folder is created at most once.
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            LogFilePath = Path.Combine(folder, "app.log");
        }

        /// <summary>
        /// Writes a timestamped log line – safe, never throws.
        /// Falls back to the Debug window if the file cannot be written.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                // Local time with milliseconds, e.g. "[yyyy-MM-dd HH:mm:ss.fff] message".
                string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string line = $"[{timestamp}] {message}";

                // This creates the file if it is absent and opens and closes it on every call.
                // Writes from two threads at once can collide and fall to the catch.
                File.AppendAllText(LogFilePath, line + System.Environment.NewLine);
            }
            catch
            {
                // If log fails, don't crash the app
                Debug.WriteLine("Failed to write log: " + message);
            }
        }
    }
}
