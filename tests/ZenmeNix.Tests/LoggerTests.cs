/*
 * Tests the MegaLogger file logger in its two setups. One setup writes a single named file that
 * rotates by size. The other writes per-day folders and can delete old ones. Each test builds a
 * logger over the same temporary folder, makes some calls, and then reads the disk to check what
 * was written.
 */
using System;
using System.IO;
using System.Linq;
using MegaLogger;
using Xunit;

namespace ZenmeNix.Tests;

public class LoggerTests
{
    /// <summary>
    /// This is the directory part of a TempFiles path. The tests assume it starts empty, as the
    /// exact file lists and the Empty check at the end of WritingBeforeInitialisingThrows show.
    /// </summary>
    private readonly string _folder = Path.GetDirectoryName(TempFiles.NewPath("log"));

    [Fact]
    public void FilesLoggerWritesEveryCallToItsFile()
    {
        var logger = Logger.InitializeFiles(_folder, "app");

        logger.Write("write");
        logger.Log("log");
        logger.Error("error");
        logger.Information("information");
        logger.WriteLog("write log");
        logger.WriteProcessLog("process");
        // The exception overload is expected to join the outer and inner messages with " => ",
        // outermost first.
        logger.Error(new InvalidOperationException("outer", new Exception("inner", new Exception("innermost"))));
        // With IsWriteLog off, later calls must write nothing, so "not written" is not among the
        // seven expected lines.
        logger.IsWriteLog = false;
        logger.Log("not written");

        // Each expected entry begins with a space because every line carries a prefix before the
        // message, and EndsWith checks only the message part.
        var expected = new[] { " write", " log", " error", " information", " write log", " process", " outer => inner => innermost" };
        var lines = File.ReadAllLines(Path.Combine(_folder, "app.log"));
        // The counts are compared first because Zip stops at the shorter sequence and would hide
        // an extra or missing line.
        Assert.Equal(expected.Length, lines.Length);
        Assert.All(expected.Zip(lines, (end, line) => (end, line)), pair => Assert.EndsWith(pair.end, pair.line));
    }

    [Fact]
    public void RotationKeepsMaxNumberFiles()
    {
        // With a 10-character limit every write overflows and rotates, and MaxNumberFiles 3 keeps
        // app.log plus two numbered files.
        var logger = Logger.InitializeFiles(_folder, "app", MaxFileLength: 10, MaxNumberFiles: 3);

        for (var line = 1; line <= 5; line++)
        {
            logger.Write($"line {line}");
        }

        // Ordering by length and then by name gives app.log, app_1.log, app_2.log whatever order
        // the file system lists them in.
        Assert.Equal(new[] { "app.log", "app_1.log", "app_2.log" }, Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(name => name.Length).ThenBy(name => name));
        Assert.EndsWith("line 5", File.ReadAllText(Path.Combine(_folder, "app.log")).Trim());
        Assert.EndsWith("line 4", File.ReadAllText(Path.Combine(_folder, "app_1.log")).Trim());
        Assert.EndsWith("line 3", File.ReadAllText(Path.Combine(_folder, "app_2.log")).Trim());
    }

    [Fact]
    public void DatesLoggerStartsANewFileInTodaysFolderPastMaxFileLength()
    {
        // Files go under a folder named by today's date in yyyy_MM_dd form. The 15-character limit
        // makes the three writes end up in three files.
        var logger = Logger.InitializeDates(_folder, MaxFileLength: 15);

        logger.Write("first");
        logger.Write("second");
        logger.Write("third");

        var files = Directory.GetFiles(Path.Combine(_folder, DateTime.Now.ToString("yyyy_MM_dd")));
        // Taking the last word of each file and sorting makes the check independent of file names
        // and of the line prefix.
        Assert.Equal(new[] { "first", "second", "third" }, files.Select(file => File.ReadAllText(file).Trim().Split(' ').Last()).OrderBy(text => text));
    }

    [Fact]
    public void AutoDeleteLogsRemovesDayFoldersOlderThanTheDays()
    {
        // Two dated folders sit on either side of a seven-day cutoff. A non-date folder aged 30
        // days must survive the cleanup.
        var old = DayFolder(DateTime.Now.AddDays(-7).ToString("yyyy_MM_dd"), 7);
        var recent = DayFolder(DateTime.Now.AddDays(-6).ToString("yyyy_MM_dd"), 6);
        var programData = DayFolder("data", 30);

        // Neither a files-mode logger nor a dates logger with 0 days is expected to delete
        // anything.
        Logger.InitializeFiles(_folder, "app").AutoDeleteLogs();
        Logger.InitializeDates(_folder, AutoDeleteLogsDays: 0).AutoDeleteLogs();
        Assert.True(Directory.Exists(old));

        Logger.InitializeDates(_folder, AutoDeleteLogsDays: 7).AutoDeleteLogs();
        Assert.False(Directory.Exists(old));
        Assert.True(Directory.Exists(recent));
        Assert.True(Directory.Exists(programData));
    }

    [Fact]
    public void WritingBeforeInitialisingThrows()
    {
        // Setting the properties directly skips both Initialize calls. In that state writes and
        // cleanup must throw and create no files.
        var logger = new Logger { MainPath = _folder, FileLogName = "app" };

        Assert.Throws<Exception>(() => logger.Write("text"));
        Assert.Throws<Exception>(() => logger.AutoDeleteLogs());
        Assert.Empty(Directory.GetFiles(_folder));
    }

    /// <summary>
    /// Both the creation time and the last-write time are backdated, so the cleanup sees the folder
    /// as daysAgo old whichever timestamp it reads.
    /// </summary>
    private string DayFolder(string name, int daysAgo)
    {
        var path = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
        Directory.SetCreationTime(path, DateTime.Now.AddDays(-daysAgo));
        Directory.SetLastWriteTime(path, DateTime.Now.AddDays(-daysAgo));
        return path;
    }
}
