/*
 * Renders one button per page inside the template panel named _itemsPanel and keeps SelectedPage
 * in step with clicks. Each button carries its zero-based page index in DataContext and the owning
 * selector in Tag. This lets the shared static click handler write SelectedPage back, which then
 * relabels the buttons. Changing PageCount rebuilds the buttons only once the template has
 * supplied the panel; until then OnApplyTemplate does the first build.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Controls
{
    public class PageSelector : Control
    {

        /// <summary>
        /// Null until OnApplyTemplate finds a StackPanel named _itemsPanel; both property callbacks
        /// return early while it is null.
        /// </summary>
        private Panel _panel;
        
        public static readonly DependencyProperty SelectedPageProperty =
           DependencyProperty.Register("SelectedPage", typeof(int),
           typeof(PageSelector),
           new PropertyMetadata(0, OnSelectedPageChanged));

        public int SelectedPage
        {
            get { return (int)GetValue(SelectedPageProperty); }
            set { SetValue(SelectedPageProperty, value); }
        }

        public static readonly DependencyProperty PageCountProperty =
           DependencyProperty.Register("PageCount", typeof(int),
           typeof(PageSelector),
           new PropertyMetadata(OnPageCountChanged));
        
      
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public Panel Panel
        {
            get { return this._panel;}
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ControlTemplate template = Template;

           _panel = template.FindName(@"_itemsPanel", this) as StackPanel;
            RecreatePageButtons(this);
        }

        /// <summary>
        /// Buttons are labelled from 1 while their DataContext holds the zero-based index, and the
        /// selected one shows "c" instead of its number. Example: PageCount 3 and SelectedPage 1
        /// give the labels 1, c, 3.
        /// </summary>
        static void RecreatePageButtons(PageSelector selector)
        {
            if (selector.Panel == null || selector.PageCount < 1)
                return;
            selector.Panel.Children.Clear();
            for (int i = 1; i < selector.PageCount + 1; i++)
            {
                Button b = new Button();
                b.DataContext = i - 1;
                b.Content = i.ToString();

                b.Click += new RoutedEventHandler(b_Click);
                b.Tag = selector;
                selector.Panel.Children.Add(b);
            }
            if (selector.SelectedPage >= 0 && selector.SelectedPage < selector.Panel.Children.Count)
                (selector.Panel.Children[selector.SelectedPage] as Button).Content = "c";
        }
      
        static void OnSelectedPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageSelector selector = d as PageSelector;
            if (selector.Panel == null)
                return;
            int value = (int)e.NewValue;
            // Every button gets its number back first and then the new page is marked, so at most
            // one button shows "c" at a time.
            for (int i = 1; i < selector.PageCount + 1 && i <= selector.Panel.Children.Count; i++)
            {
                Button button = selector.Panel.Children[i - 1] as Button;
                button.Content = i;
            }
            if (value >= 0 && value < selector.Panel.Children.Count)
                (selector.Panel.Children[value] as Button).Content = "c";
        }

       
        static void OnPageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             RecreatePageButtons(d as PageSelector); 
        }
        
        /// <summary>
        /// Assigning SelectedPage runs OnSelectedPageChanged only when the clicked index differs
        /// from the current one.
        /// </summary>
        static void b_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            PageSelector selector = b.Tag as PageSelector;
            selector.SelectedPage = (int)b.DataContext;
            
        }
    }
}
