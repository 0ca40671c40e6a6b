/*
 * Writes timestamped, level-filtered lines to a UTF-16 text log in a per-user folder, configured
 * once from the registry on first use. Every public entry point funnels into Log(level, message),
 * which runs init lazily, drops messages ranked above the configured level and appends one line
 * per call. init reads Level, MaxFileNumber and MaxFileSize, rotates an oversized log into
 * numbered files and writes a header to a new file. All state is static and shared by every caller
 * in the process.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace B1CRBridge
{
    class Logger
    {
        /// <summary>
        /// Default threshold, replaced by the registry Level value when one parses.
        /// </summary>
        private static LogLevel logLevel = LogLevel.Error;
        /// <summary>
        /// Set after the first init attempt whether or not it succeeded, so configuration and
        /// rotation run at most once per process.
        /// </summary>
        private static bool bInited = false;
        private static string logFileName = "B1CRBridgeLog";
        /// <summary>
        /// Empty until init builds folder plus file name plus .txt; Log appends to this path.
        /// </summary>
        private static string fullFileName = string.Empty;
        /// <summary>
        /// Log file size is limited to avoid of being too large.
        /// If the log file size exceeds the limit, it will be renamed to {name}0.txt, older files are shifted
        /// to the next number and a new log file will be created.
        /// </summary>
        private static UInt32 maxLogFileSize = 1024 * 1024 * 10; // Default Log File Size is 10M
        /// <summary>
        /// This variable indates the maximum number of log files.
        /// When exceeds the number the oldest log file will be deleted.
        /// </summary>
        private static UInt32 maxLogFileNumber = 10; // Default Number is 10

        internal static LogLevel LogLevel
        {
            get
            {
                return logLevel;
            }
        }

        public Logger()
        {
        }

        /// <summary>
        /// Without args the text goes to Log unformatted, so braces in it are written literally;
        /// with args it passes through string.Format, which throws on a malformed format.
        /// </summary>
        internal static void LogError(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                Log(LogLevel.Error, format);
            }
            else
            {
                Log(LogLevel.Error, format, args);
            }
        }

        internal static void LogException(String description, Exception ex)
        {
            LogException(LogLevel.Error, description, ex);
        }

        /// <summary>
        /// Writes one line per exception in the InnerException chain. The outer uses description,
        /// the first inner gets three spaces plus InnerException, and each deeper one three more
        /// spaces, so two nested inners print at three and then six spaces.
        /// </summary>
        internal static void LogException(LogLevel level, String description, Exception ex)
        {
            Exception exception = ex;
            int i = 0;
            while (exception != null)
            {
                Log(level, "Exception:{0}, Type={1}, Msg={2}, CallStack={3}", description == null ? "" : description, exception.GetType(), exception.Message, exception.StackTrace);
                exception = exception.InnerException;
                if (i == 0)
                {
                    description = "   InnerException";
                }
                else
                {
                    description = "   " + description;
                }
                i++;
            }
        }

        internal static void LogInfo(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                Log(LogLevel.Info, format);
            }
            else
            {
                Log(LogLevel.Info, format, args);
            }
        }


        internal static void LogPerf(string message)
        {
            // init returns at once once bInited is set, so the perf file name only takes effect if
            // LogPerf is the first logging call in the process.
            init("B1CRBridgePerf");
            Log(LogLevel.Perf, message);
        }

        private static void init()
        {
            init(logFileName);
        }

        private static void init(string fileName)
        {
            if (bInited)
            {
                return;
            }

            #region Read Configuration From Registry

            try
            {
                // The folder path ends with a backslash so the file name and .txt can be appended
                // directly later.
                fullFileName = System.Environment.GetEnvironmentVariable("USERPROFILE") + @"\local settings\application data\sap\sap business one\log\businessone\";

                //create log directory if it doesn't exist
                if (!System.IO.Directory.Exists(fullFileName))
                {
                    System.IO.Directory.CreateDirectory(fullFileName);
                }

                //set log configuration, such as Level, RotationType 
                Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SAP\SAP Business One\CRBridge\Log");
                // Current-user settings win; the local-machine key is read only when the
                // current-user key is absent.
                if (subKey == null)
                {
                    subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\SAP\SAP Business One\CRBridge\Log");
                }
                if (subKey != null)
                {
                    Object value = null;
                    // Each value has its own try, so a malformed one keeps its default without
                    // discarding the others; Enum.Parse accepts a LogLevel name or number.
                    try
                    {
                        value = subKey.GetValue("Level", null);
                        if (value != null)
                        {
                            logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), value.ToString());
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        value = subKey.GetValue("MaxFileNumber", null);
                        if (value != null)
                        {
                            maxLogFileNumber = Convert.ToUInt32(value);
                        }
                    }
                    catch
                    { }

                    try
                    {
                        value = subKey.GetValue("MaxFileSize", null);
                        if (value != null)
                        {
                            maxLogFileSize = Convert.ToUInt32(value);
                        }
                    }
                    catch
                    { }

                    subKey.Close();
                }

                fullFileName = fullFileName + fileName + ".txt";

                //we need to re-arrage the log file if the file's size exceed the certain size 
                if (System.IO.File.Exists(fullFileName) && new System.IO.FileInfo(fullFileName).Length >= maxLogFileSize)
                {
                    // Drops the trailing .txt to get the stem that numbered files are built from.
                    string namingPrefix = fullFileName.Substring(0, fullFileName.Length - 4);

                    // With the default of 10 files: stem9 is deleted, the loop moves stem8 to
                    // stem9 down to stem0 to stem1, then the current log becomes stem0.
                    if (System.IO.File.Exists(string.Format("{0}{1}.txt", namingPrefix, maxLogFileNumber - 1)))
                    {
                        System.IO.File.Delete(string.Format("{0}{1}.txt", namingPrefix, maxLogFileNumber - 1));
                    }

                    string destFileName = null;
                    for (int i = (int)maxLogFileNumber - 2; i >= 0; i--) // don't touch the log file we are writing
                    {
                        string srcFileName = string.Format("{0}{1}.txt", namingPrefix, i);
                        destFileName = string.Format("{0}{1}.txt", namingPrefix, i + 1);

                        if (System.IO.File.Exists(srcFileName))
                        {
                            System.IO.File.Move(srcFileName, destFileName);
                        }

                        if (System.IO.File.Exists(srcFileName))
                        {
                            System.IO.File.Delete(srcFileName);
                        }
                    }

                    destFileName = string.Format("{0}{1}.txt", namingPrefix, 0);
                    System.IO.File.Move(fullFileName, destFileName);
                    if (System.IO.File.Exists(fullFileName))
                    {
                        System.IO.File.Delete(fullFileName);
                    }
                }

                // A missing file, new or just rotated away, gets the tab-separated header, written
                // as UTF-16 like the appended lines.
                if (!System.IO.File.Exists(fullFileName))
                {
                    System.IO.File.WriteAllText(fullFileName, "Time\t\tLevel\tDescription\r\n", Encoding.Unicode);
                }
            }
            catch
            {
                // Any failure while preparing the folder, rotating or writing the header lands
                // here; init still counts as done and is not retried.
                logLevel = LogLevel.None;
            }
            bInited = true;
            #endregion Read Configuration From Registry
        }

        private static void Log(LogLevel level, string message)
        {
            if (!bInited)
            {
                init();
            }
            // Messages at None or ranked above the configured threshold are discarded.
            if (!bInited || level == LogLevel.None || level > logLevel)
            {
                return;
            }


            DateTime now = DateTime.Now;

            string endOfMsg = "";
            //add \r\n to message if necessary
            if (!message.EndsWith("\n"))
            {
                endOfMsg = "\r\n";
            }

            // Layout is yyyyMMdd, then time with milliseconds padded to four digits, level and
            // message separated by tabs; 9:05:03 plus 42 ms prints as 09:05:03:0042.
            string logData = string.Format("{0:D4}{1:D2}{2:D2} {3:D2}:{4:D2}:{5:D2}:{6:D4}\t{7}\t{8}{9}",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond, level, message, endOfMsg);

            //log the message with the proper format
            System.IO.File.AppendAllText(fullFileName, logData, Encoding.Unicode);
        }

        private static void Log(LogLevel level, string format, params object[] args)
        {
            Log(level, string.Format(format, args));
        }
    }
}
