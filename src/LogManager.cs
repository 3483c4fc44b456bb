using System;
using System.IO;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    /// <summary>
    /// Diese Klasse schreibt die Protokollzeilen des Updatedienstes in eine Logdatei
    /// im Programmordner.
    /// </summary>
    internal static class LogManager
    {
        private static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selbetra.Webterminal.Updateservice.log");
        private static readonly object LogLock = new object();

        /// <summary>
        /// Protokolliert eine Meldung
        /// </summary>
        /// <param name="xMessage">Meldung</param>
        public static void Logging(string xMessage)
        {
            WriteLine("INFO ", xMessage);
        }

        /// <summary>
        /// Protokolliert eine Fehlermeldung
        /// </summary>
        /// <param name="xMessage">Fehlermeldung</param>
        public static void ErrorLogging(string xMessage)
        {
            WriteLine("ERROR", xMessage);
        }

        private static void WriteLine(string xLevel, string xMessage)
        {
            lock (LogLock)
            {
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {xLevel} {xMessage}{Environment.NewLine}");
            }
        }
    }
}
