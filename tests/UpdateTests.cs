using System;
using System.IO;
using Xunit;

namespace Selbetra.Webterminal.Updateservice.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void UpdateRefusesAnUnsignedPackageAndDeletesIt()
        {
            string iisWebPath = TestEnvironment.PrepareStableCustomer();
            TestEnvironment.ServePackage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"));
            var manager = TestEnvironment.CreateManager("K1", "Stable");

            Assert.True(manager.CheckForUpdate());
            Assert.False(manager.Update());
            Assert.Empty(Directory.GetFiles(TestEnvironment.BuildsPath));
            Assert.Empty(Directory.GetFileSystemEntries(iisWebPath));
        }
    }
}
