/*
 * A WPF control that shows an optional header above a paged flow document, with next/previous
 * buttons and a text block showing the current page number. The buttons' enabled state is bound to
 * the viewer's own can-go-next and can-go-previous properties. The page number text is refreshed
 * by an observer on the viewer's MasterPageNumber. Initialize fills the viewer from an
 * EntityInfoParam, either with its ready-made Document or with a document built from its Info
 * text. ChangeFontSize rebuilds the document from the parameter last passed to the one-argument
 * Initialize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.UI.Utilities;
using Common;

namespace Telmero.UI.Views.EntityInformation
{
    public partial class EntityInformation : UserControl, IContextView, IFontFormatter
    {
        /// <summary>
        /// Watches docViewer's MasterPageNumber and calls UpdateNavigationControls on each change,
        /// so the page text follows paging from the buttons or from the viewer itself.
        /// </summary>
        private PropertyChangeObserver observerMasterPageNumber;
        /// <summary>
        /// Set only by the one-argument Initialize; ChangeFontSize rebuilds from it, and if it is
        /// null or not an EntityInfoParam the viewer is cleared.
        /// </summary>
        private ICommandParam _commandParam;

        public EntityInformation()
        {
            InitializeComponent();

            nextButton.Click += nextButton_Click;
            prevButton.Click += prevButton_Click;

            // data-binding the Command buttons:
            var b = new Binding();
            // Binding IsEnabled to the viewer's CanGoToNextPage disables the button on the last
            // page without any handler code; the previous button below works the same way.
            b.Source = docViewer;
            b.Path = new PropertyPath(DocumentViewerBase.CanGoToNextPageProperty.Name);
            nextButton.SetBinding(IsEnabledProperty, b);

            b = new Binding();
            b.Source = docViewer;
            b.Path = new PropertyPath(DocumentViewerBase.CanGoToPreviousPageProperty.Name);
            prevButton.SetBinding(IsEnabledProperty, b);

            // The property is watched by its name as a string, so it must match the viewer's
            // MasterPageNumber property exactly.
            observerMasterPageNumber = new PropertyChangeObserver(docViewer, "MasterPageNumber");
            observerMasterPageNumber.ValueChanged += OnMasterPageNumber_Changed;

            Loaded += OnLoaded;
        }

        #region IView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.EntityInformationView; }
        }

        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

	    public double VerticalOffset
		{
			// Scroll position is read from and written to the viewer through FlowDocumentHelper
			// rather than stored here.
			get { return FlowDocumentHelper.GetOffset(docViewer); }
			set { FlowDocumentHelper.SetOffset(docViewer, value); }
		}


	    #endregion

        #region ICommandControl Members

        public void Initialize(ICommandParam param, int fontSize)
        {
            // Any other parameter type, including null, goes to the final else and leaves an empty
            // viewer.
            if (param is EntityInfoParam)
            {
                var infoParam = (EntityInfoParam) param;

                // Hidden, unlike Collapsed, keeps the header's space in the layout, so the
                // document does not shift up when there is no header.
                if (string.IsNullOrEmpty(infoParam.Header))
                {
                    headerViewer.Visibility = Visibility.Hidden;
                }
                else
                {
                    headerViewer.Visibility = Visibility.Visible;
                    headerRun.Text = infoParam.Header;
                }

                // A prepared Document takes priority, and Info text is used only when Document is
                // null.
                if (infoParam.Document == null)
                {
                    if (infoParam.Info != null)
                    {
                        var document = new FlowDocumentHelper(this, fontSize);
                        document.AddBodyText(infoParam.Info);
						document.AddText(" ");
                        docViewer.Document = document.Document;
                    }
                    else
                    {
                        // With neither a document nor text, the viewer is emptied and the header
                        // text is cleared.
                        docViewer.Document = null;
                        headerRun.Text = String.Empty;
                    }
                }
                else
                    docViewer.Document = infoParam.Document;
            }
            else
            {
                docViewer.Document = null;
                headerRun.Text = String.Empty;
            }

            // The page counter is shown only while there is a document to page through.
            pageInfoTextBlock.Visibility = docViewer.Document == null ? Visibility.Hidden : Visibility.Visible;
        }
	    public void Initialize(ICommandParam param)
	    {
		    _commandParam = param;
            // Uses the font size from the application configuration, which ChangeFontSize later
            // overrides.
            Initialize(_commandParam, global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        public void Process(IView source, ICommand command)
        {
        }

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }


        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            docViewer.PreviousPage();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            docViewer.NextPage();
        }

        private void OnMasterPageNumber_Changed(object sender, EventArgs e)
        {
            UpdateNavigationControls();
        }

        #endregion  

        private void UpdateNavigationControls()
        {
            pageInfoTextBlock.Text = docViewer.MasterPageNumber.ToString();
        }

    	public void ChangeFontSize(int size)
		{
			// Re-renders the stored parameter at the new size; a document built from Info picks up
			// the size, while a ready-made Document is reassigned unchanged.
			Initialize(_commandParam, size);
		}
    }
}
