using Xunit;

namespace Selbetra.Webterminal.Updateservice.Tests
{
    public class UpdateCheckTests
    {
        [Fact]
        public void CheckForUpdateIsTrueWhenNothingIsInstalled()
        {
            TestEnvironment.PrepareStableCustomer();

            // The iiswebpath folder is empty, so no version is installed and the remote version
            // counts as newer.
            Assert.True(TestEnvironment.CreateManager("K1", "Stable").CheckForUpdate());
        }

        [Fact]
        public void CheckForUpdateComparesTheInstalledVersionWithTheRemoteOne()
        {
            string iisWebPath = TestEnvironment.PrepareStableCustomer();
            // Site folders are named Selbetra.WebterminalV2_<tenant>_<version>_<port>, here with
            // tenant 12 and port 8082 as passed by TestEnvironment.CreateManager.
            string versioninfo = "Selbetra.WebterminalV2_12_5.3.1.0_8082/Selbetra.Webterminal.Versioninfo.json";

            TestEnvironment.WriteFile(iisWebPath, versioninfo, TestEnvironment.Versioninfo("5.3.0.12"));
            Assert.True(TestEnvironment.CreateManager("K1", "Stable").CheckForUpdate());

            TestEnvironment.WriteFile(iisWebPath, versioninfo, TestEnvironment.Versioninfo("5.3.1.0"));
            // The installed version equals the remote version, so no update is reported.
            Assert.False(TestEnvironment.CreateManager("K1", "Stable").CheckForUpdate());

            // Ein neuerer Ordner derselben Mandantennummer auf Port 80820 gehört nicht zu Port 8082.
            TestEnvironment.WriteFile(iisWebPath, "Selbetra.WebterminalV2_12_5.3.0.2_80820/Selbetra.Webterminal.Versioninfo.json", TestEnvironment.Versioninfo("5.3.0.2"));
            Assert.False(TestEnvironment.CreateManager("K1", "Stable").CheckForUpdate());
        }

        [Fact]
        public void CheckForUpdateIsFalseForAnUnknownCustomer()
        {
            TestEnvironment.PrepareStableCustomer();

            // K9 is missing from customers.json, so the server answers 404 and the check must
            // return false instead of throwing.
            Assert.False(TestEnvironment.CreateManager("K9", "Stable").CheckForUpdate());
        }

        [Fact]
        public void VersioninfoFolderIsMajorMinorOfTheCustomersChannel()
        {
            TestEnvironment.PrepareStableCustomer();

            Assert.Equal("5.4", TestEnvironment.CreateManager("K1", "Beta").GetCurrentSelbetraVersioninfoJsonFileName());
        }
    }
}
