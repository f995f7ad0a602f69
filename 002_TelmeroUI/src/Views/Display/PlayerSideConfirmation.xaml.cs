/*
 * Lets the user choose between two characters' sides, showing each side's members and the neutral
 * characters in three lists. The constructor fills all labels and lists from its arguments, and
 * SelectedSide then reports the list that matches the checked radio button.
 */
using System.Collections.Generic;
using System.Windows;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for PlayerSideConfirmation.xaml
    /// </summary>
    public partial class PlayerSideConfirmation
    {
        /// <summary>
        /// Kept so SelectedSide can return the same list objects passed to the constructor; the
        /// neutral list is only displayed.
        /// </summary>
        List<ContentModel.Character> _firstCharacterSide;
        List<ContentModel.Character> _secondCharacterSide;


        public List<ContentModel.Character> SelectedSide
        {
            get
            {
                // The first side is returned only when its radio button is checked. An unchecked
                // or null state yields the second side, even when neither button is checked.
                if(_firstSideRadioButton.IsChecked.GetValueOrDefault() && _firstSideRadioButton.IsChecked != null )
                {
                    return _firstCharacterSide;
                }
                return _secondCharacterSide;
            }
        }

        public PlayerSideConfirmation(ContentModel.Character firstCharacter, ContentModel.Character secondCharacter, List<ContentModel.Character> firstCharacterSide, List<ContentModel.Character> secondCharacterSide, List<ContentModel.Character> neutralCharacterSide)
        {
            InitializeComponent();

            _firstCharacterSide = firstCharacterSide;
            _secondCharacterSide = secondCharacterSide;
            _firstSideRadioButton.Content = firstCharacter.GameDisplayName;
            _secondSideRadioButton.Content = secondCharacter.GameDisplayName;
            _firstStudentName.Text = string.Format("{0}'s Side", firstCharacter.GameDisplayName);
            _secondStudentName.Text = string.Format("{0}'s Side", secondCharacter.GameDisplayName);

            _firstFractionListBox.ItemsSource = firstCharacterSide;
            _secondFractionListBox.ItemsSource = secondCharacterSide;
            _neutralFractionListBox.ItemsSource = neutralCharacterSide;
        }

    }
}
