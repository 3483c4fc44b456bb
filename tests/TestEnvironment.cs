using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selbetra.Webterminal.Updateservice.Tests
{
    /// <summary>
    /// Gemeinsame Umgebung der Tests: Programmordner, Log und appSettings.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selbetra.Webterminal.Updateservice.log");
    }
}
