using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using Selbetra.Webterminal.Updateservice.Manager;
using Xunit;

namespace Selbetra.Webterminal.Updateservice.Tests
{
    public class UpdateTests
    {
        private static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void UpdateRefusesAnUnsignedPackageAndDeletesIt()
        {
            string iisWebPath = TestEnvironment.PrepareStableCustomer();
            // UpdateServer.exe is offered under the package name, so the download succeeds but the
            // file is not a signed package.
            TestEnvironment.ServePackage(Path.Combine(ProgramFolder, "UpdateServer.exe"));
            WebterminalUpdateManager manager = TestEnvironment.CreateManager("K1", "Stable");

            Assert.True(manager.CheckForUpdate());
            Assert.False(manager.Update());
            // The downloaded file must have been deleted from Builds, and no site folder may have
            // been unpacked.
            Assert.Empty(Directory.GetFiles(TestEnvironment.BuildsPath));
            Assert.Empty(Directory.GetFileSystemEntries(iisWebPath));
        }

        [Fact]
        public void FullPassInstallsTheSignedPackageAsTheProgramJoinsIt()
        {
            string iisWebPath = TestEnvironment.PrepareStableCustomer();
            string newSite = Path.Combine(iisWebPath, "Selbetra.WebterminalV2_12_5.3.1.0_8082");
            string package = Path.Combine(TestEnvironment.NewFolder("package"), "Selbetra.WebterminalV2_5.3.1.0.exe");
            MakePackage(package);
            TestEnvironment.ServePackage(package);
            // Points WINTRUST_CAFILE at codesign.crt in the package folder before the update runs.
            Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(Path.GetDirectoryName(package), "codesign.crt"));

            // These folders belong to another tenant (13) and to another port (80820), so they
            // must survive the cleanup of tenant 12's old sites.
            string[] otherSites = { Path.Combine(iisWebPath, "Selbetra.WebterminalV2_13_5.2.1.0_8082"), Path.Combine(iisWebPath, "Selbetra.WebterminalV2_12_5.2.1.0_80820") };
            Array.ForEach(otherSites, xS => Directory.CreateDirectory(xS));
            for (int i = 1; i <= 8; i++)
            {
                TestEnvironment.WriteFile(iisWebPath, $"Selbetra.WebterminalV2_12_5.2.{i}.0_8082/Selbetra.Webterminal.Versioninfo.json", TestEnvironment.Versioninfo($"5.2.{i}.0"));
            }
            if (Directory.Exists(Path.Combine(ProgramFolder, "HookControllers"))) Directory.Delete(Path.Combine(ProgramFolder, "HookControllers"), true);
            // A hook controller in the program folder, which must appear under api/HookControllers
            // of the new site.
            TestEnvironment.WriteFile(ProgramFolder, "HookControllers/Kunde/KundeHookController.dll", "hook");
            TestEnvironment.NewFolder("udf");
            TestEnvironment.WriteFile(TestEnvironment.UdfPath, "2023a/BRIRITOR.Selbetra.UDF.dll", "neu");
            TestEnvironment.WriteFile(TestEnvironment.UdfPath, "2023b/BRIRITOR.Selbetra.UDF.dll", "alt");
            // Makes 2023b the older UDF folder, so the "neu" DLL from 2023a is the one expected in
            // api/bin.
            Directory.SetLastWriteTimeUtc(Path.Combine(TestEnvironment.UdfPath, "2023b"), DateTime.UtcNow.AddDays(-1));
            // Resets the stub state, so the IIS entries and the fileserver log come only from this
            // update.
            File.Delete(Path.Combine(ProgramFolder, "applicationHost.config"));
            File.Delete(Path.Combine(ProgramFolder, "fileserver.log"));

            // Reads the appSettings that TestEnvironment pointed at the test folders, the same way
            // Main does.
            WebterminalUpdateManager manager = Program.CreateManager();
            Assert.True(manager.CheckForUpdate());
            Assert.True(manager.Update());

            Assert.Equal("hook", File.ReadAllText(Path.Combine(newSite, "api", "HookControllers", "Kunde", "KundeHookController.dll")));
            Assert.Equal("neu", File.ReadAllText(Path.Combine(newSite, "api", "bin", "BRIRITOR.Selbetra.UDF.dll")));
            XElement[] settings = XDocument.Load(Path.Combine(newSite, "api", "Web.config")).Descendants("add").ToArray();
            // The new Web.config must hold 14 add entries, and each one must carry the appSettings
            // value of its key.
            Assert.Equal(14, settings.Length);
            Assert.All(settings, xS => Assert.Equal(ConfigurationManager.AppSettings[(string)xS.Attribute("key")], (string)xS.Attribute("value")));
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = serverManager.Sites.Single(xS => xS.Name == "Selbetra.WebterminalV2_12_8082");
                Assert.Equal(new[] { "/ " + newSite, "/api " + Path.Combine(newSite, "api") }, site.Applications.Select(xA => xA.Path + " " + xA.VirtualDirectories[0].PhysicalPath));
            }
            string[] siteFolders = Directory.GetDirectories(iisWebPath);
            // The new site plus the two foreign folders make three, so eight folders in total
            // means five of the eight old tenant-12 folders remain.
            Assert.Equal(8, siteFolders.Length);
            Assert.Contains(newSite, siteFolders);
            Assert.All(otherSites, xS => Assert.Contains(xS, siteFolders));
            string fileserverLog = Path.Combine(ProgramFolder, "fileserver.log");
            // The fileserver runs outside this process, so the test waits up to 100 × 100 ms,
            // about 10 s, for both of its log lines.
            for (int i = 0; i < 100 && (!File.Exists(fileserverLog) || File.ReadAllLines(fileserverLog).Length < 2); i++)
            {
                Thread.Sleep(100);
            }
            // install and start may finish in either order, so the last word of each line is
            // sorted before the comparison.
            Assert.Equal(new[] { "install", "start" }, File.ReadAllLines(fileserverLog).Select(xL => xL.Split(' ').Last()).OrderBy(xA => xA));
            Assert.False(Program.CreateManager().CheckForUpdate());
        }

        /// <summary>
        /// Baut mit stubs/sfx/make-package.sh ein signiertes Paket 5.3.1.0 aus der Beispielseite.
        /// </summary>
        private static void MakePackage(string xPackage)
        {
            DirectoryInfo repository = new DirectoryInfo(ProgramFolder);
            while (!File.Exists(Path.Combine(repository.FullName, "stubs", "sfx", "make-package.sh"))) repository = repository.Parent;
            string sfx = Path.Combine(repository.FullName, "stubs", "sfx");
            // Passes the sample site folder, the version and the output path to the script; a
            // nonzero exit code fails the test.
            using (Process make = Process.Start(new ProcessStartInfo("bash", $"\"{sfx}/make-package.sh\" \"{sfx}/site\" 5.3.1.0 \"{xPackage}\"") { UseShellExecute = false }))
            {
                make.WaitForExit();
                Assert.Equal(0, make.ExitCode);
            }
        }
    }
}
