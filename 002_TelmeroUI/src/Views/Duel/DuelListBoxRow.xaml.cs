/*
 * Shows one row of the duel list: a text label chosen from the row's DataContext, plus an optional
 * button. The constructor subscribes to DataContextChanged, so the label refreshes each time the
 * row is rebound. A button click walks up the logical parent chain and asks each DuelListBox it
 * finds to raise the row-click event.
 */
using System.Windows;
using System.Windows.Controls;

using Telmero.CombatAndDuel;
using ContentModel;


namespace Telmero.UI.Views.Duel
{
    public partial class DuelListBoxRow
    {
        #region Construction & Destruction
        
        public DuelListBoxRow()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DuelListBoxRow_DataContextChanged);

        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter reads the button's visibility. The setter also sets the grid column to 20 or
        /// 0, so hiding the button frees its space.
        /// </summary>
        public bool ShowButton
        {
            get
            {
                return (this.button.Visibility == Visibility.Visible);
            }
            set
            {
                this.button.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.buttonColumn.Width = value ? new GridLength(20) : new GridLength(0);
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// CombatSchedulerItem is checked before PersistEntity and supplies DisplayName. A
        /// PersistEntity supplies GameDisplayName. Any other context, including null, blanks the
        /// label.
        /// </summary>
        public void Update()
        {
            if (this.DataContext is CombatSchedulerItem)
            {
                CombatSchedulerItem item = this.DataContext as CombatSchedulerItem;

                this.textBlock.Text = item.DisplayName;
            }
            else if (this.DataContext is PersistEntity)
            {
                this.textBlock.Text = (this.DataContext as PersistEntity).GameDisplayName;
            }
            else
            {
                this.textBlock.Text = "";
            }
        }

        #endregion

        #region Events
        
        void DuelListBoxRow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Update();
        }

        /// <summary>
        /// Parent is the logical parent. The loop does not stop at a match, so every DuelListBox
        /// ancestor up to the root receives RaiseRowClick.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement parent = this.Parent as FrameworkElement;
            while (parent != null)
            {
                if (parent is DuelListBox)
                {
                    (parent as DuelListBox).RaiseRowClick(this, e);
                }
                parent = parent.Parent as FrameworkElement;
            }
        }
        
        #endregion
    }
}
