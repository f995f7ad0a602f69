/*
 * Appends one formatted line per call to a text file, with writes serialized by a per-instance
 * lock. Before each write the file is emptied once it reaches FileLimit kilobytes, or its
 * directory is created when the file does not exist. The writer is opened and disposed inside each
 * call, so nothing stays buffered.
 */
using System;
using System.IO;
using System.Xml;

namespace Common.Logger
{
    public class FileLogger : ILogger
    {
        private readonly String fileName;
        private readonly object monitor = new Object();
        /// <summary>
        /// In kilobytes; the default 1024 means the file is emptied once it reaches 1,048,576
        /// bytes.
        /// </summary>
        private int fileLimit = 1024;

        public FileLogger(String fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            this.fileName = fileName;
        }

        public String FileName
        {
            get
            {
                return fileName;
            }
        }

        public int FileLimit
        {
            get
            {
                return fileLimit;
            }
            set
            {
                fileLimit = value;
            }
        }

        public virtual void Append(String type, String message)
        {
            if (type == null)
            {
                type = String.Empty;
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            String log = String.Format("[{0} {1}] - [{2}] - [{3}] - {4}",
                                       SystemVariables.AppName, SystemVariables.AppVersion,
                                       XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind),
                                       type, message);
            // An empty file name turns output off after the message has been checked and
            // formatted.
            if (String.IsNullOrEmpty(FileName))
            {
                return;
            }

            lock(monitor)
            {
                if (File.Exists(FileName))
                {
                    var fi = new FileInfo(FileName);
                    // All earlier lines are dropped at once rather than trimmed.
                    if (fi.Length >= FileLimit*1024)
                    {
                        using (fi.Open(FileMode.Truncate))
                        {
                        }
                    }
                }
                else if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }

                using (StreamWriter writer = File.AppendText(FileName))
                {
                    writer.WriteLine(log);
                }
            }            
        }

        public virtual void Flush()
        {
        }
    }
}
