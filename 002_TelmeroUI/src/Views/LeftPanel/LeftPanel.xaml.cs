using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.UI.Views.LeftPanel
{
    /// <summary>
    /// The main screen's left panel: the player's attributes, skills, abilities, spells and items,
    /// one tab each. The main container passes it its commands.
    /// </summary>
    public partial class LeftPanel : UserControl
    {
        public LeftPanel()
        {
            InitializeComponent();
        }

        private IView[] ContentViews
        {
            get { return new IView[] { _attributes, _skills, _abilities, _spells, _items }; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The attributes page is bound to the player here; the other pages read the player
            // when they update.
            _attributes.Initialize(null);
            UpdateAll(null);
        }

        /// <summary>
        /// Refresh (the main container shows a new time) updates every page. Other commands go to
        /// every page, each of which acts only on the commands it knows.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            if (command.CommandKey == CommandEnum.Refresh)
            {
                UpdateAll(source);
                return;
            }
            foreach (IView view in ContentViews)
                view.Process(source, command);
        }

        private void UpdateAll(IView source)
        {
            _attributes.Process(source, new Command(CommandEnum.UpdateView));
            _skills.Update();
            _abilities.Update();
            _spells.Update();
            _items.Update();
        }
    }
}
