/*
 * Hosts at most one container view inside a grid and passes commands on to it. Assigning
 * ContainerView replaces all existing children, and Process later reaches that view through the
 * grid's first child, doing nothing when the grid is empty.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Core.Interfaces;
using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.UI.Controls
{
    public class ContainerGrid:Grid
    {
        /// <summary>
        /// Defaults to a zero-by-zero size until something sets it.
        /// </summary>
        public static readonly DependencyProperty ContainerViewSizeProperty =
            DependencyProperty.Register(
            "ContainerViewSize",
            typeof(Size),
            typeof(ContainerGrid),
            new FrameworkPropertyMetadata(new Size(0, 0)));

        public Size ContainerViewSize
        {
            get
            {
                return (Size)GetValue(ContainerViewSizeProperty);
            }
            set
            {
                SetValue(ContainerViewSizeProperty, value);
            }
        }
        
        public IContainerView ContainerView
        {
            get
            {
                // Returns null both for an empty grid and for a first child that is not an
                // IContainerView.
                if (this.Children.Count > 0)
                {
                    return this.Children[0] as IContainerView;
                }
                return null;
            }
            set
            {
                // Clearing comes first, so assigning null or a view that is not a UserControl
                // leaves the grid empty.
                this.Children.Clear();
                if (value!=null)
                {
                    UserControl view = value as UserControl;
                    if (view!=null)
                    {
                        view.HorizontalAlignment = HorizontalAlignment.Center;
                        view.VerticalAlignment = VerticalAlignment.Center; 
                        this.Children.Add(view);
                    }
                }
            }
        }
        /// <summary>
        /// Commands sent while no view is hosted are dropped without error.
        /// </summary>
        public void Process(IView source, ICommand command)
        {
            IContainerView containerView = this.ContainerView;
            if (containerView != null)
            {
                containerView.Process(source,command);
            }
        }

    }
}
