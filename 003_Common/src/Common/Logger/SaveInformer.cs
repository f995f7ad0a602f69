/*
 * Second static logging facade with its own lock and ILogger, apart from Logger, so replacing or
 * clearing one leaves the other writing. Its default FileLogger writes to the same AppName folder
 * under common application data that Logger uses. Append and Flush forward to Current under the
 * lock; Append(Exception) writes with type Error and the plain-message overload with Info.
 */
using System;

namespace Common.Logger
{
    /// <summary>
    /// Static logging facade in the same form as Logger, but its default file is the fixed
    /// TelmeroInfo.log.
    /// </summary>
    public class SaveInformer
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

        static SaveInformer()
        {
            // The folder is fixed from AppName when this class is first used; later AppName
            // changes do not move it.
            Current = new FileLogger(
                System.IO.Path.Combine(
                    System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        SystemVariables.AppName
                                          ),
                    "TelmeroInfo.log"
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
            // With a null Current, messages are dropped without error.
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
            // A ReplicationException is formatted with its OpName and EntityInfo, and an empty
            // EntityInfo is shown as No Info.
            var repEx = error as ReplicationException;
            if (repEx != null)
            {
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
