using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ZenmeNix.Tests;

internal static class TempFiles
{
    /// <summary>
    /// A new path in a folder of its own under the temporary folder.
    /// </summary>
    public static string NewPath(string fileName)
    {
        var folder = Path.Combine(Path.GetTempPath(), "zenmenix-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, fileName);
    }

    /// <summary>
    /// A package holding only the given content.xml, as another program might write it.
    /// </summary>
    public static string Package(string fileName, string contentXml)
    {
        var path = NewPath(fileName);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        using var writer = new StreamWriter(archive.CreateEntry("content.xml").Open(), new UTF8Encoding(false));
        writer.Write(contentXml);
        return path;
    }
}
