using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// Shows messages to the user as message boxes titled with the application's display name.
    /// </summary>
    public static class MessageManager
    {
        public static void Error(string message)
        {
            MessageBox.Show(message, SystemVariables.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Warning(string message)
        {
            MessageBox.Show(message, SystemVariables.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
