/*
 * Lets subscribers of TextValidating veto edits to a text box. Typed input is checked before it
 * lands, by validating the text it would produce. Any other change, such as a paste or a change
 * made in code, is checked after the fact and rolled back to the last accepted text and selection.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Telmero.UI.Controls
{
    /// <summary>
    /// Carries the proposed text and a verdict that handlers may set to false. The control creates
    /// it with IsValid true, so with no subscriber every edit is accepted.
    /// </summary>
    public class TextValidatingEventArgs : System.EventArgs
    {
        public TextValidatingEventArgs(string text, bool isValid)
        {
            this.IsValid = isValid;
            this.Text = text;
        }

        public string Text { get; set; }
        public bool IsValid { get; set; }
    }

    public class ValidatedTextBox : TextBox
    {
        /// <summary>
        /// Last text that passed validation, with the selection it had; OnTextChanged restores
        /// these on rejection.
        /// </summary>
        string _oldText;
        int _startSelection;
        int _lengthSelection;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            string newText;
            // Builds the text the input would produce: "abc" with SelectionStart 1,
            // SelectionLength 1 and typed "X" gives "aXc".
            if (SelectionLength > 0)
            {
                newText = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
            }
            else
            {
                newText = Text.Insert(SelectionStart, e.Text);
            }
            TextValidatingEventArgs textValidatingArg =
                new TextValidatingEventArgs(newText, true);

            OnTextValidating(textValidatingArg);

            // Marking the input handled stops it from reaching the text.
            e.Handled = !textValidatingArg.IsValid;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            TextValidatingEventArgs textValidatingArg =
                new TextValidatingEventArgs(Text, true);

            OnTextValidating(textValidatingArg);

            if (!textValidatingArg.IsValid)
            {
                // Assigning Text raises TextChanged again, so this method re-enters and validates
                // the restored text.
                Text = _oldText;
                SelectionStart = _startSelection;
                SelectionLength = _lengthSelection;
            }
            else
            {
                _oldText = Text;
                _startSelection = SelectionStart;
                _lengthSelection = SelectionLength;
            }
        }

        protected virtual void OnTextValidating(TextValidatingEventArgs e)
        {
            if (TextValidating != null)
            {
                TextValidating(this, e);
            }
        }

        public event System.EventHandler<TextValidatingEventArgs> TextValidating;

    }
}
