/*
 * Shows a character's display name and, on a left or middle click, sends a link command for that
 * character from ViewSource. Setting Character stores the object in the name block's Tag, and the
 * click handler reads it back from there.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Telmero.Common.View;
using Telmero.UI.Utilities;
using ContentModel;


namespace Telmero.UI.Views.Information.SkillInformation
{
    /// <summary>
    /// Interaction logic for ClassMemberItem.xaml
    /// </summary>
    public partial class ClassMemberItem : UserControl
    {
        public ClassMemberItem()
        {
            InitializeComponent();
        }
        
        public IView ViewSource { get; set; }

        public Character Character
        {
            get
            {
                return null;
            }
            set
            {
                this._memberName.Text = value.GameDisplayName;
                this._memberName.Tag = value;
            }
        }

        /// <summary>
        /// Right-button presses are swallowed; other presses take the character from the sender's
        /// Tag, so Character must have been set first.
        /// </summary>
        private void _memberName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            else
            {
                Character student = (sender as TextBlock).Tag as Character;
                CommandHelper.SendLinkCommand(this.ViewSource, student);
            }
        }
    }
}
