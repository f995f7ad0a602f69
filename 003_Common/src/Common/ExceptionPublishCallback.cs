using System;

namespace Common
{
    /// <summary>
    /// Shows an error to the user; ExceptionManager.SetPublisher installs one.
    /// </summary>
    public delegate void ExceptionPublishCallback(Exception ex);
}
