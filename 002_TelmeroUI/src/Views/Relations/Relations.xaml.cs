/*
 * Shows one actor's relationships as a sortable list, with the actor's display name in a header.
 * Initialize stores the actor from a RelationsParam, or clears it. Update then either re-sorts by
 * the last chosen column or empties the list; an UPDATE command also runs Update. Each
 * column-header click fetches a fresh list from the adapter, flips that column's direction, sorts
 * with that column's comparer and records the column, so later updates keep the same order. A left
 * click on a TextBlock sends a link command carrying its Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections;

using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.Common.Commands;

using ContentModel;
using Telmero.Core.Data;
using Telmero.Core.Adapters;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using System.ComponentModel;

using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero.UI.Views.Relations
{
    public partial class Relations : UserControl, IContentView
    {
        /// <summary>
        /// Null means there is nothing to show: Update then blanks the header and detaches the
        /// list's items.
        /// </summary>
        Actor _character = null;
        RelationshipsAdapter _adapter = new RelationshipsAdapter();

        /// <summary>
        /// Each column keeps its own direction. These fields start at Ascending (the enum's
        /// default), and a header click flips the direction before sorting, so the first click on a
        /// column sorts it descending and the second sorts it ascending.
        /// </summary>
        private ListSortDirection _studentSortD;
        private ListSortDirection _collegeSortD;
        private ListSortDirection _levelSortD;
        /// <summary>
        /// 0 means student name, 1 means college, and any other value means level. It starts at 0,
        /// so the first Update sorts by name in the student column's current direction.
        /// </summary>
        private int _currentSortColumn;        

        public Relations()
        {
            InitializeComponent();
        }

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.RELATIONS; }
        }

        /// <summary>
        /// The view keeps no restorable state: the getter returns null and the setter ignores what
        /// it is given.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set {  }
        }

        public double VerticalOffset
        {
            get
            {
                return _relationsList.VerticalOffset;
            }
            set
            {
                _relationsList.VerticalOffset = value;
            }
        }

        /// <summary>
        /// Only UPDATE is acted on; every other command key is ignored.
        /// </summary>
        public void Process(IView source, ICommand command)
        {
            CommandEnum cmd = command.CommandKey;
            switch(cmd)
            {
                case CommandEnum.UPDATE:
                    {
                        this.Update();
                        break;
                    }
            }
        }

        public void Initialize(ICommandParam param)
        {
            // Clearing first means a param of another type, or null, leaves the view empty instead
            // of still showing the previous actor.
            _character = null;
            if (param is RelationsParam)
            {
               _character = (param as RelationsParam).Actor;
            }            
            Update();
        }

        private void Update()
        {
            if (_character != null)
            {
                headerRun.Text = _character.GameDisplayName;
                DefaultSort();
            }
            else
            {
                headerRun.Text = string.Empty;
                _relationsList.ItemsSource = null;
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Right-button presses are swallowed here so they never follow a link or change a
            // sort.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            object a = (sender as TextBlock).Tag;
            Utilities.CommandHelper.SendLinkCommand(this, a);
        }

        private void _studentSort_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            // Passing true flips the direction, so repeated clicks on the same header alternate
            // the order.
            SortStudents(true);            
        }

        private void _collegeSort_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            SortCollege(true);
        }

        private void _levelSort_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            SortLevel(true);
        }

        /// <summary>
        /// Reapplies the last chosen column without flipping its direction, so refreshing the data
        /// keeps the order the user picked.
        /// </summary>
        private void DefaultSort()
        {
            switch(_currentSortColumn)
            {
                case 0:
                    {
                        SortStudents(false);
                        break;
                    }
                case 1:
                    {
                        SortCollege(false);
                        break;
                    }
                default:
                    {
                        SortLevel(false);
                        break;
                    }
            }
        }

        private void SortStudents(bool invert)
        {
            // A new list is fetched on every sort and sorted in place before becoming the
            // ItemsSource, so the displayed data is re-read each time.
            List<RelationshipDescription> itemsList = _adapter.GetRelationshipDescriptionsList(_character);

            if (invert)
            {
                InvertSortDirection(ref _studentSortD);
            }

            itemsList.Sort(new StudentComparer(_studentSortD));
            _relationsList.ItemsSource = itemsList;
            // Recorded so that DefaultSort repeats this column on the next Update.
            _currentSortColumn = 0;
        }

        private void SortCollege(bool invert)
        {
            List<RelationshipDescription> itemsList = _adapter.GetRelationshipDescriptionsList(_character);

            if (invert)
            {
                InvertSortDirection(ref _collegeSortD);
            }

            itemsList.Sort(new CollegeComparer(_collegeSortD));
            _relationsList.ItemsSource = itemsList;
            _currentSortColumn = 1;
        }

        private void SortLevel(bool invert)
        {
            List<RelationshipDescription> itemsList = _adapter.GetRelationshipDescriptionsList(_character);

            if (invert)
            {
                InvertSortDirection(ref _levelSortD);
            }

            itemsList.Sort(new ValueComparer(_levelSortD));            
            _relationsList.ItemsSource = itemsList;
            _currentSortColumn = 2;
        }

        /// <summary>
        /// Flips the caller's field in place through ref; the returned copy of the new value is not
        /// used by the callers shown.
        /// </summary>
        private ListSortDirection InvertSortDirection(ref ListSortDirection direction)
        {
            if (direction == ListSortDirection.Ascending)
            {
                direction = ListSortDirection.Descending;
            }
            else
            {
                direction = ListSortDirection.Ascending;
            }
            return direction;
        }

        /// <summary>
        /// Turns a direction into a multiplier of 1 or -1. Multiplying every key comparison by it
        /// reverses the whole ordering for Descending.
        /// </summary>
        private class BaseComparer
        { 
            protected int _direction;

            public BaseComparer(ListSortDirection direction)
            {
               if (direction == ListSortDirection.Ascending)
               {
                   _direction = 1;
               }
               else
               {
                   _direction = -1;
               }
            }
        }

        private class StudentComparer : BaseComparer, IComparer<RelationshipDescription>
        {
            public StudentComparer(ListSortDirection direction) : base(direction){}

            public int Compare(RelationshipDescription x, RelationshipDescription y)
            {
                // Ties on name fall back to college and then level, each multiplied by the same
                // factor. For example, two rows both named "Ann" with colleges "X" and "Y" compare
                // as -1 when ascending, so X comes first, and as 1 when descending, so Y comes
                // first.
                int result = x.Name.CompareTo(y.Name) * _direction;
                if (result == 0)
                {
                    result = x.College.CompareTo(y.College) * _direction;
                    if (result == 0)
                    {
                        result = x.Level.CompareTo(y.Level) * _direction;
                    }
                }
                return result;
            }
        }

        private class CollegeComparer : BaseComparer, IComparer<RelationshipDescription>
        {
            public CollegeComparer(ListSortDirection direction) : base(direction) { }

            public int Compare(RelationshipDescription x, RelationshipDescription y)
            {
                // Keys are college, then name, then level.
                int result = x.College.CompareTo(y.College) * _direction;
                if (result == 0)
                {
                    result = x.Name.CompareTo(y.Name) * _direction;
                    if (result == 0)
                    {
                        result = x.Level.CompareTo(y.Level) * _direction;
                    }
                }
                return result;
            }
        }

        private class ValueComparer : BaseComparer, IComparer<RelationshipDescription>
        {
            public ValueComparer(ListSortDirection direction) : base(direction) { }

            public int Compare(RelationshipDescription x, RelationshipDescription y)
            {
                // Keys are level, then college, then name; a descending level sort also reverses
                // the tie-breaks.
                int result = x.Level.CompareTo(y.Level) * _direction;
                if (result == 0)
                {
                    result = x.College.CompareTo(y.College) * _direction;
                    if (result == 0)
                    {
                        result = x.Name.CompareTo(y.Name) * _direction;
                    }
                }
                return result;
            }
        }
    }
}
