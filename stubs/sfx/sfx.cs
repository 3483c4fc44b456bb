// Stand-in for the vendor's self-extracting update package. make-package.sh compiles this program
// with mcs and embeds the package's zip as the resource "payload.zip". Run with
// `-y -aoa -o<dir> -p<password>` it unpacks its folder Selbetra.WebterminalV2_<version>/ into
// <dir>, overwriting existing files; the password is not checked.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

public static class Sfx
{
    public static void Main(string[] xArgs)
    {
        string target = xArgs.Where(xArg => xArg.StartsWith("-o")).Select(xArg => xArg.Substring(2)).FirstOrDefault() ?? ".";
        using (ZipArchive archive = new ZipArchive(Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip")))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string path = Path.Combine(target, entry.FullName);
                Directory.CreateDirectory(entry.FullName.EndsWith("/") ? path : Path.GetDirectoryName(path));
                if (!entry.FullName.EndsWith("/")) entry.ExtractToFile(path, true);
            }
        }
    }
}
