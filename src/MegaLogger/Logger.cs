/*
 * Appends timestamped UTF-8 lines to log files, in one of two layouts chosen by Type. In Files
 * mode, a single file named after FileLogName is rolled over to numbered copies when it grows past
 * MaxFileLength. In Dates mode, each day gets a subfolder of MainPath, and a new file named by
 * time of day starts when the day changes or the file reaches the limit; old day folders are then
 * pruned. Instances must come from InitializeFiles or InitializeDates, because Write and
 * AutoDeleteLogs throw until Initialize has run. Writes are serialized by a lock, and file I/O
 * failures during a write are swallowed rather than reported.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MegaLogger
{
    public class Logger
    {
        public string MainPath { get; set; } = "";
        public string FileLogName { get; set; } = "";
        /// <summary>
        /// Compared with FileInfo.Length, so the limit is in bytes.
        /// </summary>
        public long MaxFileLength { get; set; } = 20000000;
        public int AutoDeleteLogsDays { get; set; } = 7;
        /// <summary>
        /// Counts the live file plus its numbered copies; with 3 the files are name.log, name_1.log
        /// and name_2.log.
        /// </summary>
        public int MaxNumberFiles { get; set; } = 3;

        public LoggerType Type { get; set; } = LoggerType.Files;

        public bool IsWriteLog { get; set; } = true;

        /// <summary>
        /// Path of the file being written; Files mode sets it on first write, Dates mode each time
        /// Initialize_Dates starts a file.
        /// </summary>
        private string FileLog = "";
        private bool IsInitialized = false;

        private object WriteLogAsync = new object();
        /// <summary>
        /// Short date of the current dated file; empty until the first Dates write, which therefore
        /// always opens a new file.
        /// </summary>
        private string CurrentDate = "";
        // The name of a day folder, which AutoDeleteLogs also takes as the mark of its own folders.
        private const string DayFolderFormat = "yyyy_MM_dd";

        public static Logger InitializeFiles(string MainPath = "", string FileLogName = "", long MaxFileLength = 20000000, int MaxNumberFiles = 3)
        {
            var Logger = new Logger
            {
                Type = LoggerType.Files,
                MainPath = MainPath,
                FileLogName = FileLogName,
                MaxFileLength = MaxFileLength,
                MaxNumberFiles = MaxNumberFiles
            };

            Logger.Initialize();

            return Logger;
        }
        public static Logger InitializeDates(string MainPath = "", string FileLogName = "", long MaxFileLength = 20000000, int AutoDeleteLogsDays = 7)
        {
            var Logger = new Logger
            {
                Type = LoggerType.Dates,
                MainPath = MainPath,
                FileLogName = FileLogName,
                MaxFileLength = MaxFileLength,
                AutoDeleteLogsDays = AutoDeleteLogsDays
            };

            Logger.Initialize();

            return Logger;
        }

        private void Initialize()
        {
            if (IsInitialized) return;

            try
            {
                // With no MainPath given, logs go beside the executable and take its name,
                // overriding any FileLogName passed in. For example, C:\App\Tool.exe gives folder
                // C:\App and name Tool.
                if (string.IsNullOrEmpty(this.MainPath))
                {
                    var fileName = Process.GetCurrentProcess().MainModule.FileName;
                    MainPath = Path.GetDirectoryName(fileName);
                    FileLogName = Path.GetFileNameWithoutExtension(fileName);
                }

                if (!Directory.Exists(MainPath))
                    Directory.CreateDirectory(MainPath);
            }
            finally
            {
                // Set in finally, so the logger counts as initialized even if creating the folder
                // failed; later writes then fail silently inside their catches.
                IsInitialized = true;
            }
        }

        public void AutoDeleteLogs()
        {
            if (!IsInitialized)
            {
                throw new Exception("To initialize, use the InitializeFiles and InitializeDates methods");
            }

            // Files mode needs no pruning, since MaxNumberFiles already bounds its file count.
            if (Type != LoggerType.Dates) return;

            AutoDeleteLogs_Dates(MainPath);
        }

        public void Information(Exception ex)
        {
            Write(ex);
        }
        public void Information(string text)
        {
            Write(text);
        }
        public void Error(Exception ex)
        {
            Write(ex);
        }
        public void Error(string text)
        {
            Write(text);
        }
        public void Log(Exception ex)
        {
            Write(ex);
        }
        public void Log(string text)
        {
            Write(text);
        }
        public void WriteProcessLog(Exception ex)
        {
            Write(ex);
        }
        public void WriteProcessLog(string text)
        {
            Write(text);
        }
        public void WriteLog(Exception ex)
        {
            Write(ex);
        }
        public void WriteLog(string text)
        {
            Write(text);
        }
        public void Write(Exception ex)
        {
            // Messages are joined outer to inner, followed by the outer exception's stack trace
            // only, for example "Load failed => File not found => at ...".
            var textError = ex.Message;

            for (var innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                textError = textError + " => " + innerException.Message;
            }
            if (ex.StackTrace != null) textError = textError + " => " + ex.StackTrace;

            Write(textError);
        }
        public void Write(string text)
        {
            if (!IsInitialized)
            {
                throw new Exception("To initialize, use the InitializeFiles and InitializeDates methods");
            }
            if (!IsWriteLog) return;

            // One lock covers both rollover and append, so two threads cannot rename the same file
            // or write into a file being moved.
            lock (WriteLogAsync)
            {
                if (Type == LoggerType.Files)
                {
                    WriteFiles(text);
                }
                else if (Type == LoggerType.Dates)
                {
                    WriteDates(text);
                }
            }
        }
        private void WriteFiles(string text)
        {
            try
            {
                CheckLog_Files();

                try
                {
                    // DateTime.Now is formatted with the current culture's default pattern.
                    File.AppendAllText(FileLog, (DateTime.Now + " " + text + Environment.NewLine), System.Text.Encoding.UTF8);
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        private void CheckLog_Files()
        {
            try
            {
                if (string.IsNullOrEmpty(FileLog))
                {
                    FileLog = Path.Combine(MainPath, FileLogName + ".log");
                }

                // When the file does not exist yet, reading Length throws; the catch skips
                // rollover, and the append then creates the file.
                FileInfo fileInfo = new FileInfo(FileLog);
                if (fileInfo.Length > MaxFileLength)
                {
                    MoveFile_Files(FileLog);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Frees slot index by first shifting its occupant up one slot. With 3 files and both
        /// copies present, _2 is deleted, _1 moves to _2, then the live file moves to _1.
        /// </summary>
        private void MoveFile_Files(string fileLog, int index = 1)
        {
            try
            {
                var newFileName = Path.Combine(MainPath, string.Format("{0}_{1}.log", FileLogName, index));
                if (File.Exists(newFileName))
                {
                    // The highest allowed slot is deleted instead of shifted, which caps the
                    // number of copies.
                    if (index > (MaxNumberFiles - 2))
                    {
                        File.Delete(newFileName);
                    }
                    else
                    {
                        MoveFile_Files(newFileName, index + 1);
                    }
                }

                File.Move(fileLog, newFileName);
            }
            catch
            {
            }
        }

        private void WriteDates(string text)
        {
            try
            {
                CheckLog_Dates();

                try
                {
                    File.AppendAllText(FileLog, (DateTime.Now + " " + text + Environment.NewLine), System.Text.Encoding.UTF8);
                }
                catch { }
            }
            catch { }
        }
        private void CheckLog_Dates()
        {
            try
            {
                // A changed short date detects midnight; the first write also lands here, because
                // CurrentDate starts empty.
                if (CurrentDate != DateTime.Now.ToShortDateString())
                {
                    Initialize_Dates();
                    return;
                }

                FileInfo fileInfo = new FileInfo(FileLog);
                // Uses >= where Files mode uses >, so a file exactly at the limit is replaced
                // here.
                if (fileInfo.Length >= MaxFileLength)
                    Initialize_Dates();
            }
            catch { }
        }
        internal void Initialize_Dates()
        {
            try
            {
                //Ensures that the log is created in a new file
                int index = 1;

                var currentFolder = Path.Combine(MainPath, DateTime.Now.ToString(DayFolderFormat));

                try { Directory.CreateDirectory(currentFolder); } catch { }

                // Two files started in the same second collide, so a counter is appended:
                // 14_03_09.log is taken, so the next is 14_03_09_1.log.
                FileLog = Path.Combine(currentFolder, DateTime.Now.ToString("HH_mm_ss") + ".log");
                while (File.Exists(FileLog))
                {
                    FileLog = Path.Combine(currentFolder, DateTime.Now.ToString("HH_mm_ss") + "_" + index.ToString() + ".log");
                    index = index + 1;
                }

                // The day is recorded only after a file name is chosen; if that fails, the next
                // write tries again.
                CurrentDate = DateTime.Now.ToShortDateString();
            }
            finally
            {
                // Pruning runs each time a new dated file starts, even if setting it up failed.
                AutoDeleteLogs();
            }
        }
        /// <summary>
        /// Age is taken from each subfolder's creation day, not from its name; with 7 days, a
        /// folder created 7 or more calendar days ago is deleted with its contents. Only the
        /// subfolders of MainPath named as day folders ("yyyy_MM_dd") are considered, so other
        /// folders beside the logs, such as a program's own data, are kept.
        /// </summary>
        private void AutoDeleteLogs_Dates(string pathLog)
        {
            try
            {
                // A value of 0 turns pruning off.
                if (AutoDeleteLogsDays == 0) return;

                // Both dates are truncated to midnight, so the difference is in whole calendar
                // days.
                var currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                var folders = Directory.GetDirectories(pathLog);
                foreach (var folder in folders)
                {
                    var info = new DirectoryInfo(folder);
                    var folderDate = new DateTime(info.CreationTime.Year, info.CreationTime.Month, info.CreationTime.Day);

                    if ((currentDate - folderDate).TotalDays >= AutoDeleteLogsDays
                        && DateTime.TryParseExact(info.Name, DayFolderFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out _))
                    {
                        // Deletes recursively; an exception here leaves the loop through the outer
                        // catch, so any remaining folders wait for the next call.
                        info.Delete(true);
                    }
                }
            }
            catch { }
        }
    }
}
