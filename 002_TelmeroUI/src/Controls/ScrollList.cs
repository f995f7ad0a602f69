/*
 * Shows a ListView's data in a template-defined panel by building its own ListViewItem containers,
 * one per entry of an IList ItemsSource, and keeps them in a list whose positions the selection
 * index relies on. OnApplyTemplate fetches the template parts named panel, bordersPanel and
 * subViewer, then adds border elements, optionally sizes the viewer from a measured item template,
 * and rebuilds the containers. Later source changes rebuild the containers again, or sync them
 * step by step through UpdateItems. The selection is shown by painting the chosen container's
 * Background. It changes through mouse clicks, through scrolling when SelectOnScroll is on, or
 * through the four class-bound Go commands, which also scroll the viewer one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ContentModel;

namespace Telmero.UI.Controls
{
    public class ScrollList : ListView
    {
        /// <summary>
        /// Template part named subViewer, null until OnApplyTemplate finds it. The Go commands look
        /// the part up again on their own.
        /// </summary>
        ScrollViewer scrollViewer = null;

        /// <summary>
        /// Panel that holds the generated containers: first a detached instance loaded in
        /// OnItemsPanelChanged, then the template part named panel.
        /// </summary>
        Panel itemsPanel = null;

        Panel bordersPanel = null;

        /// <summary>
        /// After RecreateItems these containers are in the same order as ItemsSource, and
        /// SelectedIndex is used directly as an index into this list.
        /// </summary>
        List<ListViewItem> items = new List<ListViewItem>();

        /// <summary>
        /// When true, RecalculateScrollViewerSize resizes the viewer; when false, that method does
        /// nothing.
        /// </summary>
        bool gripeSize = false;

        /// <summary>
        /// Read only in OnApplyTemplate, so it must be set before the template is applied to take
        /// effect.
        /// </summary>
        bool selectOnScroll = false;

        public ScrollList()
        {
            // Each instance merges the control's resource dictionary into its own Resources when
            // it is constructed.
            System.Windows.ResourceDictionary res = new ResourceDictionary() { Source = new System.Uri("Telmero.UI;component/Dictionaries/ScrollList.xaml", System.UriKind.Relative) };

            Resources.MergedDictionaries.Add(res);

            Loaded += ScrollList_Loaded;
        }

        void ScrollList_Loaded(object sender, RoutedEventArgs e)
        {
            // Scroll extents are known only after layout, so button visibility is recomputed once
            // the control has loaded.
            UpdateButtons();
        }

        public bool SelectOnScroll
        {
            get { return selectOnScroll; }
            set { selectOnScroll = value; }
        }

        #region Dependecy properties

        #region Border visibility

        public Visibility BorderVisibility
        {
            get { return (Visibility)GetValue(BorderVisibilityProperty); }
            set { SetValue(BorderVisibilityProperty, value); }
        }

        /// <summary>
        /// AffectsRender and AffectsMeasure make a change re-measure and redraw the control; no
        /// change callback is attached.
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty = DependencyProperty.Register("BorderVisibility", typeof(Visibility), typeof(ScrollList),
            new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure, null, null));

        #endregion

        #region BorderCount

        public int BordersCount
        {
            get { return (int)GetValue(BorderCountProperty); }
            set { SetValue(BorderCountProperty, value); }
        }
        /// <summary>
        /// Changing the count adds that many more border elements through OnBordersCountChanged.
        /// OnApplyTemplate also uses the value as the number of visible items when it sizes the
        /// viewer.
        /// </summary>
        public static readonly DependencyProperty BorderCountProperty = DependencyProperty.Register("BorderCount", typeof(int), typeof(ScrollList),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnBordersCountChanged)));

        #endregion

        #region SelectedItemBackground

        public Brush SelectedItemBackground
        {
            get { return (Brush)GetValue(SelectedItemBackgroundProperty); }
            set { SetValue(SelectedItemBackgroundProperty, value); }
        }
        /// <summary>
        /// Brush that OnSelectionChanged paints on the selected container; transparent by default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemBackgroundProperty = DependencyProperty.Register("SelectedItemBackground", typeof(Brush), typeof(ScrollList), new PropertyMetadata(Brushes.Transparent));



        #endregion

        #region ItemBorderTemplate

        public DataTemplate ItemBorderTemplate
        {
            get { return (DataTemplate)GetValue(ItemBorderTemplateProperty); }
            set { SetValue(ItemBorderTemplateProperty, value); }
        }
        /// <summary>
        /// Instantiated once per border element. If it is not set, no borders are created.
        /// </summary>
        public static readonly DependencyProperty ItemBorderTemplateProperty = DependencyProperty.Register("ItemBorderTemplate", typeof(DataTemplate), typeof(ScrollList),
            new FrameworkPropertyMetadata(null, null));


        #endregion

        #region Orientation

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollList),
            new FrameworkPropertyMetadata(Orientation.Vertical));

        #endregion

        #region ScrollButtonsVisible

        public Visibility ScrollButtonsVisible
        {
            get { return (Visibility)GetValue(ScrollButtonsVisibleProperty); }
            set { SetValue(ScrollButtonsVisibleProperty, value); }
        }
        public static readonly DependencyProperty ScrollButtonsVisibleProperty = DependencyProperty.Register("ScrollButtonsVisible", typeof(Visibility), typeof(ScrollList),
            new FrameworkPropertyMetadata(Visibility.Visible));

        #endregion

        #region ScrollPrevButtonVisible

        public Visibility ScrollPrevButtonVisible
        {
            get { return (Visibility)GetValue(ScrollPrevButtonVisibleProperty); }
            set { SetValue(ScrollPrevButtonVisibleProperty, value); }
        }
        /// <summary>
        /// With null metadata the default is the enum's zero value, Visibility.Visible, until
        /// UpdateButtons overwrites it.
        /// </summary>
        public static readonly DependencyProperty ScrollPrevButtonVisibleProperty = DependencyProperty.Register("ScrollPrevButtonVisible", typeof(Visibility), typeof(ScrollList), null);

        #endregion 

        #region ScrollNextButtonVisible

        public Visibility ScrollNextButtonVisible
        {
            get { return (Visibility)GetValue(ScrollNextButtonVisibleProperty); }
            set { SetValue(ScrollNextButtonVisibleProperty, value); }
        }
        public static readonly DependencyProperty ScrollNextButtonVisibleProperty = DependencyProperty.Register("ScrollNextButtonVisible", typeof(Visibility), typeof(ScrollList), null);

        #endregion

        #endregion

        #region Properties

        public ScrollViewer ScrollViewer
        {
            get { return scrollViewer; }
        }

        public Panel Panel
        {
            get { return itemsPanel; }
        }

        public Panel BordersPanel
        {
            get { return bordersPanel; }
        }

        public bool GripeSize
        {
            get { return gripeSize; }
            set { gripeSize = value; }
        }

        /// <summary>
        /// Null until the template supplies a part named bordersPanel.
        /// </summary>
        public UIElementCollection Borders
        {
            get
            {
                if (bordersPanel != null)
                    return bordersPanel.Children;
                return null;
            }
        }

        /// <summary>
        /// Hides the base Items collection within this class, so code here that uses Items works on
        /// the generated containers rather than the data items.
        /// </summary>
        public List<ListViewItem> Items
        {
            get { return items; }
        }

        public double VerticalOffset
        {
            get { return Utilities.FlowDocumentHelper.GetOffset(ScrollViewer); }
            set { Utilities.FlowDocumentHelper.SetOffset(ScrollViewer, value); }
        }

        #endregion

        #region Overridden methods

        protected override void OnItemsPanelChanged(ItemsPanelTemplate oldItemsPanel, ItemsPanelTemplate newItemsPanel)
        {
            base.OnItemsPanelChanged(oldItemsPanel, newItemsPanel);
            // Loads a fresh panel from the new template. OnApplyTemplate later replaces this
            // reference with the panel found in the control template.
            itemsPanel = (Panel)newItemsPanel.LoadContent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each lookup returns null when the template has no part of that name, and each of the
            // three calls below checks its own part for null.
            itemsPanel = (Panel)Template.FindName("panel", this);
            bordersPanel = (Panel)Template.FindName("bordersPanel", this);
            scrollViewer = (ScrollViewer)Template.FindName("subViewer", this);

            // Scroll-driven selection needs a StackPanel because its offsets count items. The
            // handler is attached here, and clearing SelectOnScroll later does not detach it.
            if (scrollViewer != null && SelectOnScroll && itemsPanel is StackPanel)
            {
                scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
            }

            // Borders need bordersPanel, sizing needs the viewer, and containers need the panel,
            // so all three run only after the lookups above.
            RecreateItemsBorders(this, BordersCount);
            RecalculateScrollViewerSize(this, BordersCount);
            RecreateItems();
        }

        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // StackPanel reports its offsets in item units, so the truncated offset along the
            // list's orientation is the index of the first visible item, which becomes the selection.
            SelectedIndex = (int)(Orientation == Orientation.Horizontal ? ((StackPanel)itemsPanel).HorizontalOffset : ((StackPanel)itemsPanel).VerticalOffset);
            // Makes WPF re-query the Go commands' CanExecute handlers, which depend on the new
            // offsets.
            CommandManager.InvalidateRequerySuggested();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            ScrollViewer scroll = ScrollViewer;

            ListViewItem lvi = null;

            // Hit-tests the point under the pointer. For each visual hit it climbs to the nearest
            // ListViewItem ancestor and stops at the first one found.
            VisualTreeHelper.HitTest(scroll, null,
                result =>
                {
                    DependencyObject hit = result.VisualHit;
                    while (hit != null && !(hit is ListViewItem))
                        hit = VisualTreeHelper.GetParent(hit);
                    lvi = hit as ListViewItem;
                    if (lvi != null)
                        return HitTestResultBehavior.Stop;

                    return HitTestResultBehavior.Continue;
                },

                new PointHitTestParameters(e.GetPosition(scroll)));


            // Maps the hit container back to its position in items by reference. A click outside
            // every container leaves itemIndex at -1 and the selection unchanged.
            int itemIndex = -1;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == lvi)
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex != -1)
            {
                SelectedIndex = itemIndex;
            }
        }


        #endregion

        #region Delegates

        private static void OnBordersCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RecreateItemsBorders((ScrollList)d, (int)e.NewValue);
        }

        private static void OnVisibleItemsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RecalculateScrollViewerSize((ScrollList)d, (int)e.NewValue);
            ((ScrollList)d).UpdateButtons();
        }

        private static void RecalculateScrollViewerSize(ScrollList list, int visibleItemsCount)
        {
            // Example: an item measured at 40 wide with five visible items in horizontal mode
            // gives 5 * (40 + 2) = 210, since 2 is added to each measured size.
            if (list.GripeSize)
            {
                try
                {
                    ScrollViewer scroll = list.ScrollViewer;
                    if (scroll == null)
                        return;

                    // A throwaway instance of ItemTemplate is measured with unlimited space to get
                    // its natural size. Any exception, such as one from a missing template, is
                    // swallowed and the viewer size stays as it was.
                    UIElement tempEl = (UIElement)list.ItemTemplate.LoadContent();
                    tempEl.Measure(new Size(Double.MaxValue, Double.MaxValue));

                    if (list.Orientation == System.Windows.Controls.Orientation.Horizontal)
                    {
                        scroll.Width = visibleItemsCount * (tempEl.DesiredSize.Width + 2);
                    }
                    else
                    {
                        scroll.Height = visibleItemsCount * (tempEl.DesiredSize.Height + 2);
                    }
                }
                catch { }
            }
        }

        private static void RecreateItemsBorders(ScrollList list, int count)
        {
            // Adds count new elements to whatever the panel already holds. Nothing happens until
            // both the template and the bordersPanel part exist.
            if (list.ItemBorderTemplate != null && list.BordersPanel != null)
            {
                DataTemplate tempBorderTemplate = list.ItemBorderTemplate;
                for (int i = 0; i < count; i++)
                {
                    list.BordersPanel.Children.Add((UIElement)tempBorderTemplate.LoadContent());
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // An index outside the containers, such as -1 after the selection is cleared, leaves
            // the current highlight in place.
            if (SelectedIndex >= 0 && SelectedIndex < items.Count)
            {
                // All backgrounds are reset first, so only one container ends up painted.
                foreach (var tempItem in items)
                {
                    tempItem.Background = null;
                }

                Items[SelectedIndex].Background = SelectedItemBackground;
            }
        }

        #endregion

        #region Lists

        #region ScrollListItemCreation

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            RecreateItems();
        }

        public void RecreateItems()
        {
            // Only an IList ItemsSource is handled. With any other source, or before the panel
            // exists, the containers are left as they are.
            System.Collections.IList items = ItemsSource as System.Collections.IList;
            if (items == null || Panel == null)
                return;

            // Each child is cast to ListViewItem, which holds while only this class adds children
            // to the panel. Content is cleared so the old containers no longer refer to the data
            // items.
            foreach (ListViewItem tempItem in Panel.Children)
            {

                tempItem.Content = null;
            }
            Panel.Children.Clear();
            this.items.Clear();

            // Rebuilt in source order, so items[i] holds ItemsSource[i], the alignment that
            // SelectedIndex and the click handler rely on.
            for (int i = 0; i < items.Count; i++)
            {
                ListViewItem lvi = CreateScrollListItem(items[i]);
                this.items.Add(lvi);
                Panel.Children.Add(lvi);
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Both buttons show only when buttons are enabled, the viewer exists and the content
            // overflows along the list's orientation. Otherwise they are set to Hidden, which
            // keeps their layout space.
            if (ScrollButtonsVisible == Visibility.Visible && ScrollViewer != null && (Orientation == Orientation.Horizontal ? ScrollViewer.ScrollableWidth > 0 : ScrollViewer.ScrollableHeight > 0))
            {
                ScrollPrevButtonVisible = Visibility.Visible;
                ScrollNextButtonVisible = Visibility.Visible;
            }
            else
            {
                ScrollPrevButtonVisible = Visibility.Hidden;
                ScrollNextButtonVisible = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Syncs the containers with the source without a full rebuild: new data items get
        /// containers appended at the end, then containers whose data item left the source are
        /// removed. Example: containers [A, X] and source [A, B, C] become [A, X, B, C], then [A,
        /// B, C], and C's container is returned. Returns the container created last, or null when
        /// nothing was added or there is no IList source or panel.
        /// </summary>
        public ListViewItem UpdateItems()
        {
            System.Collections.IList items = ItemsSource as System.Collections.IList;
            if (items == null || Panel == null)
                return null;

            ListViewItem temp = null;
            foreach (object tempOb in items)
            {
                // Presence is checked by reference here, while the removal loop below uses the
                // source list's Contains.
                if (!IsScrollListItemContains(tempOb))
                {
                    temp = CreateScrollListItem(tempOb);
                    Items.Add(temp);
                    Panel.Children.Add(temp);
                }
            }

            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];
                if (!items.Contains(lvi.Content))
                {
                    Items.Remove(lvi);
                    Panel.Children.Remove(lvi);
                    // Steps back so the element that moved into index i is also checked.
                    i--;
                }
            }

            UpdateButtons();
            return temp;
        }

        private bool IsScrollListItemContains(object item)
        {
            foreach (ListViewItem tempItem in Items)
            {
                if (tempItem.Content == item)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A template selector takes precedence over ItemTemplate. The style selector is applied
        /// only when one is set; otherwise the container keeps its default style.
        /// </summary>
        private ListViewItem CreateScrollListItem(object item)
        {
            ListViewItem lvi = new ListViewItem();
            lvi.Content = item;

            DataTemplate tempDataTemlate;
            if (ItemTemplateSelector != null)
            {
                tempDataTemlate = ItemTemplateSelector.SelectTemplate(item, this);
            }
            else
            {
                tempDataTemlate = ItemTemplate;
            }

            if (ItemContainerStyleSelector != null)
            {
                lvi.Style = ItemContainerStyleSelector.SelectStyle(item, this);
            }

            lvi.ContentTemplate = tempDataTemlate;
            return lvi;
        }

        #endregion

        #endregion

        #region Commands

        public static readonly RoutedCommand GoLeftCommand = new RoutedCommand("GoLeft", typeof(ScrollList));
        public static readonly RoutedCommand GoRightCommand = new RoutedCommand("GoRight", typeof(ScrollList));

        public static readonly RoutedCommand GoPreviousCommand = new RoutedCommand("GoPrevious", typeof(ScrollList));
        public static readonly RoutedCommand GoNextCommand = new RoutedCommand("GoNext", typeof(ScrollList));

        static ScrollList()
        {
            // Class-level bindings give every ScrollList these commands. Each CanExecute handler
            // marks the query handled, so it is not routed further.
            CommandManager.RegisterClassCommandBinding(typeof(ScrollList), new CommandBinding(GoLeftCommand, OnGoLeft, OnCanGoLeft));
            CommandManager.RegisterClassCommandBinding(typeof(ScrollList), new CommandBinding(GoRightCommand, OnGoRight, OnCanGoRight));

            CommandManager.RegisterClassCommandBinding(typeof(ScrollList), new CommandBinding(GoPreviousCommand, OnGoPrevious, OnCanGoPrevious));
            CommandManager.RegisterClassCommandBinding(typeof(ScrollList), new CommandBinding(GoNextCommand, OnGoNext, OnCanGoNext));
        }

        #region GoLeft

        private static void OnCanGoLeft(object target, CanExecuteRoutedEventArgs args)
        {
            // Enabled only when the panel is a StackPanel that is scrolled past its start.
            if (target is ScrollList && ((ScrollList)target).Panel is StackPanel && ((StackPanel)((ScrollList)target).Panel).HorizontalOffset > 0)
            {
                args.CanExecute = true;
            }
            else
            {
                args.CanExecute = false;
            }
            args.Handled = true;
        }

        private static void OnGoLeft(object target, ExecutedRoutedEventArgs args)
        {
            ScrollList list = (ScrollList)target;
            // At the first item nothing happens. Otherwise the selection and the scroll move back
            // together, and a missing subViewer part is ignored after the selection has already
            // moved.
            if (list.SelectedIndex > 0)
            {
                list.SelectedIndex -= 1;
                try
                {
                    System.Windows.Controls.ControlTemplate tempTempl = list.Template;

                    ScrollViewer scroll = (ScrollViewer)tempTempl.FindName("subViewer", list);

                    scroll.LineLeft();
                }
                catch { }
            }
        }

        #endregion

        #region GoRight

        private static void OnCanGoRight(object target, CanExecuteRoutedEventArgs args)
        {
            if (target is ScrollList)
            {
                ScrollList temp = (ScrollList)target;
                StackPanel stackContainer = temp.Panel as StackPanel;
                // Enabled while the scrollable remainder exceeds the offset: extent 10, viewport 4
                // and offset 5 gives 6 > 5, and at offset 6 it stops. Otherwise CanExecute keeps
                // its default of false.
                if (stackContainer != null && stackContainer.ExtentWidth - stackContainer.ViewportWidth > stackContainer.HorizontalOffset)
                {
                    args.CanExecute = true;
                }
            }
            else
            {
                args.CanExecute = false;
            }

            args.Handled = true;
        }

        private static void OnGoRight(object target, ExecutedRoutedEventArgs args)
        {
            ScrollList list = (ScrollList)target;

            // With nothing selected the index is first set to 0, so the increment below lands on
            // 1.
            if (list.Items.Count > 0 && list.SelectedIndex < 0)
            {
                list.SelectedIndex = 0;
            }

            list.SelectedIndex += 1;

            try
            {
                if (list.SelectedIndex > 0)
                {
                    ItemInstance tempInstance = null;

                    if (list.Items.Count > 0)
                    {
                        // The first container's data decides whether to scroll. If it is not an
                        // ItemInstance, the viewer always scrolls one line right. If it is, the
                        // viewer scrolls only while the container count is below its template's
                        // ItemType Magnitude, and not at all when it has no template.
                        tempInstance = list.Items.First().Content as ItemInstance;
                    }

                    System.Windows.Controls.ControlTemplate tempTempl = list.Template;
                    ScrollViewer scroll = (ScrollViewer)tempTempl.FindName("subViewer", list);

                    if (tempInstance == null)
                    {
                        scroll.LineRight();
                    }
                    else
                    {
                        if (tempInstance.Template != null)
                        {
                            ItemType tempContainerType = tempInstance.Template.ItemType;

                            if (list.Items.Count < tempContainerType.Magnitude)
                            {
                                scroll.LineRight();
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region GoPrevious

        private static void OnCanGoPrevious(object target, CanExecuteRoutedEventArgs args)
        {
            args.Handled = true;
            args.CanExecute = false;
            if (target is ScrollList)
            {
                ScrollList list = (ScrollList)target;
                // Previous and Next act only in vertical mode; horizontal lists move with GoLeft
                // and GoRight.
                if (list.Orientation == Orientation.Horizontal)
                    return;
                StackPanel stackContainer = list.Panel as StackPanel;
                if (stackContainer != null && stackContainer.VerticalOffset > 0)
                {
                    args.CanExecute = true;
                }
            }
        }

        private static void OnGoPrevious(object target, ExecutedRoutedEventArgs args)
        {
            ScrollList list = (ScrollList)target;
            if (list.Orientation == Orientation.Horizontal)
                return;
            if (list.SelectedIndex > 0)
            {
                list.SelectedIndex -= 1;
                try
                {
                    System.Windows.Controls.ControlTemplate tempTempl = list.Template;

                    ScrollViewer scroll = (ScrollViewer)tempTempl.FindName("subViewer", list);

                    scroll.LineUp();
                }
                catch { }
            }
        }

        #endregion

        #region GoNext

        private static void OnCanGoNext(object target, CanExecuteRoutedEventArgs args)
        {
            args.Handled = true;
            args.CanExecute = false;
            if (target is ScrollList)
            {
                ScrollList list = (ScrollList)target;
                if (list.Orientation == Orientation.Horizontal)
                    return;
                StackPanel stackContainer = list.Panel as StackPanel;
                // Vertical counterpart of the GoRight check, using heights and the vertical
                // offset.
                if (stackContainer != null && stackContainer.ExtentHeight - stackContainer.ViewportHeight > stackContainer.VerticalOffset)
                {
                    args.CanExecute = true;
                }
            }
        }

        private static void OnGoNext(object target, ExecutedRoutedEventArgs args)
        {
            ScrollList list = (ScrollList)target;
            if (list.Orientation == Orientation.Horizontal)
                return;
            // From no selection the index becomes 0 and no scroll happens; from 0 it becomes 1 and
            // the viewer scrolls one line down.
            list.SelectedIndex += 1;
            try
            {
                if (list.SelectedIndex > 0)
                {
                    System.Windows.Controls.ControlTemplate tempTempl = list.Template;

                    ScrollViewer scroll = (ScrollViewer)tempTempl.FindName("subViewer", list);

                    scroll.LineDown();
                }
            }
            catch { }
        }

        #endregion

        #endregion
    }
}
