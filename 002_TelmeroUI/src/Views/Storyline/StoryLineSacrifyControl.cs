using System;
using System.Windows;
using System.Windows.Controls;

using Telmero.Storage;
using Telmero.UI.Controls;
using ContentModel;

namespace Telmero.UI.Views.Storyline
{
    /// <summary>
    /// Embedded beside a story passage: lists the player's clique members that can still be
    /// sacrificed for the chosen exit. Sacrifice hands the picked character to OnSucirfyMethod;
    /// Exit calls OnExitMethod.
    /// </summary>
    public class StoryLineSacrifyControl : UserControl
    {
        private readonly System.Windows.Controls.TextBlock _storyName = new System.Windows.Controls.TextBlock();
        private readonly ListBox _characters = new ListBox { DisplayMemberPath = "GameDisplayName" };
        private readonly TransparentButton _sacrifyButton = new TransparentButton { Content = "Sacrifice", IsEnabled = false };
        private readonly TransparentButton _exitButton = new TransparentButton { Content = "Exit" };

        public StoryLineSacrifyControl()
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(_sacrifyButton);
            buttons.Children.Add(_exitButton);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_storyName, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(_storyName);
            panel.Children.Add(buttons);
            panel.Children.Add(_characters);
            Content = panel;

            _characters.SelectionChanged += (sender, e) => _sacrifyButton.IsEnabled = _characters.SelectedItem is Character;
            _sacrifyButton.Click += OnSacrifyClick;
            _exitButton.Click += OnExitClick;
        }

        /// <summary>
        /// Receives the character chosen for the sacrifice.
        /// </summary>
        public Action<Character> OnSucirfyMethod { get; set; }

        public EventHandler OnExitMethod { get; set; }

        /// <summary>
        /// Shows the exit and refills the list with the clique members other than the player who
        /// are not already sacrificed; nothing is selected afterwards.
        /// </summary>
        public void LoadStory(ContentModel.Story story)
        {
            _storyName.Text = story != null ? story.GameDisplayName : String.Empty;
            _characters.Items.Clear();

            Character player = Repository.Game.SystemObjects.Player as Character;
            ContentModel.Clique clique = player != null ? player.Clique : null;
            if (clique != null)
            {
                foreach (Character character in clique.Characters)
                {
                    if (character != player && !clique.SacrificedCharacters.Contains(character))
                    {
                        _characters.Items.Add(character);
                    }
                }
            }
        }

        /// <summary>
        /// The control closes itself before the story goes on with the sacrifice.
        /// </summary>
        private void OnSacrifyClick(object sender, RoutedEventArgs e)
        {
            Character character = _characters.SelectedItem as Character;
            if (character == null)
            {
                return;
            }

            OnExitClick(sender, e);
            if (OnSucirfyMethod != null)
            {
                OnSucirfyMethod(character);
            }
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            if (OnExitMethod != null)
            {
                OnExitMethod(this, EventArgs.Empty);
            }
        }
    }
}
