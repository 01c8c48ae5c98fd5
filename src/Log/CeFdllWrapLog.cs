/*
 * Appends timestamped lines to one text file in the user's Personal folder. Before each write it
 * drops the oldest line whenever the file is over 128 KB, which keeps the file near that size.
 * Each write method runs the same steps: trim check, open in append mode, write one line, flush
 * and close. No file handle is held between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Custom.CeFdll.CeFdllWrap.Log
{
    static class CeFdllWrapLog
    {
        const string fileName = "WrapLOG.txt";
        const long maxFileSize = 131072; /*128KB*/

        static string GetLogFilePath(string fName)
        {
            return Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                 fileName
                );
        }

        /// <summary>
        /// Removes at most one line per call: a 131100-byte file loses its first line, then the
        /// caller appends one, so the file stays around the limit rather than shrinking far below
        /// it. Each trim reads and rewrites the whole file.
        /// </summary>
        static void DeleteFirstLine(string file, long maxSize)
        {
            if (File.Exists(file))
            {
                FileInfo fInfo = new FileInfo(file);

                if (fInfo.Length > CeFdllWrapLog.maxFileSize)
                {
                    // A file over the limit holds at least one line, so GetRange(1, Count - 1) is
                    // valid; a single-line file becomes empty.
                    List<string> lines = new List<string>(File.ReadAllLines(file));
                    File.WriteAllLines(file, lines.GetRange(1, lines.Count - 1).ToArray());
                }
            }
        }

        internal static void StartSessionLog()
        {
            string sNote = @"****************************************************************************************************";

            CeFdllWrapLog.DeleteFirstLine(
                CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName)
                , CeFdllWrapLog.maxFileSize);

            // FileMode.Append creates the file when it is missing, so the first session needs no
            // setup.
            FileStream fs = new FileStream(CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName), FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(sNote);
            sw.Flush();
            sw.Close();
        }

        internal static void WriteLog(string textMessage)
        {
            // The date and time use the current culture's short date and long time formats.
            string sNote = string.Format("{0} {1} - {2}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToLongTimeString(),
                textMessage
                );

            CeFdllWrapLog.DeleteFirstLine(
                CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName)
                , CeFdllWrapLog.maxFileSize);

            FileStream fs = new FileStream(CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName), FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(sNote);
            sw.Flush();
            sw.Close();
        }

        internal static void WriteLog(Exception exc)
        {
            // Only the exception's full type name and message are logged, not its stack trace.
            string sNote = string.Format("{0} {1} - Exception Type {2}, Exception Message:{3}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToLongTimeString(),
                exc.GetType().FullName,
                exc.Message
                );

            CeFdllWrapLog.DeleteFirstLine(
                CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName)
                , CeFdllWrapLog.maxFileSize);

            FileStream fs = new FileStream(CeFdllWrapLog.GetLogFilePath(CeFdllWrapLog.fileName), FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(sNote);
            sw.Flush();
            sw.Close();
        }
    }
}
