using System;

namespace Common
{
    /// <summary>
    /// A failed replication of an entity; the loggers put the operation and entity before its text.
    /// </summary>
    public class ReplicationException : Exception
    {
        public ReplicationException(string opName, string entityInfo, Exception innerException)
            : base(opName, innerException)
        {
            OpName = opName;
            EntityInfo = entityInfo;
        }

        public string OpName { get; private set; }

        public string EntityInfo { get; private set; }
    }
}
