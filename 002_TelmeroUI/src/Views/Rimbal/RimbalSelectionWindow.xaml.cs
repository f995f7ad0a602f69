/*
 * A popup that lists choices and closes once the user picks one. SelectionType switches the
 * background image, the list placement and the window size between the player and action layouts.
 * If IsNone is set before SourceObjects is assigned, a "None" entry is placed first, and
 * SelectedObject maps that entry back to null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using ContentModel;

namespace Telmero.UI.Views.Rimbal
{
	/// <summary>
	/// Interaction logic for RimbalSelectionWindow.xaml
	/// </summary>
	public partial class RimbalSelectionWindow : Window
	{
		#region Private Fields
		/// <summary>
		/// Window_Closing cancels every close until this flag is set. The only paths in this class
		/// that set it are a selection change, a click on the already selected item, and Escape.
		/// </summary>
		private bool _allowClose;
		private RimbalSelectionType _selectionType;
		private object _emptyObject;
		#endregion

		public RimbalSelectionWindow()
		{
			InitializeComponent();
		}

		public RimbalSelectionType SelectionType
		{
			get { return _selectionType; }
			set
			{
				_selectionType = value;

				if (_selectionType == RimbalSelectionType.Player)
				{
					_background.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Chose-Opponent.png", UriKind.Relative));
					_background.Width = 151;
					_background.Height = 175;
					_action_list.Margin = new Thickness(8, 26, 24, 0);
					_action_list.Width = 118;

					Width = 151;
					Height = 175;

				}
				else if (_selectionType == RimbalSelectionType.Action)
				{
					_background.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Chose-Actions.png", UriKind.Relative));
					_background.Width = 156;
					_background.Height = 247;
					_action_list.Margin = new Thickness(8, 26, 0, 0);
					_action_list.Width = 118;

					Width = 156;
					Height = 247;
				}
			}
		}

		public IEnumerable SourceObjects
		{
			get { return _action_list.ItemsSource; }
			set
			{
				// Every assignment appends to the existing items without clearing them first.
				// Adding "None" here is why IsNone must already be set.
				if (IsNone)
				{
					_emptyObject = new NamedText() { DisplayName = "None" };
					_action_list.Items.Add(_emptyObject);
				}

				if (value != null)
				{
					foreach (object item in value)
					{
						_action_list.Items.Add(item);
					}
				}
			}
		}

		public object SelectedObject
		{
			get
			{
				// This compares by reference against the placeholder, so only the exact "None"
				// instance made here reads as null.
				if (_action_list.SelectedValue == _emptyObject)
				{
					return null;
				}

				return _action_list.SelectedValue;
			}
			set
			{
				if (value == null)
				{
					// Index 0 is the "None" entry when IsNone was set; otherwise it is the first
					// real item.
					_action_list.SelectedIndex = 0;
				}
				else
				{
					_action_list.SelectedValue = value;

					// The item is scrolled into view only when the assignment actually matched an
					// item in the list.
					if (_action_list.SelectedValue != null)
						_action_list.ScrollIntoView(_action_list.SelectedValue);
				}
			}
		}

		public bool IsNone { get; set; }

		private void _action_list_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Right clicks are swallowed so they neither select nor close.
			if (e.RightButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
				return;
			}

			// Clicking the text of the item that is already selected raises no SelectionChanged.
			// This path lets that click confirm the current choice and close the window.
			if (e.OriginalSource is TextBlock && _action_list.SelectedItem == ((TextBlock)e.OriginalSource).DataContext)
			{
				_allowClose = true;
				this.Close();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = !_allowClose;
		}

		private void _action_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection set through SelectedObject before the window has loaded must not close it.
			if (!this.IsLoaded)
				return;

			_allowClose = true;
			this.Close();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes the window without changing the selection, so SelectedObject still
			// returns whatever was selected before.
			if (e.Key == Key.Escape)
			{
				_allowClose = true;
				this.Close();
			}
		}
	}
}
