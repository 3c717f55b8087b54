/*
 * Appends timestamped, level-tagged lines to a UTF-8 log file in the extension's AppData folder.
 * Each public method builds a prefix of the local time to the millisecond and a padded level tag,
 * then opens the file for appending, writes one line and closes it, so no file handle stays open
 * between calls.
 */
using System;
using System.IO;
using System.Text;

namespace ClutchKeysViewExtension.Infrastructure
{
    public class Logger
    {
        private readonly string dateTimeFormat;
        private readonly string logFilename;

        public Logger()
        {
            dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
            // Resolving the directory also creates it if it is missing.
            logFilename = Path.Combine(Utils.GetExtensionDirectory(), Properties.Resources.LogFileName);

            if (File.Exists(logFilename) == false)
            {
                // The first write creates the file, so this entry marks a new log.
                WriteFormattedLog(LogLevel.DEBUG, logFilename + " is created.");
            }
        }

        public void Debug(string text)
        {
            WriteFormattedLog(LogLevel.DEBUG, text);
        }

        public void Info(string text)
        {
            WriteFormattedLog(LogLevel.INFO, text);
        }

        public void Trace(string text)
        {
            WriteFormattedLog(LogLevel.TRACE, text);
        }

        public void Error(string text)
        {
            WriteFormattedLog(LogLevel.ERROR, text);
        }

        private void WriteFormattedLog(LogLevel level, string text)
        {
            string textFormat;
            switch (level)
            {
                case LogLevel.DEBUG:
                    textFormat = DateTime.Now.ToString(dateTimeFormat) + " [DEBUG]   ";
                    break;
                case LogLevel.INFO:
                    textFormat = DateTime.Now.ToString(dateTimeFormat) + " [INFO]    ";
                    break;
                case LogLevel.TRACE:
                    textFormat = DateTime.Now.ToString(dateTimeFormat) + " [TRACE]   ";
                    break;
                case LogLevel.ERROR:
                    textFormat = DateTime.Now.ToString(dateTimeFormat) + " [ERROR]   ";
                    break;
                default:
                    textFormat = "";
                    break;
            }

            // The prefix is non-empty for every defined level, so even a null or empty text still
            // produces a line that holds only the prefix.
            WriteLine(textFormat + text);
        }

        private void WriteLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Opening in append mode creates the file when it is absent and adds to the end
            // otherwise.
            using (StreamWriter writer = new StreamWriter(logFilename, true, Encoding.UTF8))
            {
                writer.WriteLine(text);
            }
        }

        private enum LogLevel
        {
            DEBUG,
            INFO,
            TRACE,
            ERROR
        }
    }
}
