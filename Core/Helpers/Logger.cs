/*
 * Writes log lines to AppSettings.LogFilePath, one locked append per message. Info, Error and
 * Exception always write; Debug writes only with detailed logging or the DebugLog argument. Error
 * appends the caller's file name, line and member, which the compiler fills in through the caller
 * info attributes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// Appends timestamped lines to AppSettings.LogFilePath. Debug lines only with detailed logging or /DebugLog.
    /// </summary>
    public class Logger
    {
        #region singleton
        /// <summary>
        /// Lazy builds the single instance thread-safely on the first read of Instance.
        /// </summary>
        private static readonly Lazy<Logger> _instance = new Lazy<Logger>(() => new Logger());
        public static Logger Instance { get { return _instance.Value; } }
        private Logger() { }
        #endregion

        /// <summary>
        /// Serializes appends within this process, so lines written from different threads do not
        /// interleave.
        /// </summary>
        private readonly object _lockObject = new object();

        public void Debug(string message)
        {
            if (AppSettings.UseDetailedLogging || Globals.CommandLineArgs.DebugLog)
            {
                Write("DEBUG", message);
            }
        }

        public void Debug(string message, string context)
        {
            Debug(context + ": " + message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Write("ERROR", message + " (" + Path.GetFileName(file) + ":" + line + " " + member + ")");
        }

        public void Exception(Exception exception, string context = "", bool isCrash = false, bool withStackTrace = false)
        {
            // For example, isCrash with context "Main" gives "CRASH Main IOException: " followed
            // by the message.
            string text = (isCrash ? "CRASH " : "") + context + " " + exception.GetType().Name + ": " + exception.Message;
            if (withStackTrace)
            {
                text += Environment.NewLine + exception.StackTrace;
            }
            Write("EXCEPTION", text);
        }

        private void Write(string level, string message)
        {
            try
            {
                lock (_lockObject)
                {
                    // Each line is the local time with milliseconds, the level in brackets and the
                    // message. A failure such as a missing folder is swallowed below.
                    File.AppendAllText(AppSettings.LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch (System.Exception)
            {
                // logging must never break the caller
            }
        }
    }
}
