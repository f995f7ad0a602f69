using System;

namespace Common
{
    /// <summary>
    /// An error meant as a note to the user: shown as a warning and never written to the log.
    /// </summary>
    public class NoteException : Exception
    {
        public NoteException(string message)
            : base(message)
        {
        }
    }
}
