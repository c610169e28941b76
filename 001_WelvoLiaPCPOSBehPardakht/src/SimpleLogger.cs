/*
 * Writes timestamped lines tagged with a level to log/pcpos.log under the working directory,
 * through one instance created on first access. Nothing is written until SetActive(true) is
 * called; that call creates the folder and rewrites the file, starting it with a "created" line.
 * Each level method passes its tag to WriteFormattedLog, which adds the time and a padded tag.
 * WriteLine then opens, writes and closes the file for each message. The level only chooses the
 * tag, since no level is filtered out.
 */
using System;
using System.Reflection.Emit;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelvoLia.PCPOS.BehPardakht
{
    public class SimpleLogger
    {
        [Flags]
        enum LogLevel
        {
            /// <summary>
            /// The values run from 0 to 5, and each public method passes exactly one of them.
            /// </summary>
            TRACE = 0,
            INFO,
            DEBUG,
            WARNING,
            ERROR,
            FATAL,
        }

        /// <summary>
        /// The pattern gives year-month-day followed by 24-hour time with milliseconds.
        /// </summary>
        string DatetimeFormat;
        bool _active;
        bool _append;
        string logPathName;
        string logFileName;

        //=======================================
        // Singleton instance
        //=======================================
        private static SimpleLogger _instance = null;
        public static SimpleLogger Instance
        {
            get
            {
                // The instance is built on first access with the default constructor, so append is
                // false.
                if (_instance == null)
                {
                    _instance = new SimpleLogger();
                }
                return _instance;
            }
        }

        //=======================================
        // private constructor
        //=======================================
        private SimpleLogger(bool append = false)
        {
            _append = append;
            DatetimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
            // Both paths are fixed from the working directory at construction, so a later change
            // of directory does not move the log.
            logPathName = Path.Combine(Directory.GetCurrentDirectory(), "log");
            logFileName = Path.Combine(logPathName, "pcpos.log");
        }

        /// <summary>
        /// Writes with append false, so any existing pcpos.log is emptied and starts again with the
        /// created line on each activation.
        /// </summary>
        void CreateLogFile()
        {
            string text = this.logFileName + " is created.";
            if (!Directory.Exists(this.logPathName) && logPathName != null)
            {
                Directory.CreateDirectory(logPathName);
            }
            WriteLine($"{DateTime.Now.ToString(DatetimeFormat)} {text}", false);
        }

        //=======================================
        // Method
        //=======================================
        public void SetActive(bool value)
        {
            // Turning logging off only stops further writes; the file is kept as it is.
            _active = value;
            if ( _active )
            {
                CreateLogFile();
            }
        }

        //=======================================
        // Log when level = DEBUG 
        //=======================================
        public void Debug(string text)
        {
            WriteFormattedLog(LogLevel.DEBUG, text);
        }

        //=======================================
        // Log when level = ERROR
        //=======================================
        public void Error(string text)
        {
            WriteFormattedLog(LogLevel.ERROR, text);
        }

        //=======================================
        // Log when level = FATAL
        //=======================================
        public void Fatal(string text)
        {
            WriteFormattedLog(LogLevel.FATAL, text);
        }

        //=======================================
        // Log when level = INFO
        //=======================================
        public void Info(string text)
        {
            WriteFormattedLog(LogLevel.INFO, text);
        }

        //=======================================
        // Log when level = TRACE
        //=======================================
        public void Trace(string text)
        {
            WriteFormattedLog(LogLevel.TRACE, text);
        }

        //=======================================
        // Log when lever = WARNING 
        //=======================================
        public void Warning(string text)
        {
            WriteFormattedLog(LogLevel.WARNING, text);
        }

        //=======================================
        // Write with log mode
        //=======================================
        private void WriteFormattedLog(LogLevel level, string text)
        {
            // While inactive, messages are dropped without error.
            if (_active)
            {
                if (_active)
                {
                    string fomattedText = "";
                    switch (level)
                    {
                        case LogLevel.TRACE:
                            // Every tag is padded to ten characters, for example "[INFO]" plus
                            // four spaces and "[WARNING]" plus one, so message text lines up in a
                            // single column.
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [TRACE]   ";
                            break;
                        case LogLevel.INFO:
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [INFO]    ";
                            break;
                        case LogLevel.DEBUG:
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [DEBUG]   ";
                            break;
                        case LogLevel.WARNING:
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [WARNING] ";
                            break;
                        case LogLevel.ERROR:
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [ERROR]   ";
                            break;
                        case LogLevel.FATAL:
                            fomattedText = $"{DateTime.Now.ToString(DatetimeFormat)} [FATAL]   ";
                            break;
                        default:
                            fomattedText = "";
                            break;
                    }
                    WriteLine($"{fomattedText}{text}");
                }
            }
        }
        //=======================================
        // Write line in file
        //=======================================
        private void WriteLine(string text, bool append = true)
        {
            try
            {
                // The file is opened as UTF-8 for each line and closed right after; any I/O
                // exception, such as a missing folder before activation, reaches the caller.
                using (var writer = new StreamWriter(logFileName, append, Encoding.UTF8))
                {
                    // Empty text still opens the file, and with append false that leaves it empty,
                    // but no line is written.
                    if (text != "")
                    {
                        writer.WriteLine(text);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

    }

}
