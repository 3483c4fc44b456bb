using System;
using System.Configuration;
using System.IO;
using Selbetra.Webterminal.Updateservice.Manager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selbetra.Webterminal.Updateservice.Tests
{
    /// <summary>
    /// Gemeinsame Umgebung der Tests: Programmordner, Log, appSettings und der einmal
    /// gestartete Update-Server-Stand-in.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selbetra.Webterminal.Updateservice.log");
        public static readonly string BuildsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Builds");
        public static readonly string IisWebPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", "iis");
        public static readonly string UdfPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", "udf");
        public static readonly string ServerRoot = NewFolder("server");

        static TestEnvironment()
        {
            // Mono liest die appSettings nur einmal ein und, sobald System.Web geladen ist, aus
            // Web.config: die Testordner werden vor dem ersten Lesen in beide Dateien geschrieben.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["iiswebpath"].Value = IisWebPath;
            config.AppSettings.Settings["fileLocationClientUDF"].Value = UdfPath;
            config.Save();
            File.Copy(config.FilePath, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.config"), true);
            UpdateServer.Program.Start(new Uri(ConfigurationManager.AppSettings["appsurl"]).Port, ServerRoot);
        }

        /// <summary>
        /// Legt einen leeren Ordner unter testdata/ im Programmordner an.
        /// </summary>
        public static string NewFolder(string xName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", xName);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Schreibt eine Datei unter den Ordner, samt fehlender Unterordner.
        /// </summary>
        public static void WriteFile(string xFolder, string xRelativePath, string xContent)
        {
            string path = Path.Combine(xFolder, xRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xContent);
        }

        /// <summary>
        /// Kunde K1 auf Stable mit 5.3.0.2, entfernt liegt 5.3.1.0 bereit; iiswebpath und
        /// Builds sind leer.
        /// </summary>
        public static string PrepareStableCustomer()
        {
            if (Directory.Exists(BuildsPath)) Directory.Delete(BuildsPath, true);
            WriteFile(ServerRoot, "customers.json", "{\"K1\":{\"Software\":{\"Stable\":\"5.3.0.2\",\"Beta\":\"5.4.2.1\"}}}");
            WriteFile(ServerRoot, "webterminal/v2/5.3/Selbetra.Webterminal.Versioninfo.json", Versioninfo("5.3.1.0"));
            return NewFolder("iis");
        }

        /// <summary>
        /// Stellt die Datei als Paket 5.3.1.0 auf dem Update-Server bereit.
        /// </summary>
        public static void ServePackage(string xPackageFile)
        {
            string path = Path.Combine(ServerRoot, "webterminalv2", "5.3", "Selbetra.WebterminalV2_5.3.1.0.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(xPackageFile, path, true);
        }

        public static string Versioninfo(string xVersion)
        {
            return "{\"Product\":\"Selbetra.WebterminalV2\",\"Version\":\"" + xVersion + "\",\"Releasedate\":\"2026-12-01T00:00:00\"}";
        }

        public static WebterminalUpdateManager CreateManager(string xInterneKundenId, string xVersion)
        {
            return new WebterminalUpdateManager("db01", "selbetra", "sa", "geheim", "12", "admin", "pw", @"C:\Selbetra", xInterneKundenId, "8082", xVersion,
                                                "fs01", @"\\fs01\files", "mde", @"C:\Translation", null, "dav", "davpw");
        }
    }
}
