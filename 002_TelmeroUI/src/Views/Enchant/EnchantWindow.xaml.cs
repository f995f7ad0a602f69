/*
 * Window around an enchant control: EnchantParam passes straight through to _enchantControl, the
 * close button closes the window, and Alt+F4 is blocked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telmero.UI.Views.Enchant
{
    public partial class EnchantWindow : Window
    {
        public EnchantWindow()
        {
            InitializeComponent();
        }

        public Telmero.Common.Commands.CommandParam EnchantParam
        {
            get
            {
                return _enchantControl.EnchantParam;
            }
            set
            {
                _enchantControl.EnchantParam = value;
            }
        }

        private void EnchantControl_Enchanted(object sender, EventArgs e)
        {

        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reads the live keyboard state during Closing, so a close that happens while only Alt
            // is held with F4 is cancelled; other ways of closing go ahead.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        }
    }
}
