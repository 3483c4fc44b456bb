// Stand-in for the vendor's fileserver.exe: `fileserver.exe install|start` appends a line with its
// argument to fileserver.log beside it.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] xArgs)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fileserver.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {string.Join(" ", xArgs)}{Environment.NewLine}");
    }
}
