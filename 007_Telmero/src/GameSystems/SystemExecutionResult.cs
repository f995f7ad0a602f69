/*
 * Outcome of a game-system call: a success flag and a message. Three shared instances cover common
 * outcomes. Callers such as ExpandImpl compare against them by reference, since equality is not
 * overridden.
 */
using System;

namespace Telmero.GameSystems
{
    [Serializable]
    public class SystemExecutionResult
    {
        public static readonly SystemExecutionResult Success;
        public static readonly SystemExecutionResult DefaultFailure;
        public static readonly SystemExecutionResult AlreadyMaximumLevelFailure;

        static SystemExecutionResult()
        {
            Success = new SystemExecutionResult(string.Empty, true);
            DefaultFailure = new SystemExecutionResult("Unknown execution error.", false);
            AlreadyMaximumLevelFailure = new SystemExecutionResult("Already Maximum", false);
        }

        #region Attributes
        /// <summary>
        /// These initialisers are overwritten by the only constructor.
        /// </summary>
        private bool _successExecution = true;
        private string _message = string.Empty;
        #endregion

        public SystemExecutionResult(string message, bool success)
        {
            _message = message;
            _successExecution = success;
        }

        #region Properties

        public virtual bool SuccessExecution
        {
            get { return _successExecution; }
            // Setters change the object for every holder, so setting one on a shared instance such
            // as Success alters it for all later callers.
            set { _successExecution = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion

    }
}
