/*
 * Shows the display name of a selected object and lets the user change it through a modal
 * RimbalSelectionWindow placed beside the button. The source list, selection type and IsNone flag
 * go to that window, and its SelectedObject is copied back when it closes. Update picks the
 * caption: DefaultNullText when nothing is selected, ShortDisplayName for a Character, and
 * GameDisplayName otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ContentModel;
using Telmero.Common.Commands;
using System.Collections;

namespace Telmero.UI.Views.Rimbal
{
    public partial class RimbalSelectionControl : UserControl
    {
        private IEnumerable _sourceObjects;
        private object _selectedObject;

        public event EventHandler SelectedObjectChanged;

        //---------------------------- Properties ------------------------------

        public RimbalSelectionType SelectionType { get; set; }

        public IEnumerable SourceObjects
        {
            get { return _sourceObjects; }
            set { _sourceObjects = value; }
        }

        public object SelectedObject
        {
            get { return _selectedObject; }
            set 
            {
                // SelectedObjectChanged is raised only when the reference differs, but the caption
                // is refreshed on every assignment.
                if (_selectedObject != value)
                {
                    _selectedObject = value;
                    OnSelectedObjectChanged();
                }
                Update();
            }
        }

        public string DefaultNullText { get; set; }

        public bool IsNone { get; set; }

        //--------------------------- Start Up ---------------------------------

        public RimbalSelectionControl()
        {
            InitializeComponent();
        }

        //------------------------- CUSTOM METHODS -----------------------------

        public void Enable(bool enabled)
        {
            // Also sets the caption colour: white when enabled, gray when not.
            IsEnabled = enabled;

            if (enabled)
                _name.Foreground = new SolidColorBrush(Colors.White);
            else
                _name.Foreground = new SolidColorBrush(Colors.Gray);
        }

        public void Update()
        {
            if (SelectedObject == null)
            {
                _name.Text = DefaultNullText;
                return;
            }

            if(SelectedObject is ContentModel.Character)
            {
                // Characters are checked first so that they show ShortDisplayName instead of
                // GameDisplayName.
                _name.Text = ((SelectedObject as ContentModel.Character) as Actor).ShortDisplayName;
                return;
            }

            // Any other object is read as a PersistEntity for its GameDisplayName.
            _name.Text = (SelectedObject as PersistEntity).GameDisplayName;
        }

        protected virtual void OnSelectedObjectChanged()
        {
            if (SelectedObjectChanged != null)
                SelectedObjectChanged(this, EventArgs.Empty);
        }

        //------------------------- Event Handling -----------------------------

        private void _sectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens when there is a source list, or when IsNone is set even without
            // one.
            if (SourceObjects != null || IsNone)
            {
                Vector vectToScreen = VisualTreeHelper.GetOffset(_sectionButton);
                // GetOffset gives the button's position inside this control, and PointToScreen
                // turns it into screen coordinates; the window then sits just right of the button
                // and 28 units above its top.
                Point buttonLoc = PointToScreen(new Point(vectToScreen.X, vectToScreen.Y));

                RimbalSelectionWindow window = new RimbalSelectionWindow();
                window.Left = buttonLoc.X + _sectionButton.ActualWidth;
                window.Top = buttonLoc.Y - 28;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Owner = Application.Current.MainWindow;
                window.IsNone = IsNone;
                window.SelectionType = SelectionType;
                window.SourceObjects = SourceObjects;
                window.SelectedObject = SelectedObject;
                window.ShowDialog();

                // When the dialog closes, its selection is always copied back and the caption
                // refreshed. SelectedObjectChanged is then raised explicitly, whether or not the
                // selection changed.
                SelectedObject = window.SelectedObject;
                Update();
                OnSelectedObjectChanged();
            }
        }
    }
}
