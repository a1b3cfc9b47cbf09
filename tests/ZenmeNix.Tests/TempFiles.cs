using System;
using System.IO;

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
}
