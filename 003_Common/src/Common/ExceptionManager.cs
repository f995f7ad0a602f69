/*
 * Reports exceptions centrally by logging them through Common.Logger.Logger and passing them to a
 * replaceable publisher callback; the default publisher shows a MessageManager warning for
 * NoteException and an error for anything else. Invoke runs a delegate under a wait cursor, routes
 * any exception through Publish and returns whether the call succeeded. TargetInvocationException
 * layers are removed before an error is classified or shown, and failures inside the logger or
 * publisher are swallowed.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    public class ExceptionManager
    {
        /// <summary>
        /// Guards currentPublisher, which any thread may replace.
        /// </summary>
        private static readonly object monitor = new Object();
        private static ExceptionPublishCallback currentPublisher;

        static ExceptionManager()
        {
            SetPublisher(DefaultPublish);
        }

        public static void SetPublisher(ExceptionPublishCallback publisher)
        {
            if (publisher == null)
            {
                throw new ArgumentNullException("publisher");
            }
            lock (monitor)
            {
                ExceptionManager.currentPublisher = publisher;
            }
        }

        public static void Log(Exception ex)
        {
            // A NoteException, even wrapped, is not logged, though Publish still passes it to the
            // publisher.
            if ((ex == null) || (ex is System.Threading.ThreadAbortException) || (GetRealError(ex) is NoteException))
            {
                return;
            }
            try
            {
                Common.Logger.Logger.Append(ex);
            }
            catch
            {
            }
        }

        public static void Log(String message)
        {
            if (String.IsNullOrEmpty(message))
            {
                return;
            }
            try
            {
                Common.Logger.Logger.Append("Info", message);
            }
            catch
            {
                // Ignore logger exceptions
            }
        }

        public static void Info(string infoString)
        {
        }

        public static void Publish(Exception ex)
        {
            if ((ex == null) || (ex is System.Threading.ThreadAbortException))
            {
                return;
            }
            Log(ex);

            // The delegate is copied under the lock and called outside it, so a slow or blocking
            // publisher does not hold the monitor.
            ExceptionPublishCallback publisher = null;
            lock (monitor)
            {
                publisher = currentPublisher;
            }
            try
            {
                publisher(GetRealError(ex));
            }
            catch
            {
                // Ignore publisher exceptions
            }
        }

        public static bool Invoke(ProcedureCallback procedure)
        {
            // The wait cursor is reset in finally whether procedure returns or throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                procedure();
                return true;
            }
            catch (Exception ex)
            {
                Publish(ex);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public static bool Invoke(Delegate procedure, params object[] args)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {                            
                // DynamicInvoke wraps whatever the target throws in TargetInvocationException; the
                // publisher receives the unwrapped error, while Log records the wrapped one.
                // Argument mismatches also end here as a false result.
                procedure.DynamicInvoke(args);
                return true;
            }
            catch (Exception ex)
            {
                Publish(ex);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private static void DefaultPublish(Exception ex)
        {
            if (ex is NoteException)
            {
                MessageManager.Warning(ex.Message);
            }
            else
            {
                MessageManager.Error(ex.Message);
            }
        }

        private static Exception GetRealError(Exception ex)
        {
            Exception error = ex;
            // Peels nested TargetInvocationException layers, stopping at a layer with no
            // InnerException.
            while ((error is System.Reflection.TargetInvocationException) && (error.InnerException != null))
            {
                error = error.InnerException;
            }
            return error;
        }
    }
}
