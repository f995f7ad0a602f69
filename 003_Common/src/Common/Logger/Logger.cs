/*
 * Static logging facade that forwards to a replaceable ILogger, by default a FileLogger writing
 * AppName.log in an AppName folder under the common application data folder. One static lock
 * guards Current and also wraps each forwarded Append and Flush, so calls from all threads reach
 * the logger one at a time. Exceptions are written with type Error, and a ReplicationException
 * gets a header with its operation name and entity info.
 */
using System;

namespace Common.Logger
{
    public class Logger
    {
        public const string Information = "Info";
        public const string Warning = "Warning";
        public const string Error = "Error";
        private static readonly object monitor = new Object();
        private static ILogger current = null;

        public static ILogger Current
        {
            get
            {
                lock (monitor)
                {
                    return current;
                }
            }
            set
            {
                lock (monitor)
                {
                    current = value;
                }
            }
        }

        /// <summary>
        /// Reads SystemVariables.AppName when Logger is first used, so an AppName change made
        /// afterwards does not move this file.
        /// </summary>
        static Logger()
        {
            Current = new FileLogger(
                System.IO.Path.Combine(
                    System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        SystemVariables.AppName
                                          ),
                                       SystemVariables.AppName + ".log"
                                      )
                                );
        }

        public static void Append(Exception error)
        {
            if (error == null)
            {
                // A null argument throws rather than being logged.
                throw new ArgumentNullException("error");
            }
            Append(Error, GetErrorText(error));
        }

        public static void Append(String message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            Append(Information, message);
        }

        public static void Append(String type, String message)
        {
            // Current is read once per call; setting it to null turns logging off silently.
            var logger = Current;

            if (logger == null)
            {
                return;
            }

            lock (monitor)
            {
                logger.Append(type, message);
            }
        }

        public static void Flush()
        {
            var logger = Current;
            if (logger == null)
            {
                return;
            }
            lock (monitor)
            {
                logger.Flush();
            }
        }

        private static string GetErrorText(Exception error)
        {
            var repEx = error as ReplicationException;
            if (repEx != null)
            {
                // A null or empty EntityInfo prints as No Info, and the full exception text
                // follows the header.
                return
                    string.Format(
                        "REPLICATION:\n\tMETHOD: {0}\n\tENTITY INFO: {1}\n{2}",
                        repEx.OpName,
                        string.IsNullOrEmpty(repEx.EntityInfo) ? "No Info" : repEx.EntityInfo,
                        error
                        );
            }
            return error.ToString();
        }
    }
}
