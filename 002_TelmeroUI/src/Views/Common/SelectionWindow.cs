/*
 * Shows a list from which the user picks one object, then closes with the pick left in
 * SelectedObject. The caller sets SelectionSource, and optionally SelectedObject as a
 * preselection, before the window loads. Window_Loaded then fills the list in one of two ways: it
 * binds the source directly, or, when the source holds classes, it builds one row per class
 * showing the player's study level. A left click on any TextBlock inside a row takes that block's
 * DataContext as the result and closes the window. Adventure rows also get a rich tooltip built
 * from a FlowDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.ComponentModel;
using Telmero.UI.Utilities;
using ContentModel;
using System.Windows.Data;
using Telmero.Storage;

namespace Telmero.UI.Views.Common
{   
    /// <summary>
    /// Логика взаимодействия для SelectionWindow.xaml
    /// </summary>
    public partial class SelectionWindow : Window
    {
        /// <summary>
        /// Holds both the preselection passed in by the caller and the item picked by a click. If
        /// the window closes without a click, it keeps whatever the caller set.
        /// </summary>
        private object _selectedObject;

        /// <summary>
        /// Инициализация окна выбора
        /// </summary>
        public SelectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Список доступных для выбора объектов
        /// </summary>
        public IList SelectionSource { get; set; }

        /// <summary>
        /// Выбранный объект
        /// </summary>
        public object SelectedObject 
        { 
            get
            {
                return _selectedObject;
            }
            set
            {
                _selectedObject = value;
            }
        }

        /// <summary>
        /// Прокрутка вверх
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            _objectList.ScrollUp();
        }

        /// <summary>
        /// Прокрутка вниз
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            _objectList.ScrollDown();
        }

        /// <summary>
        /// Запрещаем закрытие окна по alt+f4
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A close is cancelled only while F4 is held with Alt as the sole modifier. Other
            // closes go through, including the one made after a click.
            if ((Keyboard.IsKeyDown(Key.F4)) && (Keyboard.Modifiers == ModifierKeys.Alt))
            {
                e.Cancel = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectionSource must be non-null by the time the window loads. The type of the first
            // element alone decides the display mode, so a mixed list is treated as whatever its
            // first item is.
            Clazz clazz = null;
            Skill skill = null;
            if (SelectionSource.Count > 0)
            {
                clazz = SelectionSource[0] as Clazz;
                skill = SelectionSource[0] as Skill;
            }

            if (clazz != null)
            {
                // In class mode, rows are added to Items one by one, so ItemsSource stays null;
                // the preselection step below relies on this.
                AddStudies(SelectionSource.OfType<Clazz>());
            }
            else
            {
                // Skills whose Name begins with "AI_" are left out of the list; any other kind of
                // source is bound as is.
                _objectList.ItemsSource = skill != null ? SelectionSource.OfType<Skill>().Where(s => !s.Name.StartsWith("AI_")).ToList() : SelectionSource;
            }
            if (_selectedObject != null)
            {
                // With a bound source, SelectedValue is matched against the stored object and the
                // list scrolls to it. For the hand-built class rows, each row's DataContext is
                // compared by reference and only the first match is selected.
                if (_objectList.ItemsSource != null)
                {
                    _objectList.SelectedValue = _selectedObject;
                    _objectList.ScrollIntoView(_objectList.SelectedItem);
                }
                else
                {
                    foreach (ListBoxItem item in _objectList.Items)
                    {
                        if (item.DataContext == _selectedObject)
                        {
                            item.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }

        #region Interaction Logic

        /// <summary>
        /// Each class becomes a row 16 pixels high and 295 wide, with two columns: a star-sized one
        /// holding the display name and a fixed 22-pixel one holding the player's study level. Both
        /// text blocks and the ListBoxItem carry the Clazz as DataContext, so a click on either
        /// text picks the class.
        /// </summary>
        private void AddStudies(IEnumerable<Clazz> classes)
        {
            foreach (Clazz c in classes)
            {
                Grid g = new Grid() { Height = 16, Width = 295, Margin = new Thickness(0, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(22, GridUnitType.Pixel) });
                TextBlock tb = new TextBlock() 
                {
                    Text = c.GameDisplayName,
                    DataContext = c,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Style = (System.Windows.Style)FindName("SelectionTreeViewItemTextBlockStyle")
                };
                Grid.SetColumn(tb, 0);
                // The level text comes from the study system for the current player and is
                // converted with ToString.
                TextBlock tb2 = new TextBlock() { 
                    Text = (Repository.Game.ExamSystem.StudySystem.GetStudyLevel(Repository.Game.SystemObjects.Player, c)).ToString(), 
                    DataContext = c, 
                    VerticalAlignment = VerticalAlignment.Center, 
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, 
                    Style = (System.Windows.Style)FindName("SelectionTreeViewItemTextBlockStyle")
                };
                Grid.SetColumn(tb2, 1);
                g.Children.Add(tb);
                g.Children.Add(tb2);
                _objectList.Items.Add(new ListBoxItem() { Content = g, DataContext = c });
            }
        }

        private void _objectList_ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right-button press is marked handled and never selects anything or closes the
            // window.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            // Only clicks that land on a TextBlock count; clicks on a row's padding or background
            // leave the window open.
            if (e.OriginalSource is TextBlock)
            {
                _selectedObject = ((TextBlock)e.OriginalSource).DataContext;
                
                Close();
            }
        }

        private void _objectList_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
        }

        #endregion
        #region Tooltip

        /// <summary>
        /// Wraps the document in a 300-wide panel, inside a scroll viewer that hides both its
        /// toolbar and its vertical scrollbar.
        /// </summary>
        private object CreateTooltip(FlowDocument flowDocument)
        {
            StackPanel pan = new StackPanel() { Width = 300 };
            FlowDocumentScrollViewer docViewer = new FlowDocumentScrollViewer() 
            { 
                Document = flowDocument, 
                IsToolBarVisible = false, 
                Margin = new Thickness(5), 
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden 
            };
            pan.Children.Add(docViewer);
            return pan;
        }

        private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)e.Source;
            // A show duration of 600000 ms keeps the tooltip up for ten minutes.
            ToolTipService.SetShowDuration(item, 600000);
            // Only Adventure rows get a tooltip. For any other row the opening is marked handled,
            // which suppresses the tooltip.
            Adventure adventure = item.DataContext as Adventure;
            if (adventure != null)
            {
                FlowDocument flowDocument = new TooltipManager().GetAdventureStack(adventure);

                // An empty document suppresses this opening, but the empty tooltip is still
                // assigned to the item.
                if (flowDocument.Blocks.Count == 0)
                {
                    e.Handled = true;
                }
                item.ToolTip = CreateTooltip(flowDocument);
            }
            else
            {
                e.Handled = true;
            }

        }

        private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
        }

        #endregion
    }

    [ValueConversion(typeof(object), typeof(FlowDocument))]
    public class FlowDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
