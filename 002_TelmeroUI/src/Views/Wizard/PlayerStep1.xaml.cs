/*
 * First wizard page, for the new player's first name, surname and gender, held in a
 * CreatePlayerAdapter. On load it fills the fields from the adapter, sends an UpdateView enabling
 * or disabling Next, and sends the page caption. Gender is written to the adapter as soon as a
 * radio button is checked. Names are written, trimmed, only when the wizard sends SAVE_WIZARD_DATA
 * or ShowWizard2. Next is allowed only when the trimmed first name is non-empty and contains no
 * space or tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using ContentModel;
using Telmero.Common.Commands;
using ICommand = Telmero.Common.Commands.ICommand;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Core.Adapters;

namespace Telmero.UI.Views.Wizard
{
    /// <summary>
    /// Interaction logic for PlayerStep1.xaml
    /// </summary>
    public partial class PlayerStep1 : UserControl, IContainerView
    {
        /// <summary>
        /// Created with the page, so each page instance edits its own adapter.
        /// </summary>
        CreatePlayerAdapter _adapter = new CreatePlayerAdapter();

        public PlayerStep1()
        {
            InitializeComponent();

            // These handlers are attached in code rather than in the XAML.
            this._firstName.PreviewKeyDown += 
                 new KeyEventHandler(_firstName_PreviewKeyDown);

             this._firstName.TextChanged +=
                 new TextChangedEventHandler(_firstName_TextChanged);
        }

        #region IContainerView

        public ViewIdentity ViewIdentity
        {
            get { return Telmero.Common.View.ViewIdentity.PlayerStep1; }
        }

        public IViewState ViewState
        {
            // The page keeps no view state; assignments are ignored.
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.SAVE_WIZARD_DATA:
                // What the wizard sends this page before it moves on to page 2.
                case CommandEnum.ShowWizard2:
                    SaveData();
                    break;
            }
        }

        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _firstName.Text = _adapter.Player.FirstName;
            _surname.Text = _adapter.Player.Surname;
                
            // Any gender other than Male checks the female button.
            if (_adapter.Player.Gender == GenderType.Male)
            {
                // Checking the button fires its Checked handler, which writes the same gender back
                // to the adapter.
                _maleButton.IsChecked = true;
            }
            else
            {
                _femaleButton.IsChecked = true;
            }


            UpdateNextButton();
            UpdateCaptionText();

            _firstName.Focus();
        }

        void _firstName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only the keyboard Space key is blocked; a pasted space still reaches the text
                // and is caught by UpdateNextButton.
                case Key.Space:
                    e.Handled = true;
                    break;
            }

        }

        private void _firstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNextButton();
        }

        private void _maleButton_Checked(object sender, RoutedEventArgs e)
        {
            _adapter.Player.Gender = GenderType.Male;
        }

        private void _femaleButton_Checked(object sender, RoutedEventArgs e)
        {
            _adapter.Player.Gender = GenderType.Female;
        }

        private void SaveData()
        {
            // Trimmed values are saved, so "  Ann " becomes "Ann".
            _adapter.Player.FirstName = FirstNameValue;
            _adapter.Player.Surname = SurNameValue;
        }

        private string FirstNameValue
        {
            get
            {
                return _firstName.Text.Trim();
            }
        } 

        private string SurNameValue
        {
            get
            {
                return _surname.Text.Trim();
            }
        }

        private void UpdateCaptionText()
        {
            WizardParams p = new WizardParams();
            p.Caption = this.FindResource("Caption") as String;

            CommandDispatcher.Instance.SendCommand(this,
                 new Command { CommandKey = CommandEnum.UpdateView,
                     Param = p });
        }

        private void UpdateNextButton()
        {
            string name = FirstNameValue;
            // "Ann Lee" disables Next, while " Ann " trims to "Ann" and enables it.
            bool canNext = 
                    !string.IsNullOrEmpty(name) &&
                    !name.Contains(' ') &&
                    !name.Contains('\t');


            // Back is always allowed. The caption travels in its own UpdateView, sent by
            // UpdateCaptionText.
            CommandDispatcher.Instance.SendCommand(this,
                new Command
                {
                    CommandKey = CommandEnum.UpdateView,
                    Param = new WizardParams
                    {
                        CanNext = canNext,
                        CanBack = true
                    }
                });
        }
    }
}
