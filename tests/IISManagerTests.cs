/*
 * Tests IISManager against the Microsoft.Web.Administration stub. Each test first deletes
 * applicationHost.config, so the stub starts from an empty configuration. The state is then read
 * back through a fresh ServerManager or straight from the XML file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using Selbetra.Webterminal.Updateservice.Manager;
using Xunit;

namespace Selbetra.Webterminal.Updateservice.Tests
{
    public class IISManagerTests
    {
        private static readonly string ApplicationHostConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");

        [Fact]
        public void ChangePhysicalPathCreatesTheTenantSiteThenRepointsIt()
        {
            File.Delete(ApplicationHostConfig);

            // Both calls use tenant 12 and port 8082, so the second call must repoint the existing
            // site instead of adding another one.
            IISManager.ChangePhysicalPath("12", "/srv/iis/erste", "8082");
            IISManager.ChangePhysicalPath("12", "/srv/iis/zweite", "8082");

            using (ServerManager serverManager = new ServerManager())
            {
                Site site = Assert.Single(serverManager.Sites);
                Assert.Equal("Selbetra.WebterminalV2_12_8082", site.Name);
                Assert.Equal(new[] { "/", "/api" }, site.Applications.Select(xA => xA.Path));
                // The /api application points to the api subfolder of the same physical path:
                // /srv/iis/zweite gives /srv/iis/zweite/api.
                Assert.Equal(new[] { "/srv/iis/zweite", Path.Combine("/srv/iis/zweite", "api") }, site.Applications.Select(xA => xA.VirtualDirectories[0].PhysicalPath));
                Assert.All(site.Applications, xA => Assert.Equal("Selbetra.WebterminalV2Pool_12_8082", xA.ApplicationPoolName));
                Assert.Equal("Selbetra.WebterminalV2Pool_12_8082", Assert.Single(serverManager.ApplicationPools).Name);
            }
        }

        [Fact]
        public void StopAndStartChangeTheRecordedStateOfTheSite()
        {
            File.Delete(ApplicationHostConfig);
            using (ServerManager serverManager = new ServerManager())
            {
                // The site is created under the exact name that the stop and start methods look
                // for, and it is committed so that IISManager finds it in the file.
                serverManager.Sites.Add("Selbetra.WebterminalV2", "/srv/iis/site", 80);
                serverManager.CommitChanges();
            }

            IISManager.StopSelbetraWebterminalIis();
            // RecordedState reads the file directly, which works because the stub writes Start and
            // Stop through to applicationHost.config at once.
            Assert.Equal("false", RecordedState());
            IISManager.StartSelbetraWebterminalIis();
            Assert.Equal("true", RecordedState());
        }

        [Fact]
        public void StartWithoutTheSiteLogsAnErrorAndDoesNotThrow()
        {
            File.Delete(ApplicationHostConfig);
            // The log is deleted so that the assertion sees only the lines written by this test.
            File.Delete(TestEnvironment.LogFile);

            // With no site configured, this call must not throw; it must log an error instead.
            IISManager.StartSelbetraWebterminalIis();

            Assert.Contains(File.ReadLines(TestEnvironment.LogFile), xL => xL.Contains("ERROR Seite Selbetra.WebterminalV2 wurde nicht gefunden!"));
        }

        private static string RecordedState()
        {
            // Single fails the test if the file holds anything other than exactly one site.
            return (string)XDocument.Load(ApplicationHostConfig).Descendants("site").Single().Attribute("serverAutoStart");
        }
    }
}
