using System;

namespace Common.Logger
{
    /// <summary>
    /// Target of the Logger and SaveInformer facades: one line per message.
    /// </summary>
    public interface ILogger
    {
        void Append(String type, String message);

        void Flush();
    }
}
