/*
 * Writes timestamped log lines to a log.txt file in a given directory, keeping only entries at or
 * above a configured level, and archives that file when the logger is closed. The constructor
 * creates the directory if needed, starts a fresh log and writes a start entry. Each later entry
 * opens the file, appends one line and closes it again, so no file handle is held between calls.
 * Close compresses the current log into a logs subfolder under a timestamped name, then deletes
 * every file in that folder created more than seven days earlier.
 */
using System;
using System.Reflection;
using System.IO;
using LorleRen.MiriRex.MvInterface;

using ICSharpCode.SharpZipLib.Zip;



namespace LorleRen.MiriRex.Core.Config
{
    public class Logger : ILogger
    {
        private string fileName;
        private string filePath;
        private LogLevel logLevel;


        public Logger(LogLevel level, string filePath)
        {
            logLevel = level;
            // The path is joined with a backslash, so the log always lands at filePath\log.txt.
            fileName = filePath + "\\log.txt";
            this.filePath = filePath;
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // File.CreateText overwrites an existing log.txt, so each new Logger starts an empty
            // log.
            StreamWriter file = File.CreateText(fileName);
            WriteEntryToFile(file, string.Format("Logger started at {0}",DateTime.Now.ToUniversalTime().ToLongTimeString()));
            WriteEntryToFile(file, Assembly.GetExecutingAssembly().FullName);
            file.Close();
        }

        private void WriteEntryToFile(StreamWriter writer, string message)
        {
            writer.Write(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss    "));
            writer.WriteLine(message);
        }

        #region ILogger Members

        public void Add(string message, LogLevel level)
        {
            // Filtering compares the LogLevel values by their enum order, so an entry is written
            // when its level ranks equal to or above the configured one.
            if (level >= logLevel)
            {
                WriteToFile( message);
            }
        }

        /// <summary>
        /// Opening and closing the file for every entry lets the log be read or zipped between
        /// calls.
        /// </summary>
        private void WriteToFile(string message)
        {
            StreamWriter file = File.AppendText(fileName);
            WriteEntryToFile(file,  message);
            file.Close();
        }

        public void Add(Exception exception, LogLevel level)
        {
            if (level >= logLevel)
            {
                // Only the innermost exception's message and stack trace are written; the outer
                // exceptions' messages are dropped.
                if (exception.InnerException != null)
                {
                    Add(exception.InnerException, level);
                }
                else
                {
                    WriteToFile( exception.Message);
                    WriteToFile(exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Unlike Add, this ignores the level filter and writes only the innermost message, without
        /// a stack trace.
        /// </summary>
        public void AddException(Exception exception)
        {
            if (exception.InnerException != null)
            {
                AddException(exception.InnerException);
            }
            else
            {
                WriteToFile(exception.Message);
            }
        }

        public void AddInfo(string message)
        {
            Add(message, LogLevel.Medium);
        }

        public void Close()
        {
            if (!Directory.Exists(filePath + "\\logs"))
            {
                Directory.CreateDirectory(filePath + "\\logs");
            }
            // The name is log_ followed by year_month_day_hour_minute_second, so two closes within
            // the same second resolve to the same archive, and File.Create replaces it.
            string zipFile = filePath + "\\logs\\log_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".zip" ;
            using (ZipOutputStream  zipStream = new ZipOutputStream(File.Create(zipFile)))
            {
                
                zipStream.SetLevel(9);
                byte[] buffer = new byte[4096];


                ZipEntry entry = new ZipEntry(Path.GetFileName(fileName));
                entry.DateTime = DateTime.Now;
                zipStream.PutNextEntry(entry);
                using (FileStream fs = File.OpenRead(fileName))
                {
                    int sourceBytes;
                    do
                    {
                        // The file is copied in 4096-byte chunks; the last Read returns 0, writing
                        // zero bytes adds nothing, and the loop then stops.
                        sourceBytes = fs.Read(buffer, 0, buffer.Length);
                        zipStream.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                }
                zipStream.Finish();
                zipStream.Close();
            }
            string[] files = Directory.GetFiles(filePath + "\\logs");
            foreach (string item in files)
            {
                FileInfo info = new FileInfo(item);
                // The age test uses each file's creation time, so an archive made eight days ago
                // is removed while today's archive is kept.
                if (info.CreationTime.AddDays(7) < DateTime.Now )
                {
                    File.Delete(item);
                }
            }
        }

        #endregion
    }
}
