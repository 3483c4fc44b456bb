// Stand-in for the vendor's fileserver.exe: `fileserver.exe install|start` appends a line with its
// argument to fileserver.log beside it.
using System;
using System.IO;
using System.Threading;

public static class Program
{
    public static void Main(string[] xArgs)
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fileserver.log");
        // install und start laufen gleichzeitig, und Mono hängt ohne O_APPEND an: eine mit
        // CreateNew angelegte Sperrdatei hält die beiden Zeilen auseinander.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (File.Open(log + ".lock", FileMode.CreateNew)) { }
                break;
            }
            catch (IOException)
            {
                Thread.Sleep(50);
            }
        }
        try
        {
            File.AppendAllText(log, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {string.Join(" ", xArgs)}{Environment.NewLine}");
        }
        finally
        {
            File.Delete(log + ".lock");
        }
    }
}
